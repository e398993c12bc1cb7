/*
 * Settles a finished duel for one player. It compares both decks' strength, grants XP to the
 * leveled cards that player used and wipes card modifiers across the profile's collection. It then
 * pays euros for a win or a loss and draws random reward cards, recording everything in a
 * DuelResult. Apply runs these steps in a fixed order, and AddXp reads the Ratio computed first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    /// <summary>Какво печели играч след дуел.</summary>
    public sealed class DuelResult
    {
        public bool Won { get; set; }
        public double MyStrength { get; set; }
        public double OpponentStrength { get; set; }
        public double Ratio { get; set; }
        public int Xp { get; set; }
        public List<CardInstance> XpCards { get; } = new List<CardInstance>();
        public List<CardDefinition> NewCards { get; } = new List<CardDefinition>();

        /// <summary>Евро за този дуел.</summary>
        public int Euros { get; set; }

        /// <summary>Колко евро има играчът след него.</summary>
        public int EurosTotal { get; set; }
    }

    public static class DuelRewards
    {
        /// <summary>
        /// Раздава възнаграждението за завършен мач.
        /// </summary>
        /// <param name="game">Завършеният мач.</param>
        /// <param name="me">Номер на играча, за когото се дава възнаграждението.</param>
        /// <param name="profile">Профилът, в който отиват картите.</param>
        /// <param name="library">Всички карти, от които може да се падне нова.</param>
        /// <param name="config">Настройките за прогреса.</param>
        /// <param name="random">Random number generator for card selection.</param>
        public static DuelResult Apply(GameState game, int me, PlayerProfile profile, CardLibrary library,
                                       ProgressionConfig config, System.Random random)
        {
            var mine = game.Players[me];
            var opponent = game.Players[1 - me];

            var result = new DuelResult { Won = game.WinnerIndex == me };
            result.MyStrength      = DeckStrength.Compute(mine.Deck);
            result.OpponentStrength = DeckStrength.Compute(opponent.Deck);
            // Ratio is opponent strength over own strength; 75 / 50 = 1.5 means a stronger
            // opponent. A zero or negative own strength falls back to 1.0 instead of being divided
            // by.
            result.Ratio = result.MyStrength <= 0 ? 1.0 : result.OpponentStrength / result.MyStrength;


            AddXp(game, me, profile, config, result);
            ClearTemporaryEffects(profile);
            result.Euros = result.Won ? config.EuroWin : config.EuroLoss;
            profile.Euros += result.Euros;
            result.EurosTotal = profile.Euros;
            AddRewardCards(profile, library, config, random, result);

            return result;
        }

        static void AddXp(GameState game, int me, PlayerProfile profile, ProgressionConfig config, DuelResult result)
        {
            var mine = game.Players[me];
            result.Xp = config.XpReward(result.Ratio, result.Won);

            // Used cards are those still on the field plus those in the graveyard, limited to
            // types with levels; Distinct drops repeated entries so each is credited once.
            var used = mine.FieldCards.Select(f => f.Card)
                    .Concat(mine.Graveyard)
                    .Where(c => LevelGrowth.HasLevels(c.Definition.Type))
                    .Distinct()
                    .ToList();

            foreach (var card in used)
            {
                card.Xp += result.Xp;
                result.XpCards.Add(card);
            }
        }

        static void ClearTemporaryEffects(PlayerProfile profile)
        {
            // Modifiers live on the card instance itself (FieldCard.Modifiers returns the same
            // list), so every card in the collection has them cleared after each duel.
            foreach (var card in profile.Collection)
                card.Modifiers.Clear();
        }

        static void AddRewardCards(PlayerProfile profile, CardLibrary library, ProgressionConfig config,
                                   System.Random random, DuelResult result)
        {
            var eligible = library.All.Where(c => c.Type != CardType.BotStation).ToList();
            for (int i = 0; i < config.RewardCards && eligible.Count > 0; i++)
            {
                // Picks are made with replacement, so one card can be drawn more than once; the
                // loop never runs if the library holds only bot stations.
                var card = eligible[random.Next(eligible.Count)];
                profile.Add(card);
                result.NewCards.Add(card);
            }
        }
    }
}
