/*
 * Checks turn order and bot income, then one AI turn. A game is stepped phase by phase with
 * NextPhase and the helpers from TestCards, and bots, round, active player and phase are checked
 * after each step. The AI test sets up both rows, hands round 2 to the AI, and checks the notes
 * SimpleAi.PlayTurn returns and the board afterwards.
 */
using System.Linq;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class TurnTests
    {
        readonly CardLibrary _library = Library();

        [Fact]
        public void Round_one_skips_battle_and_income_comes_at_the_turn_start()
        {
            var game = new GameState(new PlayerState("me", new[] { Make(_library, "bot_station"), Make(_library, "corp_small") }),
                                     new PlayerState("enemy", new[] { Make(_library, "eco_small") }));
            Assert.Equal(0, game.Players[0].Bots);
            game.PlaceCard(Find(game.Players[0], "bot_station"), 0);
            // A station pays nothing on the turn it is placed; income comes only at the start of
            // the owner's next turn.
            Assert.Equal(0, game.Players[0].Bots);

            // In round 1 Preparation goes straight to End, skipping Battle.
            game.NextPhase();
            Assert.Equal(Phase.End, game.Phase);
            game.NextPhase();
            Assert.Equal(1, game.ActiveIndex);
            Advance(game, 0, Phase.Preparation);

            Assert.Equal(2, game.Round);
            // Back on its turn in round 2, the one station has paid one bot.
            Assert.Equal(1, game.Players[0].Bots);
            game.NextPhase();
            // From round 2 on, Preparation is followed by Battle.
            Assert.Equal(Phase.Battle, game.Phase);
        }

        [Fact]
        public void Unused_bots_are_dropped_at_the_turn_end_unless_kept()
        {
            var game = new GameState(new PlayerState("me", new[] { Make(_library, "corp_small") }),
                                     new PlayerState("enemy", new[] { Make(_library, "eco_small") }));
            game.Players[0].Bots = 4;
            game.Players[1].Bots = 4;
            game.Players[1].KeepUnusedBots = true;

            Advance(game, 1, Phase.Preparation);
            // Player 0 did not keep its bots, so its 4 unused bots are gone after its first turn
            // ends.
            Assert.Equal(0, game.Players[0].Bots);
            Advance(game, 0, Phase.Preparation);
            // The enemy keeps its 4 bots through its own turn end.
            Assert.Equal(4, game.Players[1].Bots);
        }

        [Fact]
        public void The_player_with_more_income_moves_first_in_the_next_round()
        {
            var game = new GameState(new PlayerState("me", new[] { Make(_library, "corp_small") }),
                                     new PlayerState("enemy", new[] { Make(_library, "bot_station"), Make(_library, "eco_small") }));
            Assert.Equal(0, game.ActiveIndex);
            // Only the enemy has a station, so it has more income and leads round 2.
            Place(game, 1, "bot_station", 0);

            game.NextPhase();
            game.NextPhase();

            Assert.Equal(2, game.Round);
            Assert.Equal(1, game.ActiveIndex);
            Assert.Equal(1, game.Players[1].Bots);
        }
    }

    public class SimpleAiTests
    {
        readonly CardLibrary _library = Library();

        [Fact]
        public void PlayTurn_places_station_and_units_attacks_and_hands_the_turn_back()
        {
            var game = Duel(_library, new[] { "bot_station", "corp_small", "corp_gun" },
                            new[] { "bot_station", "eco_small", "eco_bomb" }, bots: 3);
            Place(game, 0, "bot_station", 0);
            // The card to be attacked; bots: 3 pays for the station and this card.
            var mine = Place(game, 0, "corp_small", 0);
            while (game.Round < 2) game.NextPhase();
            Advance(game, 1, Phase.Preparation);

            // The notes are message keys, read here by Key only.
            var notes = SimpleAi.PlayTurn(game).ToList();

            // The AI places its station before anything else.
            Assert.Equal("ai.place_station", notes[0].Key);
            Assert.Contains(notes, n => n.Key == "ai.place_card");
            Assert.Contains(notes, n => n.Key == "ai.attack_card");
            Assert.Contains(notes, n => n.Key == "ai.attack_life");
            Assert.Equal(1, game.Players[1].StationCount);
            // The AI's attack destroys the placed corp_small, which ends up in its owner's
            // graveyard.
            Assert.Contains(mine.Card, game.Players[0].Graveyard);
            Assert.Equal(0, game.ActiveIndex);
            // After its moves the AI passes the turn, and player 0 is back in Preparation.
            Assert.Equal(Phase.Preparation, game.Phase);
        }
    }
}
