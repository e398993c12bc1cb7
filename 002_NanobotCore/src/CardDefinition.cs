/*
 * Holds one catalog card's fixed data. The constructor sets every property once, and all of them
 * are read-only afterwards. CardLibrary builds these objects from parsed file records.
 */
using System.Collections.Generic;

namespace Nanobot.Core
{
    /// <summary>Една карта от каталога — данни, не поведение. Всички копия на картата споделят една такава.</summary>
    public sealed class CardDefinition
    {
        public string Id { get; }
        public string Name { get; }
        public CardType Type { get; }
        public Faction Faction { get; }
        public Alignment Alignment { get; }
        public int BaseAttack { get; }
        public int BaseDefense { get; }
        public int BotCost { get; }
        public string Skill { get; }
        public IReadOnlyList<EffectDefinition> Effects { get; }

        public CardDefinition(string id, string name, CardType type, Faction faction, Alignment alignment,
            int baseAttack, int baseDefense, int botCost, string skill = null,
            IReadOnlyList<EffectDefinition> effects = null)
        {
            Id = id; Name = name; Type = type; Faction = faction; Alignment = alignment;
            BaseAttack = baseAttack; BaseDefense = baseDefense; BotCost = botCost;
            Skill = skill;
            // A missing effects list becomes the shared empty EffectDefinition.None, so Effects is
            // never null and callers can loop over it without a check.
            Effects = effects ?? EffectDefinition.None;
        }
    }
}
