using System;
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>Описание на тема в JSON (Resources/Themes/&lt;папка&gt;/theme.json).</summary>
    [Serializable]
    public class ThemeData
    {
        public string name;
        public string background;
        public string slotBack, slotMiddle, slotFront, statsBox, botsBox, fieldBox, graveBox, deckBox, divider;
        public string textColor, mutedText, place, target, selected, buttonOn, buttonOff;
        public string cardCombat, cardShooter, cardMage, cardMagic, cardField, cardHero;
        public string boardImage, slotBackImage, slotMiddleImage, slotFrontImage, boxImage, cardFrameImage;
        /// <summary>Рамката на картата като 9-слайс (пиксели): режат се ъглите, ивиците се
        /// разтягат. 0 = без 9-слайс — рамката се разтяга цялата (стария начин).</summary>
        public float cardFrameBorder;
        public string cardBackImage, slotFrameImage, boxFrameImage, buttonFrameImage;
        public bool noEdges;
        /// <summary>(1) Подробен изглед: положенията на плочките върху картата.</summary>
        public CardLayoutData layout;
        /// <summary>(2) Компактен изглед (миниатюра).</summary>
        public CardLayoutData compactLayout;
        /// <summary>(3) Плочките върху самата карта: име, статистики, информация.</summary>
        public string nameImage, statsImage, infoImage, levelBadgeImage;
        public string iconAttack, iconDefense, iconCost;
        /// <summary>Шрифтът на текста върху картата (Resources/Themes/&lt;папка&gt;/&lt;font&gt;).</summary>
        public string font;
        /// <summary>Оцветяване с цвят на героя — кои плочки се боядисват: комбинация от
        /// "name" (панелът и тънката линия), "stats", "info" (панелите на статистиките и
        /// информацията, съдържанието вътре си остава в черно), "frame" (рамката).</summary>
        public string tintParts;
        /// <summary>Колко да се вземе от цвета (0–1): 1 = пълен цвят, 0.5 = наполовина бяло.</summary>
        public float tintStrength;
        /// <summary>Контур на текста върху картата, цвят "#RRGGBBAA" и дебелина в пиксели (0 = без контур).</summary>
        public string outlineColor;
        public float outlineSize;
        public SliceData[] slices;
    }

    /// <summary>Положение на плочка — части от 1, спрямо страната на която стои.</summary>
    [Serializable]
    public class RectData
    {
        public float x, y, w, h;
    }

    /// <summary>Положенията на плочките върху картата. Плочка без данни или с празно w/h
    /// използва вписаното по подразбиране.</summary>
    [Serializable]
    public class CardLayoutData
    {
        public RectData name, stats, info;
        public RectData footer;
        public RectData nameText, statsInner, infoInner;
    }

    [Serializable]
    public class SliceData
    {
        public string image;
        public int left, top, right, bottom;
    }

    [Serializable]
    public class ThemeList
    {
        public string[] themes;
    }

    public sealed class Theme
    {
        public string Folder;
        public string DisplayName;
        public Color Background, SlotBack, SlotMiddle, SlotFront, StatsBox, BotsBox, FieldBox, GraveBox, DeckBox, Divider;
        public Color TextColor, MutedText, Place, Target, Selected, ButtonOn, ButtonOff;
        public Color CardCombat, CardShooter, CardMage, CardMagic, CardField, CardHero;
        public Sprite Board, SlotBackImage, SlotMiddleImage, SlotFrontImage, BoxImage, CardFrame, CardBack, SlotFrame, BoxFrame, ButtonFrame;
        public bool NoEdges;
        public float CardFrameBorder;
        // Плочките върху плочата (по фигура).
        public CardLayout Detailed, Compact;
        // Плочките върху самата карта и техните икони/шрифт.
        public Sprite NamePlate, StatsPlate, InfoPlate, LevelBadge, IconAttack, IconDefense, IconCost;
        public Font CardFont;
        public bool TintName, TintStats, TintInfo, TintFrame;
        public float TintStrength;
        public Color OutlineColor;
        public float OutlineSize;

        /// <summary>Яркостта на цвета на картата по степени на нивото.</summary>
        private static readonly float[] LevelBrightness = { 0.4f, 0.55f, 0.7f, 0.85f, 1f };

        /// <summary>Цветът за боядисване по цвета на героя, със силата от tintStrength.</summary>
        public Color Tint(Color cardColor)
            => Color.Lerp(Color.white, new Color(cardColor.r, cardColor.g, cardColor.b, 1f), TintStrength);

        /// <summary>Цветът на картата: по тип и, ако типът има нива, затъмнен според нивото.</summary>
        public Color CardColor(CardDefinition definition, int level)
        {
            var core = definition.Type switch
            {
                CardType.Combat => CardCombat,
                CardType.Shooter => CardShooter,
                CardType.Mage => CardMage,
                CardType.Magic => CardMagic,
                CardType.Field => CardField,
                _ => CardHero,
            };
            // Степента по максималното ниво на картата, а не с фиксирани прагове — при
            // ниво 1 е най-бледо, с растежа на нивото — по-ярко.
            // Без нива яркостта е пълна.
            var steps = LevelBrightness.Length - 1;
            // Types without levels keep steps at the last index, which means full brightness 1.
            if (LevelGrowth.HasLevels(definition.Type))
            {
                var max = LevelGrowth.MaxLevelFor(definition.Type);
                // Integer division spreads the levels over the five steps. With max 10, level 1
                // gives 0 (0.4), level 3 gives 1 and level 10 gives 45/10 = 4 (1.0). Levels below
                // 1 or above max are clamped.
                steps = Mathf.Clamp((level - 1) * LevelBrightness.Length / max, 0, LevelBrightness.Length - 1);
            }
            var d = LevelBrightness[steps];
            // Only RGB is darkened; the alpha of the type colour is kept.
            return new Color(core.r * d, core.g * d, core.b * d, core.a);
        }

        /// <summary>Разположение — части от 1, спрямо страната:
        /// X/Y — начало, W/H — ширина и височина.</summary>
        public struct Frac
        {
            public float X, Y, W, H;
            public Frac(float x, float y, float w, float h) { X = x; Y = y; W = w; H = h; }
        }

        /// <summary>Положенията на плочките върху картата.</summary>
        public sealed class CardLayout
        {
            public Frac Name, Stats, Info, Footer;
            public Frac NameText, StatsInner, InfoInner;
        }

        /// <summary>Имената на наличните теми.</summary>
        public static string[] ListNames()
        {
            // This loads Resources/Themes/themes, a JSON file with a "themes" array.
            var index = Resources.Load<TextAsset>("Themes/themes");
            if (index != null)
            {
                var list = JsonUtility.FromJson<ThemeList>(index.text);
                // A missing, unparsable or empty index yields only "classic".
                if (list != null && list.themes != null && list.themes.Length > 0) return list.themes;
            }
            return new[] { "classic" };
        }

        public static Theme Load(string folder)
        {
            var json = new ThemeData();
            var asset = Resources.Load<TextAsset>("Themes/" + folder + "/theme");
            // A missing or unparsable theme file leaves an empty ThemeData, so every value below
            // takes its default.
            if (asset != null) json = JsonUtility.FromJson<ThemeData>(asset.text) ?? json;

            // Without a name, the folder doubles as the display name.
            var t = new Theme { Folder = folder, DisplayName = string.IsNullOrEmpty(json.name) ? folder : json.name };
            t.Background = C(json.background, "#171A21");
            t.SlotBack = C(json.slotBack, "#D9835E66");
            t.SlotMiddle = C(json.slotMiddle, "#6FA8E066");
            t.SlotFront = C(json.slotFront, "#D4525266");
            t.StatsBox = C(json.statsBox, "#8F8A3A");
            t.BotsBox = C(json.botsBox, "#3F8A86");
            t.FieldBox = C(json.fieldBox, "#6A63B5");
            t.GraveBox = C(json.graveBox, "#6B6B72");
            t.DeckBox = C(json.deckBox, "#3E8F42");
            t.Divider = C(json.divider, "#E02020");
            t.TextColor = C(json.textColor, "#FFFFFF");
            t.MutedText = C(json.mutedText, "#B8BCC8");
            t.Place = C(json.place, "#3FD65E80");
            t.Target = C(json.target, "#FF404099");
            t.Selected = C(json.selected, "#FFD233AA");
            t.ButtonOn = C(json.buttonOn, "#3373CC");
            t.ButtonOff = C(json.buttonOff, "#4D4D59");
            t.CardCombat = C(json.cardCombat, "#E03A3A");
            t.CardShooter = C(json.cardShooter, "#34C256");
            t.CardMage = C(json.cardMage, "#3F7FE6");
            t.CardMagic = C(json.cardMagic, "#F2C230");
            t.CardField = C(json.cardField, "#FFFFFF");
            t.CardHero = C(json.cardHero, "#4A4A55");
            t.Board = S(folder, json.boardImage);
            t.SlotBackImage = S(folder, json.slotBackImage);
            t.SlotMiddleImage = S(folder, json.slotMiddleImage);
            t.SlotFrontImage = S(folder, json.slotFrontImage);
            t.BoxImage = S(folder, json.boxImage);
            t.CardFrame = S(folder, json.cardFrameImage);
            t.CardBack = S(folder, json.cardBackImage);
            t.SlotFrame = S(folder, json.slotFrameImage);
            t.BoxFrame = S(folder, json.boxFrameImage);
            // An unset button frame reuses the box frame, which may itself be null.
            t.ButtonFrame = string.IsNullOrEmpty(json.buttonFrameImage) ? t.BoxFrame : S(folder, json.buttonFrameImage);
            t.NoEdges = json.noEdges;
            // Negative borders become 0, so the frame is stretched whole without 9-slice.
            t.CardFrameBorder = Mathf.Max(0f, json.cardFrameBorder);
            t.NamePlate = S(folder, json.nameImage);
            t.StatsPlate = S(folder, json.statsImage);
            t.InfoPlate = S(folder, json.infoImage);
            t.LevelBadge = S(folder, json.levelBadgeImage);
            t.IconAttack = S(folder, json.iconAttack);
            t.IconDefense = S(folder, json.iconDefense);
            t.IconCost = S(folder, json.iconCost);
            // CardFont stays null when no font is named or the named file is missing. Only the
            // second case logs a warning.
            if (!string.IsNullOrEmpty(json.font))
            {
                t.CardFont = Resources.Load<Font>("Themes/" + folder + "/" + json.font);
                if (t.CardFont == null) Debug.LogWarning($"Темата '{folder}': липсва шрифт '{json.font}'");
            }

            // Положенията: записаните, а онова което не е записано — по подразбиране.
            t.Detailed = new CardLayout
            {
                Name = F(json.layout?.name, new Frac(0.06f, 0.02f, 0.88f, 0.095f)),
                Stats = F(json.layout?.stats, new Frac(0.08f, 0.58f, 0.84f, 0.105f)),
                Info = F(json.layout?.info, new Frac(0.04f, 0.70f, 0.92f, 0.275f)),
                Footer = new Frac(0, 0, 0, 0), // по подразбиране липсва
                NameText = F(json.layout?.nameText, new Frac(0.04f, 0.06f, 0.92f, 0.88f)),
                StatsInner = F(json.layout?.statsInner, new Frac(0, 0, 1, 1)),
                InfoInner = F(json.layout?.infoInner, new Frac(0, 0, 1, 1)),
            };
            // Info and InfoInner are fixed here, and their compactLayout values are never read. In
            // the same way, Detailed above always has an empty Footer.
            t.Compact = new CardLayout
            {
                Name = F(json.compactLayout?.name, new Frac(0.04f, 0.025f, 0.92f, 0.15f)),
                Stats = F(json.compactLayout?.stats, new Frac(0.04f, 0.62f, 0.92f, 0.16f)),
                Info = new Frac(0, 0, 0, 0), // по подразбиране липсва
                Footer = F(json.compactLayout?.footer, new Frac(0.04f, 0.80f, 0.92f, 0.16f)),
                NameText = F(json.compactLayout?.nameText, new Frac(0.04f, 0.06f, 0.92f, 0.88f)),
                StatsInner = F(json.compactLayout?.statsInner, new Frac(0, 0, 1, 1)),
                InfoInner = new Frac(0, 0, 1, 1),
            };

            // Parts are matched by substring after lowercasing. For example, "Stats, Frame" tints
            // stats and the frame, and an empty value tints all four. A non-empty value that names
            // none of them tints nothing.
            var tp = string.IsNullOrEmpty(json.tintParts) ? "name,stats,info,frame" : json.tintParts.ToLowerInvariant();
            t.TintName = tp.Contains("name");
            t.TintStats = tp.Contains("stats");
            t.TintInfo = tp.Contains("info");
            t.TintFrame = tp.Contains("frame");
            // JsonUtility leaves an absent field at 0, so 0 or below means full strength and 0
            // itself cannot be chosen. Values above 1 are clamped: 1.5 becomes 1, while 0.3 stays
            // 0.3.
            t.TintStrength = json.tintStrength > 0f ? Mathf.Clamp01(json.tintStrength) : 1f;
            t.OutlineColor = C(json.outlineColor, "#000000CC");
            // Negative sizes become 0, which means no outline.
            t.OutlineSize = Mathf.Max(0f, json.outlineSize);
            return t;
        }

        /// <summary>
        /// A rect counts only when both its width and height are positive; x and y are taken as
        /// given. For example, {x:0.1, w:0} falls back.
        /// </summary>
        private static Frac F(RectData data, Frac fallback)
            => data != null && data.w > 0f && data.h > 0f ? new Frac(data.x, data.y, data.w, data.h) : fallback;

        /// <summary>
        /// Anything ColorUtility parses is accepted, such as "#RRGGBB" or "#RRGGBBAA". Unlike
        /// missing sprites, a bad value falls back silently, to one of the fixed literals above.
        /// </summary>
        private static Color C(string hex, string fallback)
        {
            if (!string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex, out var c)) return c;
            ColorUtility.TryParseHtmlString(fallback, out c);
            return c;
        }

        private static Sprite S(string folder, string file)
        {
            if (string.IsNullOrEmpty(file)) return null;
            var sprite = Resources.Load<Sprite>("Themes/" + folder + "/" + file);
            if (sprite == null) Debug.LogWarning($"Темата '{folder}': липсва картинка '{file}'");
            return sprite;
        }
    }
}
