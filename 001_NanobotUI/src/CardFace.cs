/*
 * Builds and fills a Unity UI card face in one of two forms: a compact one with a footer line, and
 * a detailed one with an info plate holding type, cost and description. Create builds the whole
 * object tree once and sizes every plate as a fraction of the theme layout times the card width
 * and height. Show then recolours, reskins, fills and hides those same objects for a
 * CardViewModel, without rebuilding anything. Art sprites are looked up by card id in a static
 * cache that all faces share.
 */
using System;
using System.Collections.Generic;
using Nanobot.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Nanobot.UI
{
    /// <summary>
    /// Лице на карта – използва се и за малка в ръката, и за голяма под нея.
    /// Изгледа е сменяем: фонът е плосък цвят, но всеки елемент върху него е отделно
    /// поле на Theme. Попълни го и картите се изрисуват по този вид, без да се пипа код.
    /// </summary>
    public sealed class CardFace
    {
        /// <summary>
        /// Alpha used with the view model's RGB for the card background in Show.
        /// </summary>
        public const float BackgroundAlpha = 0.85f;
        /// <summary>
        /// Costs above this limit are drawn as one icon plus a number instead of one icon per unit,
        /// so a cost of 6 shows six icons and a cost of 7 shows one icon with ×7.
        /// </summary>
        const int MaxCostIcons = 6;
        /// <summary>
        /// Multiplier on each RGB channel for plates that have no sprite: a card colour of (1, 0.5,
        /// 0) becomes (0.45, 0.225, 0).
        /// </summary>
        const float PlateDarkness = 0.45f;
        /// <summary>
        /// Fixed alpha for those darkened plates, whatever alpha the card colour has.
        /// </summary>
        const float PlateAlpha = 0.8f;

        public RectTransform Root { get; private set; }

        Theme _theme;
        /// <summary>
        /// Fixed at Create. It picks the Detailed or Compact layout and decides whether the info
        /// plate or the footer exists, and Show reads it again to know which of the two to fill.
        /// </summary>
        bool _detailed;
        /// <summary>
        /// Card width and height in UI units. Every layout fraction is multiplied by these.
        /// </summary>
        float _w;
        float _h;

        Image _bg;
        Image _art;
        Image _frame;
        /// <summary>
        /// Four border strips, built only when the theme has no frame sprite and NoEdges is false.
        /// Otherwise this stays null, and Show checks for that.
        /// </summary>
        Image[] _edges;
        RectTransform _artRect;
        /// <summary>
        /// Large translucent first letter of the name, filled only when no art sprite is found.
        /// </summary>
        Text _letter;

        Image _namePlate;
        Text _name;

        Image _statsPlate;
        Image _attackIcon;
        Image _defenseIcon;
        Image _levelBadge;
        Text _attackText;
        Text _defenseText;
        Text _levelText;
        /// <summary>
        /// Takes the place of attack, defense and level on cards without stats.
        /// </summary>
        Text _centerText;

        // Долна част – само при голямата карта. Размерите се пазят, защото плочата и иконите
        // се изчисляват след като е позната цената, която определя броя им.
        Image _infoPlate;
        Text _type;
        Text _costText;
        Text _description;
        /// <summary>
        /// Outer size of the info plate, kept so Show can pass it to Skin.
        /// </summary>
        float _infoW;
        float _infoH;
        /// <summary>
        /// Inner rectangle of the info plate in the plate's own coordinates (theme inner fractions
        /// times the plate size), kept for placing cost icons in ShowCost.
        /// </summary>
        float _ix;
        float _iy;
        float _iw;
        float _ih;
        /// <summary>
        /// Cost icons are created lazily and then reused. The list only grows, and ShowCost hides
        /// every entry before it shows the ones it needs.
        /// </summary>
        readonly List<Image> _costIcons = new List<Image>();

        Image _footerPlate;
        Text _footer;

        /// <summary>
        /// Creation order sets the drawing order, because later siblings draw on top: background,
        /// then art and letter, then the name, stats and info or footer plates, and last the frame
        /// or edges over everything. With centered set, the face sits at the parent's centre at
        /// size w by h and x and y are ignored.
        /// </summary>
        public static CardFace Create(Transform parent, string name, float x, float y,
            float w, float h, bool detailed, bool centered, Theme theme)
        {
            // These fields are set before any Build method runs, because each of them reads _w, _h
            // and _theme.
            CardFace f = new CardFace { _detailed = detailed, _theme = theme, _w = w, _h = h };
            var root = new GameObject(name);
            root.transform.SetParent(parent, false);
            var rt = root.AddComponent<RectTransform>();
            if (centered)
            {
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = new Vector2(w, h);
            }
            else Ui.Rect(root, x, y, w, h);
            f.Root = rt;

            f._bg = root.AddComponent<Image>();
            // Like every image created here, the background takes no pointer hits.
            f._bg.raycastTarget = false;

            f.BuildArt(rt);
            // The same choice is made again in Show, so the plate sizes given to Skin match the
            // ones built here.
            Theme.CardLayout layout = detailed ? theme.Detailed : theme.Compact;
            f.BuildName(rt, layout.Name, layout.NameText);
            f.BuildStats(rt, layout.Stats, layout.StatsInner);
            if (detailed) f.BuildInfo(rt, layout.Info, layout.InfoInner);
            else f.BuildFooter(rt, layout.Footer);

            var frameObj = new GameObject("Frame");
            frameObj.transform.SetParent(rt, false);
            Ui.Rect(frameObj, 0, 0, w, h);
            f._frame = frameObj.AddComponent<Image>();
            f._frame.raycastTarget = false;
            // The frame image stays enabled only when a frame sprite exists, and Show tints it
            // only in that case.
            f._frame.enabled = theme.CardFrame != null;
            if (theme.CardFrame != null)
                Ui.Slice(f._frame, theme.CardFrame, w, h, theme.CardFrameBorder * w);
            else if (!theme.NoEdges)
                f.BuildEdges(rt);
            return f;
        }

        // ---------------------------------------------------------------- изграждане

        void BuildArt(RectTransform rt)
        {
            // Изображението се мащабира до покриване, после режем до рамката на картата :)
            var mask = new GameObject("ArtMask");
            mask.transform.SetParent(rt, false);
            // The mask covers the whole card, so RectMask2D clips any art larger than the card at
            // the card's edges.
            _artRect = Ui.Rect(mask, 0, 0, _w, _h);
            mask.AddComponent<RectMask2D>();

            var art = new GameObject("Art");
            art.transform.SetParent(_artRect, false);
            var artRt = art.AddComponent<RectTransform>();
            // A centred anchor and pivot make cover-scaled art overflow equally on both sides.
            // ShowArt sets its size later.
            artRt.anchorMin = artRt.anchorMax = new Vector2(0.5f, 0.5f);
            artRt.pivot = new Vector2(0.5f, 0.5f);
            artRt.anchoredPosition = Vector2.zero;
            _art = art.AddComponent<Image>();
            _art.raycastTarget = false;

            // Font size is 22% of the card height (a card 300 high gives 66), placed in the top
            // 60% of the card.
            _letter = Lbl(rt, "Letter", Mathf.RoundToInt(_h * 0.22f), TextAnchor.MiddleCenter,
                new Color(1, 1, 1, 0.35f), 0, 0, _w, _h * 0.6f);
            _letter.fontStyle = FontStyle.Bold;
        }

        void BuildName(RectTransform rt, Theme.Frac f, Theme.Frac text)
        {
            float w = f.W * _w;
            float h = f.H * _h;
            _namePlate = Plate(rt, "NamePlate", f.X * _w, f.Y * _h, w, h);
            // Font size is 70% of the text box height before BestFit: a plate 40 high with text.H
            // 0.5 gives 14.
            _name = Lbl(_namePlate.transform, "Name", Mathf.RoundToInt(h * text.H * 0.7f), TextAnchor.MiddleCenter,
                _theme.TextColor, w * text.X, h * text.Y, w * text.W, h * text.H);
            _name.fontStyle = FontStyle.Bold;
            Ui.BestFit(_name);
        }

        void BuildStats(RectTransform rt, Theme.Frac f, Theme.Frac inner)
        {
            float w = f.W * _w;
            float h = f.H * _h;
            _statsPlate = Plate(rt, "StatsPlate", f.X * _w, f.Y * _h, w, h);
            Transform plate = _statsPlate.transform;

            float padX = w * inner.X;
            float padY = h * inner.Y;
            float innerW = w * inner.W;
            float innerH = h * inner.H;
            // All stats geometry comes from the inner height: with innerH 50, the gap is 6, icons
            // are 31, the number font is 25 and the level badge is 41.
            float gap = innerH * 0.12f;
            float icon = innerH * 0.62f;
            float iconY = padY + (innerH - icon) / 2f;
            float textY = padY + innerH * 0.06f;
            float textH = innerH * 0.88f;
            int numberSize = Mathf.RoundToInt(innerH * 0.5f);

            // ЛЯВО: иконата (по избор) и номерът на атаката
            float badgeSize = innerH * 0.82f;
            // The badge is centred horizontally in the inner box, and textBottom holds its right
            // edge, where the defense text area begins after one gap.
            float badgeX = padX + (innerW - badgeSize) / 2f;
            float textBottom = badgeX + badgeSize;

            bool hasAttackIcon = _theme.IconAttack != null;
            bool hasDefenseIcon = _theme.IconDefense != null;
            // With an attack icon, the number starts one icon plus one gap to the right; without
            // one, it starts at the padding.
            float attackX = padX + (hasAttackIcon ? icon + gap : 0f);
            // Right limit of the defense text, pulled in by an icon and a gap only when a defense
            // icon exists.
            float defenseRight = padX + innerW - (hasDefenseIcon ? icon + gap : 0f);

            // Icons are created even when their sprite is null, with Pic disabling them, so
            // ShowStats can always toggle them.
            _attackIcon = Pic(plate, "AttackIcon", _theme.IconAttack, padX, iconY, icon, icon);

            _attackText = Lbl(plate, "Attack", numberSize, TextAnchor.MiddleCenter, _theme.TextColor,
                attackX, textY, badgeX - gap - attackX, textH);
            _attackText.fontStyle = FontStyle.Bold;
            Ui.BestFit(_attackText);

            // НИВО – кръгчето е само знак, че точно това число е нивото
            _levelBadge = Pic(plate, "LevelBadge", _theme.LevelBadge,
                badgeX, padY + (innerH - badgeSize) / 2f, badgeSize, badgeSize);
            _levelText = Lbl(plate, "Level", Mathf.RoundToInt(innerH * 0.4f), TextAnchor.MiddleCenter,
                _theme.TextColor, badgeX, padY + (innerH - badgeSize) / 2f, badgeSize, badgeSize);
            _levelText.fontStyle = FontStyle.Bold;
            Ui.BestFit(_levelText, 6);

            // ДЯСНО: номер – иконата (по избор)
            _defenseIcon = Pic(plate, "DefenseIcon", _theme.IconDefense,
                padX + innerW - icon, iconY, icon, icon);

            _defenseText = Lbl(plate, "Defense", numberSize, TextAnchor.MiddleCenter, _theme.TextColor,
                textBottom + gap, textY, defenseRight - textBottom - gap, textH);
            _defenseText.fontStyle = FontStyle.Bold;
            Ui.BestFit(_defenseText);

            // ЦЕНТЪР – само за картите без сила (станции).
            _centerText = Lbl(plate, "Center", Mathf.RoundToInt(innerH * 0.42f), TextAnchor.MiddleCenter,
                _theme.TextColor, padX + innerW * 0.04f, padY + innerH * 0.06f, innerW * 0.92f, innerH * 0.88f);
            _centerText.fontStyle = FontStyle.Bold;
            Ui.BestFit(_centerText);
        }

        void BuildInfo(RectTransform rt, Theme.Frac f, Theme.Frac inner)
        {
            float w = f.W * _w;
            float h = f.H * _h;
            _infoPlate = Plate(rt, "InfoPlate", f.X * _w, f.Y * _h, w, h);
            Transform plate = _infoPlate.transform;
            _infoW = w;
            _infoH = h;

            _ix = w * inner.X;
            _iy = h * inner.Y;
            _iw = w * inner.W;
            _ih = h * inner.H;
            float innerX = _ix;
            float innerY = _iy;
            float innerW = _iw;
            float innerH = _ih;
            // Side padding is 4% of the inner width, and the text size is 15% of the inner height.
            float pad = innerW * 0.04f;
            int textSize = Mathf.RoundToInt(innerH * 0.15f);

            _type = Lbl(plate, "Type", textSize, TextAnchor.MiddleLeft, _theme.MutedText,
                innerX + pad, innerY + innerH * 0.04f, innerW * 0.6f, innerH * 0.2f);
            Ui.BestFit(_type);

            // ЦЕНА – горе вдясно. С икона: по една за всяка единица цена; над MaxCostIcons –
            // една икона и число до нея.
            _costText = Lbl(plate, "Cost", textSize, TextAnchor.MiddleRight, _theme.TextColor,
                innerX + innerW * 0.62f, innerY + innerH * 0.04f, innerW * 0.34f - pad, innerH * 0.2f);
            Ui.BestFit(_costText);

            _description = Lbl(plate, "Description", Mathf.RoundToInt(innerH * 0.15f), TextAnchor.UpperLeft,
                _theme.TextColor, innerX + pad, innerY + innerH * 0.3f,
                innerW - 2f * pad, innerH * 0.66f);
            Ui.BestFit(_description);
        }

        void BuildFooter(RectTransform rt, Theme.Frac f)
        {
            float w = f.W * _w;
            float h = f.H * _h;
            _footerPlate = Plate(rt, "FooterPlate", f.X * _w, f.Y * _h, w, h);
            // Footer font is 60% of the plate height.
            _footer = Lbl(_footerPlate.transform, "Footer", Mathf.RoundToInt(h * 0.6f), TextAnchor.MiddleCenter,
                _theme.TextColor, w * 0.03f, h * 0.05f, w * 0.94f, h * 0.9f);
            Ui.BestFit(_footer, 6);
        }

        void BuildEdges(RectTransform rt)
        {
            // Strip thickness is 3.5% of the width but at least 2: a width of 40 gives 2, and a
            // width of 200 gives 7.
            float e = Mathf.Max(2f, _w * 0.035f);
            _edges = new[]
            {
                Ui.Panel(rt, "EdgeTop", Color.clear, 0, 0, _w, e),
                Ui.Panel(rt, "EdgeBottom", Color.clear, 0, _h - e, _w, e),
                Ui.Panel(rt, "EdgeLeft", Color.clear, 0, 0, e, _h),
                Ui.Panel(rt, "EdgeRight", Color.clear, _w - e, 0, e, _h),
            };
            foreach (Image im in _edges) im.raycastTarget = false;
        }

        // Шаблонна плоча без картина. Плат на картата е затъмнен цвят, а не черен:
        // картите са различни по цвят, а черните плочи на всички изглеждат еднакво,
        // и не личи коя от какъв цвят е. Цветът на картата е в добавка само по ръбовете.
        Image Plate(Transform parent, string name, float x, float y, float w, float h)
        {
            // Starts out clear; Skin later gives it a sprite or the darkened flat colour.
            Image im = Ui.Panel(parent, name, Color.clear, x, y, w, h);
            im.raycastTarget = false;
            return im;
        }

        Image Pic(Transform parent, string name, Sprite sprite, float x, float y, float w, float h)
        {
            Image im = Ui.Panel(parent, name, Color.white, x, y, w, h);
            im.raycastTarget = false;
            im.sprite = sprite;
            im.preserveAspect = true;
            // Disabled with no sprite, so it draws nothing instead of a plain white rectangle.
            im.enabled = sprite != null;
            return im;
        }

        Text Lbl(Transform parent, string name, int size, TextAnchor anchor, Color color,
            float x, float y, float w, float h)
        {
            Text t = Ui.Label(parent, name, size, anchor, color, x, y, w, h);
            // The font is overridden only when the theme supplies one.
            if (_theme.CardFont != null) t.font = _theme.CardFont;
            if (_theme.OutlineSize > 0)
            {
                var o = t.gameObject.AddComponent<Outline>();
                o.effectColor = _theme.OutlineColor;
                // Outline offset is OutlineSize horizontally and negated vertically.
                o.effectDistance = new Vector2(_theme.OutlineSize, -_theme.OutlineSize);
            }
            return t;
        }

        // -------------------------------------------------------------- показване

        static Color FlatColor(Color cardColor)
        {
            // Example with (0.8, 0.4, 0.2): the result is (0.36, 0.18, 0.09, 0.8).
            return new Color(cardColor.r * PlateDarkness, cardColor.g * PlateDarkness,
                cardColor.b * PlateDarkness, PlateAlpha);
        }

        /// <summary>Плат/табела: или картина по Theme, или затъмнен цвят (без оцветяване).</summary>
        void Skin(Image image, Sprite sprite, bool tint, Color cardColor, float w, float h)
        {
            // Without a sprite, the tint flag is ignored and the plate gets the darkened flat
            // colour.
            if (sprite == null)
            {
                image.sprite = null;
                image.type = Image.Type.Simple;
                image.color = FlatColor(cardColor);
                return;
            }
            Ui.Slice(image, sprite, w, h, 0f);
            // With a sprite, the plate is either tinted by the theme from the card colour or left
            // white.
            image.color = tint ? _theme.Tint(cardColor) : Color.white;
        }

        /// <summary>
        /// Can be called repeatedly on the same face. Plate sizes for Skin come from the layout for
        /// the name, stats and footer, and from stored fields for the info plate.
        /// </summary>
        public void Show(CardViewModel vm)
        {
            Theme.CardLayout layout = _detailed ? _theme.Detailed : _theme.Compact;
            _bg.color = new Color(vm.Color.r, vm.Color.g, vm.Color.b, BackgroundAlpha);
            ShowArt(vm);
            Skin(_namePlate, _theme.NamePlate, _theme.TintName, vm.Color,
                layout.Name.W * _w, layout.Name.H * _h);
            _name.text = vm.Name;
            ShowStats(vm, layout);

            if (_detailed)
            {
                Skin(_infoPlate, _theme.InfoPlate, _theme.TintInfo, vm.Color, _infoW, _infoH);
                _type.text = vm.TypeLine;
                _description.text = vm.Description;
                ShowCost(vm);
            }
            else
            {
                Skin(_footerPlate, _theme.InfoPlate, _theme.TintInfo, vm.Color,
                    layout.Footer.W * _w, layout.Footer.H * _h);
                // A null or empty position text hides the whole footer plate.
                _footerPlate.gameObject.SetActive(!string.IsNullOrEmpty(vm.PositionText));
                _footer.text = vm.PositionText ?? "";
            }
            // The frame is recoloured only if Create enabled it.
            if (_frame.enabled) _frame.color = _theme.TintFrame ? _theme.Tint(vm.Color) : Color.white;
            if (_edges != null)
            {
                // Edges use the card colour at full opacity, while the background uses
                // BackgroundAlpha.
                Color edge = new Color(vm.Color.r, vm.Color.g, vm.Color.b, 1f);
                foreach (Image im in _edges) im.color = edge;
            }
        }

        void ShowArt(CardViewModel vm)
        {
            Sprite sprite = LoadArt(vm.Id);
            _art.enabled = sprite != null;
            _art.sprite = sprite;
            if (sprite != null)
            {
                // Покриване, не вписване: картината запълва цялата карта
                float scale = Mathf.Max(_w / sprite.rect.width, _h / sprite.rect.height);
                _art.rectTransform.sizeDelta = new Vector2(sprite.rect.width * scale, sprite.rect.height * scale);
            }
            // The letter shows only when there is no art and the name is not empty.
            _letter.text = sprite != null || string.IsNullOrEmpty(vm.Name) ? "" : vm.Name.Substring(0, 1);
        }

        void ShowStats(CardViewModel vm, Theme.CardLayout layout)
        {
            // Станцията няма сила – на мястото ѝ в центъра стои текст
            bool hasText = !string.IsNullOrEmpty(vm.StationText);
            // The plate stays visible for stat cards, and for cards without stats only when they
            // have station text.
            _statsPlate.gameObject.SetActive(vm.HasStats || hasText);
            Skin(_statsPlate, _theme.StatsPlate, _theme.TintStats, vm.Color,
                layout.Stats.W * _w, layout.Stats.H * _h);
            _centerText.text = vm.HasStats ? "" : (vm.StationText ?? "");
            _attackText.gameObject.SetActive(vm.HasStats);
            _defenseText.gameObject.SetActive(vm.HasStats);
            // Icons appear only for stat cards and only when the theme has the sprite.
            _attackIcon.gameObject.SetActive(vm.HasStats && _theme.IconAttack != null);
            _defenseIcon.gameObject.SetActive(vm.HasStats && _theme.IconDefense != null);
            // The level is shown only on stat cards whose type has levels.
            bool showLevel = vm.HasStats && vm.HasLevel;
            _levelText.gameObject.SetActive(showLevel);
            _levelBadge.gameObject.SetActive(showLevel && _theme.LevelBadge != null);

            if (vm.HasStats)
            {
                // С икона стои само числото, без икона – етикет с числото, за да е ясно
                // кое какво е и на тема без картини :)
                _attackText.text = _theme.IconAttack != null ? vm.Attack.ToString() : Loc.T("card.attack_label", vm.Attack);
                _defenseText.text = _theme.IconDefense != null ? vm.Defense.ToString() : Loc.T("card.defense_label", vm.Defense);
                _levelText.text = vm.Level.ToString();
            }
        }

        void ShowCost(CardViewModel vm)
        {
            // Everything is reset first, so a cheaper card leaves no icons or text from the
            // previous one.
            foreach (Image icon in _costIcons) icon.gameObject.SetActive(false);
            _costText.text = "";
            // A cost of zero or less shows nothing.
            if (vm.Cost <= 0) return;
            if (_theme.IconCost == null)
            {
                _costText.text = Loc.T("card.cost_label", vm.Cost);
                return;
            }
            // A cost of 9 gives one icon and the text ×9, while a cost of 3 gives three icons and
            // no text.
            bool asNumber = vm.Cost > MaxCostIcons;
            int shown = asNumber ? 1 : vm.Cost;
            float dot = _ih * 0.2f;
            float y = _iy + _ih * 0.04f;
            // Icons run leftwards from 4% inside the right edge, one step of 1.1 icon widths
            // apart: with _ih 100, the icon size is 20, so icon 0 starts at right−20 and icon 1 at
            // right−42.
            float right = _ix + _iw - _iw * 0.04f;
            if (asNumber)
            {
                _costText.text = "×" + vm.Cost;
                // The number ends at right−1.1·dot, just left of the single icon at right−dot.
                Ui.Rect(_costText.gameObject, right - dot * 3.2f, y, dot * 2.1f, _ih * 0.2f);
            }
            while (_costIcons.Count < shown) _costIcons.Add(Pic(_infoPlate.transform, "CostIcon", _theme.IconCost, 0, 0, dot, dot));
            for (int i = 0; i < shown; i++)
            {
                Component dotImage = _costIcons[i];
                dotImage.gameObject.SetActive(true);
                Ui.Rect(dotImage.gameObject, right - dot - i * dot * 1.1f, y, dot, dot);
            }
        }

        /// <summary>
        /// Static cache keyed by card id and shared by all faces. It also stores null for ids with
        /// no sprite.
        /// </summary>
        static readonly Dictionary<string, Sprite> ArtCache = new Dictionary<string, Sprite>();

        static Sprite LoadArt(string id)
        {
            // A null or empty id returns null without a lookup and is never cached.
            if (string.IsNullOrEmpty(id)) return null;
            Sprite sprite;
            if (!ArtCache.TryGetValue(id, out sprite))
            {
                // Art is looked up under Resources at CardArt/ followed by the id.
                sprite = Resources.Load<Sprite>("CardArt/" + id);
                ArtCache[id] = sprite;   // и липсата се помни – иначе всеки показ ходи на диска
            }
            return sprite;
        }
    }
}
