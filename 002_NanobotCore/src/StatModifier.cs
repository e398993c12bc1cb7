namespace Nanobot.Core
{
    public enum ModifierKind
    {
        Add,                // adds the value
        Multiply,           // multiplies by the value
        AddWhenAttacking,   // adds the value only when attacking
    }

    /// <summary>
    /// A single modifier to a stat. The default expiry (int.MaxValue) = forever.
    /// Source is a Msg — the message travels with the modifier to the card panel and the
    /// battle log; the exact same Msg renders everywhere.
    /// </summary>
    public sealed class StatModifier
    {
        public Stat Stat { get; }
        public ModifierKind Kind { get; }
        /// <summary>
        /// For Multiply this is a factor: 0 wipes everything applied before it, though
        /// AddWhenAttacking values still add after.
        /// </summary>
        public decimal Value { get; }
        public Msg Source { get; }
        /// <summary>The round after which the modifier is removed.</summary>
        public int ExpiresAfterRound { get; }

        /// <summary>
        /// The default int.MaxValue expiry makes the modifier permanent in practice.
        /// </summary>
        public StatModifier(Stat stat, ModifierKind kind, decimal value, Msg source, int expiresAfterRound = int.MaxValue)
        {
            Stat = stat;
            Kind = kind;
            Value = value;
            Source = source;
            ExpiresAfterRound = expiresAfterRound;
        }

        /// <summary>Raw, pre-built source text.</summary>
        public StatModifier(Stat stat, ModifierKind kind, decimal value, string source, int expiresAfterRound = int.MaxValue)
            : this(stat, kind, value, Msg.Raw(source), expiresAfterRound) { }
    }
}
