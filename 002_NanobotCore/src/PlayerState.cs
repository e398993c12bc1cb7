/*
 * Holds one player's duel state: life, bots, the fixed deck, the graveyard and a 3 × 5 grid of
 * field slots. Rule queries such as bot income, availability, combat presence and the ability to
 * deal damage are recomputed from the grid, deck and graveyard on every call rather than cached.
 * Bot income counts the stations currently on the field plus any bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    public sealed class PlayerState
    {
        public const int StartLife = 10000;
        public const int SlotsPerRow = 5;
        /// <summary>Таванът - по-малко карти не е проблем.</summary>
        public const int MaxDeckSize = 60;

        public string Name { get; }
        public int Life { get; set; }
        public int Bots { get; set; }
        public int Rank { get; set; }
        public IReadOnlyList<CardInstance> Deck { get; }
        public List<CardInstance> Graveyard { get; } = new List<CardInstance>();

        /// <summary>
        /// The first index is the row cast to int and the second the slot from 0 to 4; null means
        /// empty.
        /// </summary>
        private readonly FieldCard[,] _slots = new FieldCard[3, SlotsPerRow];

        public PlayerState(string name, IEnumerable<CardInstance> deck)
        {
            Name = name;
            Life = StartLife;
            List<CardInstance> cards = deck.ToList();
            // Decks above 60 cards are rejected; smaller ones, even empty, are accepted.
            if (cards.Count > MaxDeckSize) throw new ArgumentException("Тестето е най-много " + MaxDeckSize + " карти.");
            Deck = cards;
        }

        public FieldCard SlotAt(Row row, int index) => _slots[(int)row, index];

        /// <summary>
        /// Overwrites whatever the slot holds; callers validate placement beforehand.
        /// </summary>
        internal void SetSlot(Row row, int index, FieldCard card) => _slots[(int)row, index] = card;

        public IEnumerable<FieldCard> FieldCards
        {
            get
            {
                // Walks the rows in order, then the slots, yielding occupied cards lazily, so each
                // enumeration reads the current grid.
                for (int r = 0; r < 3; r++)
                    for (int i = 0; i < SlotsPerRow; i++)
                        if (_slots[r, i] != null) yield return _slots[r, i];
            }
        }

        public int StationCount => FieldCards.Count(c => c.Type == CardType.BotStation);

        public int BonusBotsPerTurn { get; set; }

        /// <summary>Неизползваните ботове остават за следващия ход.</summary>
        public bool KeepUnusedBots { get; set; }
        /// <summary>
        /// Each station on the field adds one bot per turn.
        /// </summary>
        public int BotIncome => StationCount + BonusBotsPerTurn;

        public bool StationPlacedThisTurn { get; set; }
        public bool HasCombatCardsOnField => FieldCards.Any(c => c.Type == CardType.Combat || c.Type == CardType.Hero);

        public bool IsOnField(CardInstance card) => FieldCards.Any(c => ReferenceEquals(c.Card, card));

        /// <summary>Карта е свободна, ако е в тестето, не е на полето и не е умряла този дуел.</summary>
        public bool IsAvailable(CardInstance card)
            => Deck.Contains(card) && !IsOnField(card) && !Graveyard.Contains(card);

        /// <summary>Може ли този играч да нанася щети - ако не, останалите карти се само бранят и не могат да победят.</summary>
        public bool HasDamageDealers
            => Deck.Any(c => !Graveyard.Contains(c) && CanDealDamage(c.Definition.Type));

        /// <summary>
        /// Mage is not counted, so a player with only Mages and non-fighting cards left outside the
        /// graveyard has lost.
        /// </summary>
        private static bool CanDealDamage(CardType type)
            => type == CardType.Combat || type == CardType.Shooter || type == CardType.Hero;
    }
}
