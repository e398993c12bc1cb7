namespace Nanobot.Core
{
    /// <summary>
    /// Кои видове карти растат и до колко. Единственото място, което знае тези правила.
    /// </summary>
    public static class LevelGrowth
    {
        public const int MaxLevel = 50;
        public const int MaxHeroLevel = 60;

        /// <summary>
        /// Heroes cap at level 60, all other growing types at 50.
        /// </summary>
        public static int MaxLevelFor(CardType type) => type == CardType.Hero ? MaxHeroLevel : MaxLevel;

        public static bool HasLevels(CardType type)
            => type == CardType.Combat || type == CardType.Shooter || type == CardType.Mage || type == CardType.Hero;

        /// <summary>Колко всяка стъпка добавя.</summary>
        public static int StepFor(CardType type)
        {
            switch (type)
            {
                case CardType.Combat:
                case CardType.Hero:
                    return 50;
                case CardType.Shooter:
                case CardType.Mage:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>Магьосникът не може да качи атака - само защита.</summary>
        public static bool CanPickAttack(CardType type) => type != CardType.Mage && HasLevels(type);
    }
}
