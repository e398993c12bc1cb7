/*
 * Wraps one card instance placed on the field. Row and slot index are fixed at creation, while
 * position, face-down state and per-turn flags change during play; a new field card starts in
 * Attack position.
 */
using System.Collections.Generic;

namespace Nanobot.Core
{
    /// <summary>Една карта на полето — с ред, позиция и временни промени.</summary>
    public sealed class FieldCard
    {
        public CardInstance Card { get; }
        public Row Row { get; }
        public int Index { get; }
        
        public Position Position { get; set; }

        public bool FaceDown { get; set; }
        public bool HasAttacked { get; set; }
        public bool HasChangedPosition { get; set; }

        public bool ShotLocked { get; set; }

        public int TempAttackReduction { get; set; }
        public int TempDefenseReduction { get; set; }

        /// <summary>
        /// Modifiers added here land on the card instance's own list and outlive its time on the
        /// field.
        /// </summary>
        public List<StatModifier> Modifiers => Card.Modifiers;

        public FieldCard(CardInstance card, Row row, int index)
        {
            Card = card;
            Row = row;
            Index = index;
            Position = Position.Attack;
        }

        public CardType Type => Card.Definition.Type;
    }
}
