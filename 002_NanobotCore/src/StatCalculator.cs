using System;
using System.Collections.Generic;

namespace Nanobot.Core
{
    /// <summary>
    /// A single calculation step, for the attack/defence breakdown panel.
    /// Running is the accumulated value after this step.
    /// </summary>
    public sealed class BreakdownLine
    {
        public Msg Label { get; }
        /// <summary>
        /// For Multiply rows this holds the factor, not a delta.
        /// </summary>
        public decimal Value { get; }      // delta at this step (the base value for the base row)
        public decimal Running { get; }    // the accumulated value

        public BreakdownLine(Msg label, decimal value, decimal running)
        {
            Label = label;
            Value = value;
            Running = running;
        }
    }

    /// <summary>Final value + every step that built it, to show how the card earned its stat.</summary>
    public sealed class StatBreakdown
    {
        /// <summary>
        /// Rounded, while the last line's Running keeps the unrounded value (26.5 there shows as 27
        /// here).
        /// </summary>
        public int Final { get; }
        public IReadOnlyList<BreakdownLine> Lines { get; }

        public StatBreakdown(int final, IReadOnlyList<BreakdownLine> lines)
        {
            Final = final;
            Lines = lines;
        }
    }

    public static class StatCalculator
    {
        /// <summary>Effective value of a stat for a card. isAttacking is true for the attack stat of a card in the Attack position.</summary>
        public static StatBreakdown Compute(Stat stat, int baseValue, int levelBonus,
            IEnumerable<StatModifier> modifiers, bool isAttacking = false)
        {
            var lines = new List<BreakdownLine>();
            // decimal keeps factors like 1.5 exact through every step.
            decimal value = baseValue;
            lines.Add(new BreakdownLine(new Msg("calc.base"), baseValue, value));

            // The card mastery level merges into the BASE value — every modifier then
            // works on the whole (base + level) sum.
            if (levelBonus != 0)
            {
                value += levelBonus;
                lines.Add(new BreakdownLine(new Msg("calc.levels"), levelBonus, value));
            }

            // Additions first, then multiplications, then conditional additions — each in input order.
            var adds = new List<StatModifier>();
            var multiplies = new List<StatModifier>();
            var conditional = new List<StatModifier>();
            foreach (var m in modifiers)
            {
                // Modifiers for the other stat are ignored, and AddWhenAttacking ones are dropped
                // unless isAttacking.
                if (m.Stat != stat) continue;
                switch (m.Kind)
                {
                    case ModifierKind.Add: adds.Add(m); break;
                    case ModifierKind.Multiply: multiplies.Add(m); break;
                    case ModifierKind.AddWhenAttacking: if (isAttacking) conditional.Add(m); break;
                }
            }

            // Example: base 10, level 2, +3, ×1.5 and +4 when attacking run 10 → 12 → 15 → 22.5 →
            // 26.5, final 27. Reordering the groups changes the result.
            foreach (var m in adds)
            {
                value += m.Value;
                lines.Add(new BreakdownLine(m.Source, m.Value, value));
            }
            foreach (var m in multiplies)
            {
                value *= m.Value;
                lines.Add(new BreakdownLine(m.Source, m.Value, value));
            }
            foreach (var m in conditional)
            {
                value += m.Value;
                lines.Add(new BreakdownLine(m.Source, m.Value, value));
            }

            // Clamped before rounding, so the final value is never negative.
            if (value < 0)
            {
                value = 0;
                lines.Add(new BreakdownLine(new Msg("calc.min_zero"), 0m, value));
            }
            // AwayFromZero turns 26.5 into 27, not the banker's 26.
            return new StatBreakdown((int)decimal.Round(value, MidpointRounding.AwayFromZero), lines);
        }
    }
}
