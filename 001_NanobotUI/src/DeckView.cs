/*
 * Lays a deck out as pooled mini cards inside a clipped container. Refresh sorts the cards into
 * type groups, then asks Place for positions at shrinking scales until the layout fits the area.
 * It then binds pooled cards to the cards in that order and draws each one as a face or a back
 * through ShowCard. Pooled cards are built once by Create, and their click and hover handlers read
 * whichever card is bound to them at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nanobot.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Nanobot.UI
{
    /// <summary>
    /// Draws a deck in rows, columns or grouped blocks of overlapping cards. Each 62×88 card contributes 31 px of column advance and 44 px of row advance. The pool grows and unused cards stay inactive.
    /// </summary>
    public sealed class DeckView
    {
        private const float CardW = 62;
        private const float CardH = 88;
        private const float Overlap = 0.5f;
        /// <summary>
        /// Smallest scale Refresh tries; if the deck still overflows at this size, it is drawn
        /// overflowing and the mask clips it.
        /// </summary>
        private const float MinScale = 0.5f;
        private static readonly Color Gold = new Color(0.95f, 0.8f, 0.2f, 1);
        private static readonly Color BackFill = new Color(0.12f, 0.13f, 0.19f, 1);
        /// <summary>
        /// Sets the order of groups, left to right or top to bottom; cards whose type is not listed
        /// are not drawn.
        /// </summary>
        private static readonly CardType[] TypeOrder = { CardType.Hero, CardType.Combat, CardType.Shooter, CardType.Mage, CardType.Magic, CardType.Field, CardType.BotStation };

        /// <summary>
        /// Widgets for one pooled card; Card is the card currently bound to it and is replaced on
        /// every Refresh.
        /// </summary>
        private sealed class Mini
        {
            public GameObject Root;
            public Image Bg, Fill, Strip;
            public Image[] Border;
            public CardFace Face;
            public CardInstance Card;
        }

        private readonly Theme _theme;
        private readonly RectTransform _container;
        private readonly float _w, _h;
        private readonly Action<CardInstance> _onClick, _onHover;
        private readonly Action _onExit;
        /// <summary>
        /// Called only when faces are shown, to build what CardFace displays.
        /// </summary>
        private readonly Func<CardInstance, CardViewModel> _viewModel;
        private readonly List<Mini> _pool = new List<Mini>();

        public DeckView(Transform parent, Theme theme, float x, float y, float w, float h,
            Action<CardInstance> onClick, Action<CardInstance> onHover, Action onExit,
            Func<CardInstance, CardViewModel> viewModel)
        {
            _theme = theme;
            _w = w;
            _h = h;
            _onClick = onClick;
            _onHover = onHover;
            _onExit = onExit;
            _viewModel = viewModel;
            var holder = new GameObject("DeckCards");
            holder.transform.SetParent(parent, false);
            _container = Ui.Rect(holder, x, y, w, h);
            // The mask clips any cards that fall outside the deck area.
            holder.AddComponent<RectMask2D>();
        }

        public void Refresh(IList<CardInstance> cards, CardInstance selected, DeckLayout layout, bool faces)
        {
            // Group and flat share one order, and Place emits exactly one position per card in
            // that order, so positions[i] belongs to flat[i].
            var groups = Group(cards);
            var flat = groups.SelectMany(g => g).ToList();

            var scale = 1f;
            Vector2[] positions = null;
            // Tries scales 1, 0.95, 0.9 and so on down to about 0.5; the small epsilon keeps the
            // last step despite float drift.
            for (var s = 1f; s >= MinScale - 0.001f; s -= 0.05f)
            {
                positions = Place(groups, layout, s, out var usedW, out var usedH);
                scale = s;
                // The half-pixel tolerance stops rounding from forcing one more shrink step.
                if (usedW <= _w + 0.5f && usedH <= _h + 0.5f) break;
            }

            while (_pool.Count < flat.Count) _pool.Add(Create());
            for (var i = 0; i < _pool.Count; i++)
            {
                var mini = _pool[i];
                if (i >= flat.Count)
                {
                    mini.Root.SetActive(false);
                    continue;
                }
                mini.Root.SetActive(true);
                mini.Card = flat[i];
                Ui.Rect(mini.Root, positions[i].x, positions[i].y, CardW, CardH);
                mini.Root.transform.localScale = new Vector3(scale, scale, 1);
                // Resets draw order on each call, because the selected card was moved to the end
                // by the previous call.
                mini.Root.transform.SetSiblingIndex(i);
                ShowCard(mini, flat[i], faces);
                foreach (var b in mini.Border) b.gameObject.SetActive(flat[i] == selected);
            }

            // The selected card draws on top of its overlapping neighbours.
            for (var i = 0; i < flat.Count; i++)
                if (flat[i] == selected) _pool[i].Root.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Within a type, cards are ordered by id using ordinal comparison, and cards with the same
        /// id are ordered highest level first.
        /// </summary>
        private static List<List<CardInstance>> Group(IList<CardInstance> cards)
        {
            var groups = new List<List<CardInstance>>();
            foreach (var type in TypeOrder)
            {
                var g = cards.Where(c => c.Definition.Type == type)
                    .OrderBy(c => c.Definition.Id, StringComparer.Ordinal)
                    .ThenByDescending(c => c.Level)
                    .ToList();
                if (g.Count > 0) groups.Add(g);
            }
            return groups;
        }

        /// <summary>
        /// Returns card origins in container space at scale s and reports the bounding size through
        /// usedW and usedH; positions follow group order.
        /// </summary>
        private Vector2[] Place(List<List<CardInstance>> groups, DeckLayout mode, float s, out float usedW, out float usedH)
        {
            var stepX = CardW * Overlap * s;
            var stepY = CardH * Overlap * s;
            var gap = 6 * s;
            var cardW = CardW * s;
            var cardH = CardH * s;
            var positions = new List<Vector2>();
            usedW = 0;
            usedH = 0;

            if (mode == DeckLayout.Rows)
            {
                // Fits as many overlapping cards in a row as the width allows, with at least one.
                // Example: _w 300 at s 1 gives floor(238 / 31) + 1 = 8 columns, 279 px wide.
                var cols = Mathf.Max(1, Mathf.FloorToInt((_w - cardW) / stepX) + 1);
                float y = 0;
                foreach (var g in groups)
                {
                    for (var i = 0; i < g.Count; i += cols)
                    {
                        var n = Mathf.Min(cols, g.Count - i);
                        for (var j = 0; j < n; j++) positions.Add(new Vector2(j * stepX, y));
                        usedW = Mathf.Max(usedW, (n - 1) * stepX + cardW);
                        // A group longer than cols wraps onto extra rows, and each group starts on
                        // a new row.
                        y += cardH + gap;
                    }
                }
                // Removes the gap after the last row; with no groups the height is 0.
                usedH = Mathf.Max(0, y - gap);
            }
            else if (mode == DeckLayout.Columns)
            {
                // Column-major strips. Each strip is as many rows tall as the deck area allows.
                var rows = Mathf.Max(1, Mathf.FloorToInt((_h - cardH) / stepY) + 1);
                float x = 0;
                foreach (var g in groups)
                {
                    for (var i = 0; i < g.Count; i += rows)
                    {
                        var n = Mathf.Min(rows, g.Count - i);
                        for (var j = 0; j < n; j++) positions.Add(new Vector2(x, j * stepY));
                        usedH = Mathf.Max(usedH, (n - 1) * stepY + cardH);
                        x += cardW + gap;
                    }
                }
                usedW = Mathf.Max(0, x - gap);
            }
            else
            {
                float x = 0, y = 0, rowH = 0;
                foreach (var g in groups)
                {
                    // Each group becomes a near-square block. Example: 5 cards give 3 columns and
                    // 2 rows, so the block is 124 px wide and 132 px tall.
                    var cols = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(g.Count)));
                    var rows = Mathf.CeilToInt(g.Count / (float)cols);
                    var bw = (cols - 1) * stepX + cardW;
                    var bh = (rows - 1) * stepY + cardH;
                    // Moves a block that would cross the right edge to a new line, unless it is
                    // first on its line. A single block wider than the area stays put and
                    // overflows.
                    if (x > 0 && x + bw > _w)
                    {
                        x = 0;
                        y += rowH + gap;
                        rowH = 0;
                    }
                    for (var i = 0; i < g.Count; i++)
                        positions.Add(new Vector2(x + (i % cols) * stepX, y + (i / cols) * stepY));
                    usedW = Mathf.Max(usedW, x + bw);
                    x += bw + gap;
                    rowH = Mathf.Max(rowH, bh);
                }
                // Line height is the tallest block on that line.
                usedH = y + rowH;
            }

            return positions.ToArray();
        }

        private Mini Create()
        {
            var m = new Mini();
            var root = new GameObject("DeckCard");
            root.transform.SetParent(_container, false);
            Ui.Rect(root, 0, 0, CardW, CardH);
            m.Root = root;
            m.Bg = root.AddComponent<Image>();
            var button = root.AddComponent<Button>();
            button.targetGraphic = m.Bg;
            // The lambda captures m rather than the card, so a click reports the card bound at the
            // time of the click.
            button.onClick.AddListener(() => _onClick(m.Card));
            var hover = root.AddComponent<Hover>();
            hover.Entered = () => _onHover(m.Card);
            hover.Exited = _onExit;
            m.Fill = Ui.Panel(root.transform, "Fill", BackFill, 3, 3, CardW - 6, CardH - 6);
            // Overlay images ignore raycasts, so clicks and hovers reach the root's Bg, which is
            // the button target.
            m.Fill.raycastTarget = false;
            m.Strip = Ui.Panel(root.transform, "Strip", Color.white, 3, 3, CardW - 6, CardH * 0.14f);
            m.Strip.raycastTarget = false;
            m.Border = new[]
            {
                Ui.Panel(root.transform, "SelTop", Gold, 0, 0, CardW, 3),
                Ui.Panel(root.transform, "SelBottom", Gold, 0, CardH - 3, CardW, 3),
                Ui.Panel(root.transform, "SelLeft", Gold, 0, 0, 3, CardH),
                Ui.Panel(root.transform, "SelRight", Gold, CardW - 3, 0, 3, CardH),
            };
            foreach (var b in m.Border) b.raycastTarget = false;
            return m;
        }

        private void ShowCard(Mini m, CardInstance card, bool faces)
        {
            // Alpha is forced opaque so the theme colour never shows through.
            var color = _theme.CardColor(card.Definition, card.Level);
            color.a = 1;
            if (faces)
            {
                if (m.Face == null)
                {
                    // The face is created lazily on first use, and the border is moved back on top
                    // of it so the selection outline stays visible.
                    m.Face = CardFace.Create(m.Root.transform, "Face", 0, 0, CardW, CardH, false, false, _theme);
                    foreach (var b in m.Border) b.transform.SetAsLastSibling();
                }
                m.Face.Root.gameObject.SetActive(true);
                m.Face.Show(_viewModel(card));
                // Bg turns transparent but still receives raycasts, so the card stays clickable.
                m.Bg.color = Color.clear;
                m.Fill.gameObject.SetActive(false);
                m.Strip.gameObject.SetActive(false);
                return;
            }
            if (m.Face != null) m.Face.Root.gameObject.SetActive(false);
            m.Strip.gameObject.SetActive(true);
            m.Strip.color = color;
            if (_theme.CardBack != null)
            {
                Ui.Slice(m.Bg, _theme.CardBack, CardW, CardH, 0);
                m.Bg.color = Color.white;
                m.Fill.gameObject.SetActive(false);
            }
            else
            {
                // Clears any sprite set by an earlier call, so a plain colour fill is drawn.
                m.Bg.sprite = null;
                m.Bg.type = Image.Type.Simple;
                m.Bg.color = color;
                m.Fill.gameObject.SetActive(true);
            }
        }
    }
}
