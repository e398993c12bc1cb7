namespace Nanobot.Core
{
    /// <summary>
    /// Attack rules:
    /// only weapons, shooters and heroes attack; other cards do not.
    ///
    /// - A shooter attacks combat, hero, shooter and mage cards.
    /// - A combat card or a hero attacks combat and hero cards; a shooter only when
    ///   the other side has NO combat/hero cards in the field at all.
    /// </summary>
    public static class Targeting
    {
        /// <summary>Whether an attacker may select a given target (an enemy card, not the player itself).</summary>
        public static bool CanAttackCard(CardType attacker, CardType target, bool defenderHasCombatCards)
        {
            // Mage, Magic, Field and BotStation cards never attack.
            if (!IsAttacker(attacker)) return false;

            // Shooters ignore defenderHasCombatCards and may hit any unit, mages included.
            if (attacker == CardType.Shooter)
                return IsOnBoardUnit(target);

            // Combat card or hero
            if (IsCombatLike(target)) return true;                   // combat, hero
            // Combat cards and heroes never target mages, and they target shooters only once no
            // combat or hero cards remain.
            return target == CardType.Shooter && !defenderHasCombatCards;
        }

        /// <summary>Whether an attacker may attack the player's life (no card selected).</summary>
        public static bool CanAttackLife(CardType attacker, bool defenderHasCombatCards)
        {
            if (!IsAttacker(attacker)) return false;
            // Shooters always reach life; combat cards and heroes only when the defender has no
            // combat or hero cards.
            if (attacker == CardType.Shooter) return true;
            return !defenderHasCombatCards;
        }

        private static bool IsAttacker(CardType type)
            => type == CardType.Combat || type == CardType.Hero || type == CardType.Shooter;

        /// <summary>Cards that count as "combat and heroes".</summary>
        private static bool IsCombatLike(CardType type)
            => type == CardType.Combat || type == CardType.Hero;

        private static bool IsOnBoardUnit(CardType type)
            => type == CardType.Combat || type == CardType.Hero
               || type == CardType.Shooter || type == CardType.Mage;
    }
}
