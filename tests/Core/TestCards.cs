/*
 * Shared helpers for the core tests. Library builds a small catalogue of cards, one per role, and
 * Duel sets up a game between decks given by id. Advance, Place and ToBattle step a GameState with
 * NextPhase until a wanted player and phase are reached. Test parallelism is turned off for the
 * whole assembly because tests change static state such as Loc and Commands.CheatsEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nanobot.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nanobot.Tests.Core
{
    // A small catalogue and the moves that bring a duel to a given turn.
    internal static class TestCards
    {
        /// <summary>
        /// The display name equals the id and alignment is always "None", so tests can refer to
        /// cards by id alone.
        /// </summary>
        public static CardData Card(string id, string type, string faction, int attack, int defense, int cost,
            params EffectData[] effects)
            => new CardData { id = id, name = id, type = type, faction = faction, alignment = "None",
                              attack = attack, defense = defense, cost = cost, effects = effects };

        /// <summary>
        /// Builds an effect that fires when its card is destroyed and changes the destroyer's
        /// attack by value for duration rounds.
        /// </summary>
        public static EffectData OnDestroyedGive(int value, int duration)
            => new EffectData { trigger = "OnDestroyed", target = "Destroyer", action = "ModifyStat",
                                stat = "Attack", kind = "Add", value = value, duration = duration };

        /// <summary>
        /// Each call builds a new library, so a test class gets its own card definitions.
        /// </summary>
        public static CardLibrary Library() => CardLibrary.FromData(new[]
        {
            Card("bot_station", "BotStation", "None", 0, 0, 0),
            Card("corp_small", "Combat", "Corporations", 100, 80, 1),
            Card("corp_big", "Combat", "Corporations", 300, 200, 2),
            Card("corp_gun", "Shooter", "Corporations", 50, 40, 1),
            Card("eco_small", "Combat", "Ecologists", 120, 150, 1),
            Card("eco_bomb", "Combat", "Ecologists", 150, 60, 1, OnDestroyedGive(100, 1)),
            Card("eco_gun", "Shooter", "Ecologists", 60, 30, 1),
            Card("mage", "Mage", "Technocrats", 10, 40, 2),
            Card("magic", "Magic", "Government", 0, 0, 1),
            Card("field", "Field", "Government", 0, 0, 1),
            Card("hero", "Hero", "Corporations", 400, 300, 3),
        });

        /// <summary>
        /// A fresh copy with no progress, level 1 and 0 xp, which the growth tests then set by
        /// hand.
        /// </summary>
        public static CardInstance Make(CardLibrary library, string id) => new CardInstance(library.Get(id));

        /// <summary>A duel between two decks built from ids; both players get plenty of bots.</summary>
        public static GameState Duel(CardLibrary library, string[] first, string[] second, int bots = 20)
        {
            var game = new GameState(new PlayerState("me", first.Select(id => Make(library, id))),
                                     new PlayerState("enemy", second.Select(id => Make(library, id))));
            game.Players[0].Bots = bots;
            game.Players[1].Bots = bots;
            // KeepUnusedBots stops the turn end from dropping the bots left over, so the bots
            // given here last the whole test.
            game.Players[0].KeepUnusedBots = true;
            game.Players[1].KeepUnusedBots = true;
            return game;
        }

        /// <summary>
        /// Takes the first copy with the id that the player can still play; it throws if none is
        /// left.
        /// </summary>
        public static CardInstance Find(PlayerState player, string id)
            => player.Deck.First(c => c.Definition.Id == id && player.IsAvailable(c));

        /// <summary>Places the player's first free copy of id in the given slot of its row.</summary>
        public static FieldCard Place(GameState game, int player, string id, int slot)
        {
            // Cards can be placed only in the player's own Preparation phase, so the game is first
            // moved there.
            Advance(game, player, Phase.Preparation);
            return game.PlaceCard(Find(game.Players[player], id), slot);
        }

        public static void Advance(GameState game, int player, Phase phase)
        {
            // Each pass is one NextPhase. After more than 20 passes the target is taken as
            // unreachable and an exception is thrown instead of looping forever.
            for (int guard = 0; !(game.ActiveIndex == player && game.Phase == phase); guard++)
            {
                if (guard > 20) throw new InvalidOperationException("never reached");
                game.NextPhase();
            }
        }

        /// <summary>Round 2, the first round with a Battle phase, on the player's turn.</summary>
        public static void ToBattle(GameState game, int player)
        {
            while (game.Round < 2) game.NextPhase();
            Advance(game, player, Phase.Battle);
        }
    }
}
