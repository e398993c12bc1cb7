/*
 * Checks what a finished duel pays and how cards grow afterwards. The Played helper sets up a duel
 * from a starter profile, places one boosted card, and ends the duel through a cheat command.
 * DuelRewards.Apply then pays the xp, euros and reward cards. CardProgress, Fusion and
 * AssignPending are run against the default ProgressionConfig, with expected numbers worked out
 * from its prices.
 */
using System;
using System.Linq;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class DuelRewardsTests
    {
        readonly CardLibrary _library = Library();
        readonly ProgressionConfig _config = ProgressionConfig.Default();

        (GameState, PlayerProfile) Played(string ending)
        {
            var profile = PlayerProfile.NewStarter(_library, Faction.Corporations);
            var game = new GameState(new PlayerState("me", profile.BuildDeck()),
                                     new PlayerState("enemy", DeckBuilder.Starter(_library, Faction.Ecologists)));
            // One bot is just enough to place corp_small, whose cost is 1.
            game.Players[0].Bots = 1;
            var played = Place(game, 0, "corp_small", 0);
            // This +5 attack modifier exists only on the field; the win test then checks that no
            // modifier reaches the saved collection.
            played.Modifiers.Add(new StatModifier(Stat.Attack, ModifierKind.Add, 5m, "test"));
            // Commands.Execute honours /win and /lose only with cheats on; the flag is static,
            // which is one reason tests run one at a time.
            Commands.CheatsEnabled = true;
            Commands.Execute(game, 0, ending);
            return (game, profile);
        }

        [Fact]
        public void Apply_pays_xp_to_played_cards_euros_and_seeded_reward_cards()
        {
            var (game, profile) = Played("/win");
            int before = profile.Collection.Count;

            // Seed 7 makes the reward draw repeatable, so the test can replay it with its own
            // Random(7).
            var result = DuelRewards.Apply(game, 0, profile, _library, _config, new Random(7));

            Assert.True(result.Won);
            var paid = Assert.Single(result.XpCards);
            Assert.Equal("corp_small", paid.Definition.Id);
            // Only the card that stood on the field earns xp, and it earns exactly the reported
            // amount.
            Assert.Equal(result.Xp, paid.Xp);
            Assert.True(result.Xp > 0);
            Assert.All(profile.Collection.Where(c => c != paid), c => Assert.Equal(0, c.Xp));
            Assert.Equal(_config.EuroWin, result.Euros);
            Assert.Equal(_config.EuroWin, profile.Euros);

            // Reward cards are drawn uniformly, with repeats allowed, from every library card that
            // is not a bot station, one Next call per card.
            var eligible = _library.All.Where(c => c.Type != CardType.BotStation).ToList();
            var draw = new Random(7);
            var expected = Enumerable.Range(0, _config.RewardCards).Select(_ => eligible[draw.Next(eligible.Count)]);
            Assert.Equal(expected, result.NewCards);
            Assert.Equal(before + _config.RewardCards, profile.Collection.Count);
            // The field modifier added in Played must not stick to any collection card.
            Assert.All(profile.Collection, c => Assert.Empty(c.Modifiers));
        }

        [Fact]
        public void A_loss_pays_the_loss_rate()
        {
            var (game, profile) = Played("/lose");

            var result = DuelRewards.Apply(game, 0, profile, _library, _config, new Random(1));

            Assert.False(result.Won);
            Assert.Equal(_config.EuroLoss, result.Euros);
            // A loss pays xp from the same XpReward formula, with the won flag false, at the
            // duel's own ratio.
            Assert.Equal(_config.XpReward(result.Ratio, false), result.Xp);
        }
    }

    public class CardGrowthTests
    {
        readonly CardLibrary _library = Library();
        readonly ProgressionConfig _config = ProgressionConfig.Default();

        [Fact]
        public void Upgrade_spends_the_price_and_keeps_the_rest()
        {
            var card = Make(_library, "corp_small");
            card.Xp = 25;

            // The level 1 price is 20 xp, so 25 xp buys one attack level and leaves 5.
            CardProgress.Upgrade(card, Stat.Attack, _config);

            Assert.Equal(2, card.Level);
            Assert.Equal(5, card.Xp);
            // Base attack 100 plus a 50 bonus for the new level gives 150.
            Assert.Equal(150, card.Definition.BaseAttack + card.AttackLevelBonus);
            // With 5 xp left, a second upgrade is refused, and the failed call must not touch the
            // xp.
            Assert.Throws<InvalidOperationException>(() => CardProgress.Upgrade(card, Stat.Defense, _config));
            Assert.Equal(5, card.Xp);
        }

        [Fact]
        public void A_mage_grows_by_defence_only()
        {
            var mage = Make(_library, "mage");
            mage.Xp = 100;
            // One pending pick; the mage refuses attack both as an upgrade and as a pending pick.
            mage.RestoreProgress(0, 0, 1, 100);

            Assert.Throws<InvalidOperationException>(() => CardProgress.Upgrade(mage, Stat.Attack, _config));
            Assert.Throws<InvalidOperationException>(() => mage.AssignPending(Stat.Attack));
            mage.AssignPending(Stat.Defense);
            // A defense pick raises the mage's defense bonus by 5 and uses up its only pending
            // pick, so a second assign throws.
            Assert.Equal(5, mage.DefenseLevelBonus);
            Assert.Throws<InvalidOperationException>(() => mage.AssignPending(Stat.Defense));
        }

        [Fact]
        public void Fusion_takes_the_weakest_copies_and_leaves_the_new_levels_pending()
        {
            var profile = new PlayerProfile();
            var selected = profile.Add(_library.Get("corp_small"));
            // selected has two attack picks (level 3), weak is level 1 with 10 xp, strong is level
            // 6, and middle is level 2.
            selected.RestoreProgress(2, 0, 0, 30);
            var weak = profile.Add(_library.Get("corp_small"));
            weak.Xp = 10;
            var strong = profile.Add(_library.Get("corp_small"));
            strong.RestoreProgress(5, 0, 0, 0);
            var middle = profile.Add(_library.Get("corp_small"));
            middle.RestoreProgress(1, 0, 0, 0);

            var donors = Fusion.Donors(profile, selected, _config);
            // The selected copy plus the two lowest others make the three donors; the level 6 copy
            // is left out.
            Assert.Equal(new[] { selected, weak, middle }, donors);
            Assert.Equal(2, Fusion.ResultLevel(donors, _config));

            var fused = Fusion.Fuse(profile, selected, _config);

            // Three donors turn into one fused card, so four copies become two: the fused card and
            // strong.
            Assert.Equal(2, profile.Collection.Count);
            Assert.Contains(strong, profile.Collection);
            Assert.Equal(1, fused.PendingPicks);
            Assert.Equal(0, fused.AttackPicks);
            // The fused card holds the donors' xp summed, 30 + 10 + 0 = 40. Its attack picks are
            // cleared and its extra level waits as a pending pick.
            Assert.Equal(40, fused.Xp);
            Assert.False(Fusion.CanFuse(profile, fused, _config));
            // With only strong left as a second copy, there are too few donors to fuse again.
            Assert.Empty(Fusion.Donors(profile, fused, _config));
        }

        [Fact]
        public void Fusion_adds_past_the_doubling_levels_and_stops_at_the_cap()
        {
            var profile = new PlayerProfile();
            var copies = Enumerable.Range(0, 3).Select(_ => profile.Add(_library.Get("corp_small"))).ToList();
            foreach (var c in copies) c.RestoreProgress(10, 0, 0, 0);
            // Three level 11 copies fuse to level 21, past plain doubling.
            Assert.Equal(21, Fusion.ResultLevel(copies, _config));

            foreach (var c in copies) c.RestoreProgress(LevelGrowth.MaxLevel - 1, 0, 0, 0);
            // Copies already at MaxLevel cannot fuse; CanFuse says no and Fuse throws.
            Assert.False(Fusion.CanFuse(profile, copies[0], _config));
            Assert.Throws<InvalidOperationException>(() => Fusion.Fuse(profile, copies[0], _config));
        }
    }
}
