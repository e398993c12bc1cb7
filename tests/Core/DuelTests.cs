/*
 * Plays short duels between decks built by TestCards.Duel and checks the rules for placing cards,
 * attacks on cards and on life, shooter locks, on-destroy modifiers and position changes. The
 * outcome of each action is read in two ways: from the keys that GameState's Validate methods
 * return, and from the state left behind. The TestCards helpers Place and ToBattle set up the
 * field and the phase. The numbers expected for costs, damage and rounds are fixed values of the
 * test catalogue.
 */
using System;
using System.Linq;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class DuelTests
    {
        readonly CardLibrary _library = Library();

        [Fact]
        public void Placing_a_card_pays_its_cost_in_bots()
        {
            var game = Duel(_library, new[] { "corp_big" }, new[] { "eco_small" });
            var card = Find(game.Players[0], "corp_big");
            card.RestoreProgress(5, 5, 0, 0); // level 11: one more bot to place

            var placed = game.PlaceCard(card, 2);

            // 17 bots left means 3 were paid, one above the card's cost before its level was
            // raised.
            Assert.Equal(3, GameState.CostOf(card));
            Assert.Equal(17, game.Players[0].Bots);
            Assert.Same(placed, game.Players[0].SlotAt(Row.Front, 2));
            // A newly placed card is expected in attack position.
            Assert.Equal(Position.Attack, placed.Position);
        }

        [Fact]
        public void ValidatePlace_refuses_by_phase_slot_station_bots_and_field_cards()
        {
            // With one bot, the two placements below leave too few bots for corp_big in slot 1.
            var game = Duel(_library, new[] { "bot_station", "bot_station", "corp_small", "corp_big", "field" },
                            new[] { "eco_small" }, bots: 1);
            var me = game.Players[0];
            game.PlaceCard(Find(me, "bot_station"), 0);
            game.PlaceCard(Find(me, "corp_small"), 0);

            Assert.Equal("err.place.one_station", game.ValidatePlace(Find(me, "bot_station"), 1).Key);
            // Slot 0 is taken and the bots are also short, yet slot_taken is the answer, so the
            // slot is checked before the bots.
            Assert.Equal("err.place.slot_taken", game.ValidatePlace(Find(me, "corp_big"), 0).Key);
            Assert.Equal("err.place.not_enough_bots", game.ValidatePlace(Find(me, "corp_big"), 1).Key);
            Assert.Equal("err.place.field_unsupported", game.ValidatePlace(Find(me, "field"), 1).Key);
            Assert.Equal("err.no_slot", game.ValidatePlace(Find(me, "corp_big"), 5).Key);
            game.NextPhase();
            // Once the phase has moved on, ValidatePlace answers wrong_phase, and PlaceCard throws
            // instead of returning a message.
            Assert.Equal("err.place.wrong_phase", game.ValidatePlace(Find(me, "corp_big"), 1).Key);
            Assert.Throws<InvalidOperationException>(() => game.PlaceCard(Find(me, "corp_big"), 1));
        }

        [Fact]
        public void A_card_against_a_card_in_attack_hurts_the_losing_side()
        {
            var game = Duel(_library, new[] { "corp_big", "corp_small" }, new[] { "eco_small", "eco_small" });
            var big = Place(game, 0, "corp_big", 0);
            var small = Place(game, 0, "corp_small", 1);
            var first = Place(game, 1, "eco_small", 0);
            var second = Place(game, 1, "eco_small", 1);
            ToBattle(game, 0);

            var win = game.Attack(big, first);
            Assert.Equal(CombatOutcome.TargetDestroyed, win.Outcome);
            // The enemy loses 180 life after corp_big destroys an attacking eco_small.
            Assert.Equal(PlayerState.StartLife - 180, game.Players[1].Life);
            Assert.Contains(first.Card, game.Players[1].Graveyard);

            var loss = game.Attack(small, second);
            // Here the attacker loses: corp_small is destroyed, player 0 loses 20 life and the
            // front slot is emptied.
            Assert.Equal(CombatOutcome.AttackerDestroyed, loss.Outcome);
            Assert.Equal(PlayerState.StartLife - 20, game.Players[0].Life);
            Assert.Null(game.Players[0].SlotAt(Row.Front, 1));
            // The surviving eco_small keeps a temporary attack reduction of 100 after the clash.
            Assert.Equal(100, second.TempAttackReduction);
        }

        [Fact]
        public void A_card_in_defence_holds_or_falls_without_costing_its_player_life()
        {
            var game = Duel(_library, new[] { "corp_big", "corp_small" }, new[] { "eco_small", "eco_small" });
            var big = Place(game, 0, "corp_big", 0);
            var small = Place(game, 0, "corp_small", 1);
            var first = Place(game, 1, "eco_small", 0);
            var second = Place(game, 1, "eco_small", 1);
            // Set by hand so that both enemy cards defend.
            first.Position = Position.Defense;
            second.Position = Position.Defense;
            ToBattle(game, 0);

            Assert.Equal(CombatOutcome.TargetDestroyed, game.Attack(big, first).Outcome);
            var held = game.Attack(small, second);

            Assert.Equal(CombatOutcome.NoEffect, held.Outcome);
            // Neither fight cost the defending player life, while the failed attack cost player 0
            // fifty.
            Assert.Equal(PlayerState.StartLife, game.Players[1].Life);
            Assert.Equal(PlayerState.StartLife - 50, game.Players[0].Life);
            Assert.Equal(100, second.TempDefenseReduction);
            // The same attacker may not attack a second time in this turn.
            Assert.Equal("err.attack.already", game.ValidateAttack(small, second).Key);
        }

        [Fact]
        public void An_attack_on_life_needs_no_enemy_combat_card_and_can_end_the_duel()
        {
            var game = Duel(_library, new[] { "corp_big" }, new[] { "eco_small", "eco_gun" });
            var big = Place(game, 0, "corp_big", 0);
            var enemy = Place(game, 1, "eco_small", 0);
            ToBattle(game, 0);

            // An attack on life is refused while an enemy combat card is on the field.
            Assert.Equal("err.attack.no_life", game.ValidateAttack(big, null).Key);
            game.Attack(big, enemy);
            // Life is cut to 300 so that one hit can end the duel; the next phase and Advance
            // bring player 0 back to battle in a later turn.
            game.Players[1].Life = 300;
            game.NextPhase();
            TestCards.Advance(game, 0, Phase.Battle);

            var hit = game.Attack(big, null);

            Assert.Equal(300, hit.DamageToDefenderPlayer);
            Assert.True(game.GameOver);
            Assert.Equal(0, game.WinnerIndex);
            Assert.Equal("err.game_over", game.ValidateAttack(big, null).Key);
        }

        [Fact]
        public void A_player_left_without_damage_dealers_loses()
        {
            var game = Duel(_library, new[] { "corp_big" }, new[] { "eco_small", "mage" });
            var big = Place(game, 0, "corp_big", 0);
            var enemy = Place(game, 1, "eco_small", 0);
            ToBattle(game, 0);

            // The enemy's only other card is mage, so after eco_small falls the enemy is expected
            // to have nothing left that deals damage, and player 0 wins.
            game.Attack(big, enemy);

            Assert.True(game.GameOver);
            Assert.Equal(0, game.WinnerIndex);
        }

        [Fact]
        public void A_shooter_flips_to_defence_after_firing_and_stays_locked_until_its_next_turn()
        {
            var game = Duel(_library, new[] { "corp_gun", "corp_small" }, new[] { "eco_small" });
            var gun = Place(game, 0, "corp_gun", 0);
            Place(game, 0, "corp_small", 0);
            Place(game, 1, "eco_small", 0);
            ToBattle(game, 0);

            // A shooter may fire at life even though an enemy combat card is on the field, unlike
            // corp_big above.
            Assert.Null(game.ValidateAttack(gun, null));
            game.Attack(gun, null);

            Assert.Equal(Position.Defense, gun.Position);
            game.NextPhase();
            // In the following phase the shot lock still refuses a position change. The lock lasts
            // until player 0's next preparation phase, when the gun is back in attack position.
            Assert.Equal("err.pos.shot_locked", game.ValidateChangePosition(gun).Key);
            game.NextPhase();
            TestCards.Advance(game, 0, Phase.Preparation);
            Assert.False(gun.ShotLocked);
            Assert.Equal(Position.Attack, gun.Position);
        }

        [Fact]
        public void A_destroyed_card_gives_its_destroyer_the_modifier_for_its_rounds()
        {
            // eco_bomb's on-destroy effect adds 100 to its destroyer's attack, raising corp_big
            // from 300 to 400.
            var game = Duel(_library, new[] { "corp_big" }, new[] { "eco_bomb", "eco_small" });
            var big = Place(game, 0, "corp_big", 0);
            var bomb = Place(game, 1, "eco_bomb", 0);
            ToBattle(game, 0);
            // Earlier events are cleared, so that only the one caused by the attack is taken
            // below.
            game.TakeEvents();

            game.Attack(big, bomb);

            var modifier = Assert.Single(big.Modifiers);
            Assert.Equal(Stat.Attack, modifier.Stat);
            // The modifier lasts through round 2: after one more phase it is still held in round
            // 2, and it is gone once round 3 starts, so the attack drops back to 300.
            Assert.Equal(2, modifier.ExpiresAfterRound);
            Assert.Equal(400, game.AttackValue(big, false));
            Assert.Equal("event.skill", Assert.Single(game.TakeEvents()).Key);

            TestCards.Advance(game, 0, Phase.End);
            game.NextPhase();
            Assert.Equal(2, game.Round);
            Assert.Single(big.Modifiers);
            TestCards.Advance(game, 0, Phase.Preparation);
            Assert.Equal(3, game.Round);
            Assert.Empty(big.Modifiers);
            Assert.Equal(300, game.AttackValue(big, false));
        }

        [Fact]
        public void Position_changes_once_in_the_end_phase_and_not_for_back_row_cards()
        {
            var game = Duel(_library, new[] { "corp_small", "bot_station" }, new[] { "eco_small" });
            var small = Place(game, 0, "corp_small", 0);
            var station = Place(game, 0, "bot_station", 0);

            // A position change is refused in the placement phase; one NextPhase reaches a phase
            // where it is allowed.
            Assert.Equal("err.pos.wrong_phase", game.ValidateChangePosition(small).Key);
            game.NextPhase();
            game.ChangePosition(small);

            Assert.Equal(Position.Defense, small.Position);
            Assert.Equal("err.pos.already", game.ValidateChangePosition(small).Key);
            // bot_station stands in the back row, where cards have no position to change.
            Assert.Equal("err.pos.no_position", game.ValidateChangePosition(station).Key);
        }
    }
}
