namespace Nanobot.Core
{
    public enum CombatOutcome
    {
        TargetDestroyed,    // атакуващата унищожава защитаващата
        AttackerDestroyed,  // защитаващата унищожава атакуващата
        BothDestroyed,      // равни стойности срещу карта в атака
        NoEffect,           // картата в защита оцелява
    }

    /// <summary>
    /// Резултатът от една размяна.
    /// </summary>
    public sealed class CombatResult
    {
        public CombatOutcome Outcome { get; }
        public int DamageToDefenderPlayer { get; }
        public int DamageToAttackerPlayer { get; }
        /// <summary>С колко се намалява стойността на целта, когато атаката е по-слаба — равно на атаката.</summary>
        public int TargetReduction { get; }

        public CombatResult(CombatOutcome outcome, int damageToDefenderPlayer, int damageToAttackerPlayer, int targetReduction)
            => (Outcome, DamageToDefenderPlayer, DamageToAttackerPlayer, TargetReduction) = (outcome, damageToDefenderPlayer, damageToAttackerPlayer, targetReduction);
    }

    public static class CombatResolver
    {
        /// <summary>Размяна карта срещу карта. Атакуващата се унищожава само ако целта е в атака.</summary>
        public static CombatResult ResolveCardAttack(int attackValue, Position targetPosition, int targetValue)
        {
            // Against a card in attack, the difference hits the losing side's player. At 7 against
            // 5 the target dies and its player takes 2. At 3 against 5 the attacker dies, its
            // player takes 2 and the target loses 3.
            if (targetPosition == Position.Attack)
            {
                if (attackValue > targetValue)
                    return new CombatResult(CombatOutcome.TargetDestroyed, attackValue - targetValue, 0, 0);
                if (attackValue < targetValue)
                    return new CombatResult(CombatOutcome.AttackerDestroyed, 0, targetValue - attackValue, attackValue);
                return new CombatResult(CombatOutcome.BothDestroyed, 0, 0, 0);
            }

            // A card in defence never costs its own player life. It dies only to a strictly higher
            // attack, and a weaker attack costs the attacker's player the difference.
            if (attackValue > targetValue)
                return new CombatResult(CombatOutcome.TargetDestroyed, 0, 0, 0);
            if (attackValue < targetValue)
                return new CombatResult(CombatOutcome.NoEffect, 0, targetValue - attackValue, attackValue);
            return new CombatResult(CombatOutcome.NoEffect, 0, 0, 0);
        }

        /// <summary>
        /// A negative attack does no damage instead of healing.
        /// </summary>
        public static int ResolveDirectAttack(int attackValue)
            => attackValue < 0 ? 0 : attackValue;
    }
}
