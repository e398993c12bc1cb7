using System.Collections.Generic;

namespace Nanobot.Core
{
    /// <summary>
    /// Един уникален ефект на една карта (не е умение: всяка карта може да има няколко ефекта подред).
    /// </summary>
    public sealed class EffectDefinition
    {
        /// <summary>
        /// One shared empty list for every card without effects, so Effects is never null.
        /// </summary>
        public static readonly IReadOnlyList<EffectDefinition> None = new EffectDefinition[0];

        public EffectTrigger Trigger { get; }
        public EffectTarget Target { get; }
        public EffectAction Action { get; }
        public Stat Stat { get; }
        public ModifierKind Kind { get; }
        public decimal Value { get; }
        public int DurationRounds { get; }

        public EffectDefinition(EffectTrigger trigger, EffectTarget target, EffectAction action,
            Stat stat, ModifierKind kind, decimal value, int durationRounds = 0)
            => (Trigger, Target, Action, Stat, Kind, Value, DurationRounds) = (trigger, target, action, stat, kind, value, durationRounds);
    }
}
