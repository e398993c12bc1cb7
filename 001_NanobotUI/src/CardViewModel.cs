using System;
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>
    /// Какво точно показва лицето на картата. Изчислява се тук, а не в изгледа.
    /// </summary>
    public sealed class CardViewModel
    {
        public string Id;
        public string Name;
        public string ShortType;
        public string TypeLine;
        /// <summary>Цена на картата; показва се горе вдясно на голямата карта.</summary>
        public int Cost;
        public int Level;
        public bool HasLevel;
        public bool HasStats;
        public int Attack;
        public int Defense;
        /// <summary>Станциите нямат сила; на тяхно място стои това.</summary>
        public string StationText;
        public string Description;
        /// <summary>Редът долу в компактната карта – напр. „(1/5) Приятелски“.</summary>
        public string PositionText;
        public Color Color;

        /// <summary>
        /// Attack and defence are supplied by the caller and are not read from the definition. Cost
        /// comes from GameState.CostOf, and the colour depends on the card's current level.
        /// </summary>
        public static CardViewModel Build(CardInstance card, Theme theme,
            int attack, int defense, string footer)
        {
            CardDefinition d = card.Definition;
            // These four types show attack and defence; every other type leaves HasStats false.
            bool likeNanorobot = d.Type == CardType.Combat || d.Type == CardType.Shooter
                || d.Type == CardType.Mage || d.Type == CardType.Hero;
            // Keys are built from lowercased enum names, so CardType.Combat looks up
            // "type.combat". Renaming an enum member changes the key.
            string type = Loc.T("type." + d.Type.ToString().ToLowerInvariant());
            string faction = Loc.T("faction." + d.Faction.ToString().ToLowerInvariant());
            // The alignment part is added only when the card has one, and it uses a separate
            // three-argument key.
            string typeLine = d.Alignment == Alignment.None
                ? Loc.T("card.typeline", type, faction)
                : Loc.T("card.typeline_align", type, faction,
                    Loc.T("align." + d.Alignment.ToString().ToLowerInvariant()));
            // StationText stays empty for non-stations. CardFace treats empty as no centre text,
            // so the stats plate hides for cards with neither stats nor station text.
            return new CardViewModel
            {
                Id = d.Id,
                Name = Loc.CardName(d),
                ShortType = type,
                TypeLine = typeLine,
                Cost = GameState.CostOf(card),
                Level = card.Level,
                HasLevel = LevelGrowth.HasLevels(d.Type),
                HasStats = likeNanorobot,
                Attack = attack,
                Defense = defense,
                StationText = d.Type == CardType.BotStation ? Loc.T("card.station_text") : "",
                Description = Loc.CardSkill(d),
                PositionText = footer,
                Color = theme.CardColor(d, card.Level),
            };
        }
    }
}
