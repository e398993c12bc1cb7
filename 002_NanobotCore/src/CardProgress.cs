using System;

namespace Nanobot.Core
{
    /// <summary>
    /// Card growth rules: XP required, the attack/defence pick on level up,
    /// and who may use their level at all.
    /// </summary>
    public static class CardProgress
    {
        /// <summary>Whether the card grows by levels at all.</summary>
        public static bool HasLevels(CardInstance card)
            => LevelGrowth.HasLevels(card.Definition.Type);

        public static int XpNeeded(CardInstance card, ProgressionConfig config)
            => config.XpForNext(card.Level);

        public static bool CanUpgrade(CardInstance card, ProgressionConfig config)
            => card.CanLevelUp && card.Xp >= XpNeeded(card, config);

        /// <summary>Defence is always available; attack only where the card kind allows it.</summary>
        public static bool CanPick(CardInstance card, Stat stat)
            => stat == Stat.Defense || LevelGrowth.CanPickAttack(card.Definition.Type);

        /// <summary>Level up: spend the XP, then the player picks attack or defence.</summary>
        public static void Upgrade(CardInstance card, Stat stat, ProgressionConfig config)
        {
            // Both checks run before anything changes, so a rejected upgrade leaves XP and level
            // untouched.
            if (!CanUpgrade(card, config))
                throw new InvalidOperationException("Картата не може да се усили сега.");
            if (!CanPick(card, stat))
                throw new InvalidOperationException("Този вид карта расте само по защита.");

            // XP is deducted at the current level's price before LevelUp raises the level, and the
            // surplus carries over. With the defaults, level 1 with 25 XP keeps 5.
            card.Xp -= XpNeeded(card, config);
            card.LevelUp(stat);
        }
    }
}
