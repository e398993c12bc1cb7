using System;
using UnityEngine;
using UnityEngine.UI;

namespace Nanobot.UI
{
    /// <summary>How DeckView lays out the deck. The values are stored in PlayerPrefs.</summary>
    public enum DeckLayout
    {
        Rows = 0,
        Columns = 1,
        Groups = 2,
    }

    /// <summary>
    /// Строи елементите на екраните. Положенията са в пиксели на платното 1920x1080, от горния
    /// ляв ъгъл на родителя, с y надолу.
    /// </summary>
    public static class Ui
    {
        private static Font _font;

        private static Font DefaultFont
        {
            get
            {
                if (_font == null) _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                return _font;
            }
        }

        /// <summary>Places the object at x, y from its parent's top-left corner, w×h in size.</summary>
        public static RectTransform Rect(GameObject go, float x, float y, float w, float h)
        {
            var rt = go.GetComponent<RectTransform>();
            if (rt == null) rt = go.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        public static Image Panel(Transform parent, string name, Color color, float x, float y, float w, float h)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.color = color;
            Rect(go, x, y, w, h);
            return image;
        }

        public static Text Label(Transform parent, string name, int size, TextAnchor anchor, Color color,
            float x, float y, float w, float h)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var text = go.AddComponent<Text>();
            text.font = DefaultFont;
            text.fontSize = size;
            text.alignment = anchor;
            text.color = color;
            text.raycastTarget = false;
            Rect(go, x, y, w, h);
            return text;
        }

        /// <summary>A coloured button with a centred label over its whole area; click may be null.</summary>
        public static Button MakeButton(Transform parent, string name, string text, int fontSize, Color color,
            float x, float y, float w, float h, Action click, out Image background, out Text label)
        {
            background = Panel(parent, name, color, x, y, w, h);
            var button = background.gameObject.AddComponent<Button>();
            button.targetGraphic = background;
            if (click != null) button.onClick.AddListener(() => click());
            label = Label(background.transform, "Label", fontSize, TextAnchor.MiddleCenter, Color.white, 0, 0, w, h);
            label.text = text;
            return button;
        }

        /// <summary>MakeButton in the theme's text colour, with its button frame behind the label.</summary>
        public static Button MakeThemedButton(Transform parent, string name, string text, int fontSize, Color color,
            float x, float y, float w, float h, Action click, Theme theme, out Image background, out Text label)
        {
            var button = MakeButton(parent, name, text, fontSize, color, x, y, w, h, click, out background, out label);
            label.color = theme.TextColor;
            if (theme.ButtonFrame != null)
            {
                var frame = Panel(background.transform, "ButtonFrame", Color.white, 0, 0, w, h);
                frame.raycastTarget = false;
                Slice(frame, theme.ButtonFrame, w, h, 14f);
                frame.transform.SetSiblingIndex(0);
            }
            return button;
        }

        /// <summary>The theme's picture in white, or the plain colour where the theme has none.</summary>
        public static void Skin(Image image, Sprite sprite, Color color)
        {
            image.sprite = sprite;
            image.type = Image.Type.Simple;
            image.color = sprite != null ? Color.white : color;
        }

        /// <summary>A sprite drawn w×h; with a border the corners keep their size and the strips stretch.</summary>
        public static void Slice(Image image, Sprite sprite, float w, float h, float border)
        {
            image.sprite = sprite;
            image.type = border > 0f && border * 2f < Mathf.Min(w, h) ? Image.Type.Sliced : Image.Type.Simple;
        }

        /// <summary>The text shrinks to fit its rect, down to minSize.</summary>
        public static void BestFit(Text text, int minSize = 8)
        {
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = Mathf.Min(minSize, text.fontSize);
            text.resizeTextMaxSize = text.fontSize;
        }

        /// <summary>A scrolling list, one row under the other, or a grid of cellSize cells.</summary>
        public static ScrollRect ScrollList(Transform parent, string name, Color color, float x, float y, float w, float h,
            out RectTransform content, Vector2 cellSize = default)
        {
            var view = Panel(parent, name, color, x, y, w, h);
            view.gameObject.AddComponent<RectMask2D>();
            var scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;

            var holder = new GameObject("Content");
            holder.transform.SetParent(view.transform, false);
            content = holder.AddComponent<RectTransform>();
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0, 1);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
            if (cellSize.x > 0 && cellSize.y > 0)
            {
                var grid = holder.AddComponent<GridLayoutGroup>();
                grid.cellSize = cellSize;
                grid.spacing = new Vector2(6, 6);
            }
            else
            {
                var rows = holder.AddComponent<VerticalLayoutGroup>();
                rows.spacing = 2;
                rows.childControlWidth = true;
                rows.childControlHeight = false;
                rows.childForceExpandHeight = false;
            }
            holder.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.content = content;
            return scroll;
        }

        /// <summary>A one-line text field with a grey placeholder.</summary>
        public static InputField MakeInput(Transform parent, string name, int fontSize, float x, float y, float w, float h,
            out Text placeholder)
        {
            var background = Panel(parent, name, new Color(1f, 1f, 1f, 0.12f), x, y, w, h);
            placeholder = Label(background.transform, "Placeholder", fontSize, TextAnchor.MiddleLeft,
                                new Color(1f, 1f, 1f, 0.45f), 8, 0, w - 16, h);
            placeholder.fontStyle = FontStyle.Italic;
            var text = Label(background.transform, "Text", fontSize, TextAnchor.MiddleLeft, Color.white, 8, 0, w - 16, h);
            var field = background.gameObject.AddComponent<InputField>();
            field.textComponent = text;
            field.placeholder = placeholder;
            return field;
        }

        /// <summary>A new row of text at the end of a ScrollList's content.</summary>
        public static Text ListRow(RectTransform content, int fontSize, Color color)
        {
            return Label(content, "Row", fontSize, TextAnchor.UpperLeft, color, 0, 0, content.rect.width, fontSize + 8);
        }
    }
}
