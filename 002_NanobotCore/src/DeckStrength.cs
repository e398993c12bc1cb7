using System;
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    /// <summary>
    /// Bot's point total. For every card:
    ///   Combat (weapon), Shooter and Mage: 1 point per level.
    ///   Hero: 2 points per level.
    ///   Any other card (action card, field, station): 10 points per card cost.
    /// Base Attack = advanced formula, NO mage modifiers:
    ///   (average of all card points + average of the 5 strongest) / 2
    /// The bot uses the TOTAL of the whole deck.
    /// </summary>
    public static class DeckStrength
    {
        public static int Points(CardInstance card)
        {
            switch (card.Definition.Type)
            {
                case CardType.Combat:
                case CardType.Shooter:
                case CardType.Mage:
                    return card.Level;
                case CardType.Hero:
                    return card.Level * 2;
                default: // action card, field or station
                    // Magic, Field and BotStation cards are valued by cost, not by level.
                    return GameState.CostOf(card) * 10;
            }
        }

        public static double Compute(IEnumerable<CardInstance> cards)
        {
            // Sorted descending so Take(5) picks the strongest; with fewer than five cards, the
            // top average covers them all.
            var points = cards.Select(Points).OrderByDescending(p => p).ToList();
            // Average throws on an empty sequence, so an empty deck scores 0 here.
            if (points.Count == 0) return 0;
            double average = points.Average();
            double topAverage = points.Take(5).Average();
            // Example: points 10, 8, 6, 4, 2, 1 give (31/6 + 30/5) / 2 ≈ 5.58.
            return (average + topAverage) / 2.0;
        }
    }
}
