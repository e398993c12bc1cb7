/*
 * Tracks one owned card's progress on top of its shared definition: picks split into attack,
 * defense and still-unassigned, plus experience and a list of stat modifiers. Level is derived,
 * not stored, so every pick, assigned or pending, raises it by one. AssignPending moves an
 * existing pending pick into a direction, while LevelUp creates a new pick outright. Both refuse
 * attack picks for types that LevelGrowth marks as defense-only. The level bonuses multiply the
 * picks by the per-type step from LevelGrowth.
 */
using System;
using System.Collections.Generic;

namespace Nanobot.Core
{
    public sealed class CardInstance
    {
        public CardDefinition Definition { get; }

        /// <summary>Избори, сложени в атака.</summary>
        public int AttackPicks { get; private set; }

        /// <summary>Избори, сложени в защита.</summary>
        public int DefensePicks { get; private set; }

        /// <summary>Избори, които чакат играчът да реши къде да ги сложи.</summary>
        public int PendingPicks { get; private set; }

        public int Xp { get; set; }

        /// <summary>Нивото: 1 плюс всички избори.</summary>
        public int Level => 1 + AttackPicks + DefensePicks + PendingPicks;

        /// <summary>
        /// Sets all progress at once, for loaded data and for fusion. Every value is checked before
        /// any field is written, so a rejected call leaves the card unchanged.
        /// </summary>
        public void RestoreProgress(int attackPicks, int defensePicks, int pendingPicks, int xp)
        {
            if (attackPicks < 0 || defensePicks < 0 || pendingPicks < 0 || xp < 0)
                throw new ArgumentException("Отрицателни стойности.");
            AttackPicks = attackPicks;
            DefensePicks = defensePicks;
            PendingPicks = pendingPicks;
            Xp = xp;
        }

        /// <summary>Бонуси от ефекти върху тази карта НА ПОЛЕТО.</summary>
        public List<StatModifier> Modifiers { get; } = new List<StatModifier>();

        public CardInstance(CardDefinition definition)
        {
            Definition = definition;
        }

        /// <summary>
        /// Turning a pending pick into an assigned one keeps Level the same, because Level also
        /// counts pending picks. Only the attack/defense split changes, and any value other than
        /// Stat.Attack goes to defense.
        /// </summary>
        public void AssignPending(Stat chosen)
        {
            if (PendingPicks <= 0)
                throw new InvalidOperationException("Няма неразпределени избори.");
            if (chosen == Stat.Attack && !LevelGrowth.CanPickAttack(Definition.Type))
                throw new InvalidOperationException("Този вид карта расте само по защита.");
            PendingPicks--;
            if (chosen == Stat.Attack) AttackPicks++; else DefensePicks++;
        }

        /// <summary>
        /// Types without levels can never level up. Others stop at their type cap, for example
        /// level 60 for a Hero and 50 for a Combat card.
        /// </summary>
        public bool CanLevelUp => LevelGrowth.HasLevels(Definition.Type) && Level < LevelGrowth.MaxLevelFor(Definition.Type);

        /// <summary>Избор в играта върху карта от колекцията: +1 ниво, посоката разпределя бонуса.</summary>
        public void LevelUp(Stat chosen)
        {
            // Unlike AssignPending, this adds a new pick, so Level rises by one. The cap check
            // runs first, and a rejected attack pick changes nothing.
            if (!CanLevelUp) throw new InvalidOperationException("Картата не може да се вдига повече.");
            if (chosen == Stat.Attack)
            {
                if (!LevelGrowth.CanPickAttack(Definition.Type))
                    throw new InvalidOperationException("Този вид карта расте само по защита.");
                AttackPicks++;
            }
            else DefensePicks++;
        }

        /// <summary>
        /// Example: a Combat card with 3 attack picks gets 3 × 50 = 150 attack, and a Shooter with
        /// 3 picks gets 3 × 5 = 15. Types without levels get 0 per pick.
        /// </summary>
        public int AttackLevelBonus => AttackPicks * LevelGrowth.StepFor(Definition.Type);
        public int DefenseLevelBonus => DefensePicks * LevelGrowth.StepFor(Definition.Type);
    }
}
