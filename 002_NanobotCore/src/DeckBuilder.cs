using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    public static class DeckBuilder
    {
        /// <summary>Брой станции в стартовото тесте.</summary>
        public const int StationsInStarterDeck = 5;

        /// <summary>
        /// Стартовото тесте на новак: станции и всички бойни и стрелкови карти на фракцията.
        /// </summary>
        public static List<CardInstance> Starter(CardLibrary library, Faction faction)
        {
            var deck = new List<CardInstance>();

            // Throws KeyNotFoundException if the catalogue has no "bot_station".
            var station = library.Get("bot_station");
            for (int i = 0; i < StationsInStarterDeck; i++)
                deck.Add(new CardInstance(station));
            
            // Order is stations first, then Combat, then Shooter cards, each in library order. The
            // faction's other types are left out.
            foreach (var card in library.All.Where(c => c.Faction == faction && c.Type == CardType.Combat))
                deck.Add(new CardInstance(card));
            foreach (var card in library.All.Where(c => c.Faction == faction && c.Type == CardType.Shooter))
                deck.Add(new CardInstance(card));

            return deck;
        }
    }
}
