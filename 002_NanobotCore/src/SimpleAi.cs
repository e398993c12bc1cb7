using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    /// <summary>
    /// A basic AI for the robot's turn: places the station first, then its other
    /// available cards, and attacks the player.
    /// </summary>
    public static class SimpleAi
    {
        /// <summary>
        /// Plays one full robot turn (preparation + battle), leaving the game back on a player's turn.
        /// A note for each placement and attack is returned for the battle screen.
        /// </summary>
        public static IEnumerable<Msg> PlayTurn(GameState game)
        {
            // This is an iterator: nothing runs until the caller enumerates, and each placement or
            // attack happens as the next note is pulled. Stopping early leaves the turn
            // unfinished.
            int me = game.ActiveIndex;
            var player = game.Active;

            // Preparation: the station first, then units (strongest first).
            var station = player.Deck.FirstOrDefault(c =>
                c.Definition.Type == CardType.BotStation && player.IsAvailable(c));
            if (station != null)
            {
                // The station is placed before any unit so it can claim a back-row slot first.
                int slot = FirstFree(player, Row.Back);
                if (slot >= 0 && game.ValidatePlace(station, slot) == null)
                {
                    game.PlaceCard(station, slot);
                    yield return new Msg("ai.place_station", player.Name);
                }
            }
            // Costliest cards come first, so they get free slots before cheaper ones.
            var units = player.Deck
                .Where(c => c.Definition.Type != CardType.BotStation && player.IsAvailable(c))
                .OrderByDescending(c => GameState.CostOf(c)).ToList();
            foreach (var card in units)
            {
                int slot = FirstFree(player, GameState.RowFor(card.Definition.Type));
                // A null from ValidatePlace means the move is allowed; a full row or any refusal
                // skips the card.
                if (slot < 0 || game.ValidatePlace(card, slot) != null) continue;
                game.PlaceCard(card, slot);
                yield return new Msg("ai.place_card", player.Name, card.Definition);
            }

            game.NextPhase(); // → Battle
            if (game.Phase == Phase.Battle && !game.GameOver)
            {
                // This is a snapshot, because attacks can destroy cards and change the field while
                // iterating.
                foreach (var attacker in player.FieldCards.ToList())
                {
                    if (game.GameOver) break;
                    // Only cards that can hit neither life nor any enemy card are skipped.
                    if (game.ValidateAttack(attacker, null) != null
                        && !HasAnyTarget(game, attacker))
                        continue;
                    var note = AttackWith(game, attacker);
                    if (note != null) yield return note;
                }
                if (!game.GameOver)
                    game.NextPhase(); // → End
            }

            // This only advances while the turn is still the robot's, so it never passes over the
            // opponent's turn.
            if (!game.GameOver && game.ActiveIndex == me)
                game.NextPhase(); // End → opponent
        }

        private static Msg AttackWith(GameState game, FieldCard attacker)
        {
            var player = game.Active;
            // Passing true counts the attacker's attack-only modifiers; defenders' standing attack
            // is read with false.
            int attack = game.AttackValue(attacker, true);

            // A card whose standing value is lower than this attack; strongest defeatable first.
            FieldCard target = null;
            int best = -1;
            foreach (var candidate in game.Opponent.FieldCards.ToList())
            {
                if (game.ValidateAttack(attacker, candidate) != null) continue;
                // a card in attack position stands with its attack
                int standing = candidate.Position == Position.Attack
                    ? game.AttackValue(candidate, false) : game.DefenseValue(candidate);
                // Picks the highest standing value still strictly below the attack, keeping the
                // first candidate on ties. Cards it cannot beat are never chosen.
                if (attack > standing && standing > best)
                {
                    target = candidate;
                    best = standing;
                }
            }

            if (target != null)
            {
                // Read before the attack, which may remove the target.
                var targetType = target.Card.Definition;
                game.Attack(attacker, target);
                return new Msg("ai.attack_card", player.Name, attacker.Card.Definition, targetType);
            }

            // Falls back to the life total only when no beatable card exists and the rules allow
            // it; otherwise the card does not attack.
            if (game.ValidateAttack(attacker, null) == null)
            {
                game.Attack(attacker, null);
                return new Msg("ai.attack_life", player.Name, attacker.Card.Definition, attack);
            }
            return null;
        }

        private static bool HasAnyTarget(GameState game, FieldCard attacker)
            => game.Opponent.FieldCards.Any(t => game.ValidateAttack(attacker, t) == null);

        private static int FirstFree(PlayerState player, Row row)
        {
            // Five slots per row; -1 means the row is full.
            for (int i = 0; i < 5; i++)
                if (player.SlotAt(row, i) == null) return i;
            return -1;
        }
    }
}
