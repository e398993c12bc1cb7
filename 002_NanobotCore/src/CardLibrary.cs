/*
 * Turns deserialized card records into CardDefinition objects and serves them by id. FromData
 * checks each record, converts its text fields to enums through ParseEnum and builds its effects
 * through ParseEffects. It then files each result in both an id dictionary and an ordered list.
 * Any bad record aborts the whole build with a FormatException naming the card, so a partly filled
 * library is never returned.
 */
using System;
using System.Collections.Generic;

namespace Nanobot.Core
{
    /// <summary>Формат на файла с картите.</summary>
    [Serializable] public class CardData
    {
        /// <summary>
        /// Type, faction, alignment and the effect fields stay plain strings here and become enums
        /// only inside FromData.
        /// </summary>
        public string id, name, type, faction, alignment, skill;
        public int attack, defense, cost;
        public EffectData[] effects;
    }
    [Serializable] public class EffectData
    {
        public string trigger, target, action, stat, kind;
        public float value;
        public int duration;
    }
    [Serializable] public class CardDataFile { public CardData[] cards; }

    /// <summary>Библиотеката с карти: всички карти на играта по техния номер.</summary>
    public sealed class CardLibrary
    {
        /// <summary>
        /// Every definition goes into both collections: _byId serves lookups and _all keeps the
        /// input order for All.
        /// </summary>
        readonly Dictionary<string, CardDefinition> _byId = new Dictionary<string, CardDefinition>();
        readonly List<CardDefinition> _all = new List<CardDefinition>();

        public IReadOnlyList<CardDefinition> All => _all;

        public CardDefinition Get(string id)
        {
            // An unknown id throws instead of returning null; TryGet is the form for ids that may
            // be absent.
            if (!_byId.TryGetValue(id, out var d))
                throw new KeyNotFoundException("Няма карта с номер " + id);
            return d;
        }

        /// <summary>Като Get, но връща false вместо да хвърля изключение.</summary>
        public bool TryGet(string id, out CardDefinition definition)
            => _byId.TryGetValue(id ?? "", out definition);

        /// <summary>Строи библиотеката от вече прочетени данни.</summary>
        public static CardLibrary FromData(IEnumerable<CardData> cards)
        {
            var library = new CardLibrary();
            foreach (var c in cards)
            {
                if (string.IsNullOrEmpty(c.id))
                    throw new System.FormatException("Карта без номер: " + c.name);
                // Duplicate ids are rejected with a message naming the id; without this check,
                // Dictionary.Add below would throw a plain ArgumentException.
                if (library._byId.ContainsKey(c.id))
                    throw new System.FormatException("Повтарящ се номер на карта: " + c.id);

                var def = new CardDefinition(
                    c.id,
                    c.name,
                    ParseEnum<CardType>(c.type, c.id, "type"),
                    ParseEnum<Faction>(c.faction, c.id, "faction"),
                    ParseEnum<Alignment>(c.alignment, c.id, "alignment"),
                    c.attack,
                    c.defense,
                    c.cost,
                    c.skill,
                    ParseEffects(c));
                library._byId.Add(c.id, def);
                library._all.Add(def);
            }
            return library;
        }

        static List<EffectDefinition> ParseEffects(CardData card)
        {
            var result = new List<EffectDefinition>();
            // A card with no effects array gets an empty list, not null.
            if (card.effects == null) return result;
            foreach (var e in card.effects)
                result.Add(new EffectDefinition(
                    ParseEnum<EffectTrigger>(e.trigger, card.id, "trigger"),
                    ParseEnum<EffectTarget>(e.target, card.id, "target"),
                    ParseEnum<EffectAction>(e.action, card.id, "action"),
                    ParseEnum<Stat>(e.stat, card.id, "stat"),
                    ParseEnum<ModifierKind>(e.kind, card.id, "kind"),
                    (decimal)e.value,
                    e.duration));
            return result;
        }

        static T ParseEnum<T>(string text, string cardId, string field)
        {
            // Parsing ignores case, so "combat" and "Combat" both match. A null, empty or unknown
            // value is rethrown as a FormatException naming the card id and the field.
            try { return (T)Enum.Parse(typeof(T), text, true); }
            catch (Exception) { throw new System.FormatException("Карта " + cardId + ": непозната стойност '" + text + "' в " + field); }
        }
    }
}
