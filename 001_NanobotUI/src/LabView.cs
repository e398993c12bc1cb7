/*
 * Builds and drives a full-screen lab panel that shows the player's card collection as a grid of
 * clickable tiles and lets the player level up a selected card with XP, spend its pending stat
 * picks on attack or defense, and fuse copies of it. The constructor creates every widget once and
 * leaves the panel hidden. Open resets the selection and message and calls Refresh, which re-reads
 * the profile through the supplied getter, refills the tiles, and then has RefreshDetails fill the
 * side panel and button states. Each action handler checks its rules through CardProgress or
 * Fusion, stores a Msg, calls the changed callback only when the card was actually modified, and
 * ends with Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nanobot.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Nanobot.UI
{
    /// <summary>Лаборатория: вдигане на ниво на карти с XP, отключване на атака/защита и синтез на копия.</summary>
    public sealed class LabView
    {
        private readonly Theme _theme;
        private readonly ProgressionConfig _config;
        /// <summary>
        /// The profile is fetched through this getter on every Refresh and fuse rather than stored,
        /// so the panel always works on whatever profile the getter currently returns.
        /// </summary>
        private readonly Func<PlayerProfile> _getProfile;
        /// <summary>
        /// Invoked only after a successful upgrade, assignment or fusion, never when an action is
        /// rejected.
        /// </summary>
        private readonly Action _changed;
        private readonly Action _close;

        private readonly GameObject _root;
        private readonly RectTransform _gridContent;
        /// <summary>
        /// Pool of tile widgets that only grows; tiles beyond the current collection size are
        /// hidden rather than destroyed.
        /// </summary>
        private readonly List<Tile> _tiles = new List<Tile>();

        private readonly CardFace _preview;
        /// <summary>
        /// Near-transparent button laid over the preview that opens the zoom overlay; it is shown
        /// and hidden together with the preview.
        /// </summary>
        private readonly GameObject _previewHit;
        /// <summary>
        /// Full-screen overlay with an enlarged card; a click anywhere on it closes it.
        /// </summary>
        private readonly GameObject _zoom;
        private readonly CardFace _zoomFace;
        private readonly Text _zoomHint;

        private readonly Text _title;
        private readonly Text _euros;
        private readonly Text _info;
        private readonly Text _message;
        private readonly Text _pendingText;
        private readonly Text _fuseInfo;
        private readonly Text _backLabel;
        private readonly Text _upAttackLabel;
        private readonly Text _upDefenseLabel;
        private readonly Text _assignAttackLabel;
        private readonly Text _assignDefenseLabel;
        private readonly Text _fuseLabel;
        private readonly Image _upAttackBg;
        private readonly Image _upDefenseBg;
        private readonly Image _assignAttackBg;
        private readonly Image _assignDefenseBg;
        private readonly Image _fuseBg;

        /// <summary>
        /// Selected card, compared by reference; null hides the preview and all action buttons.
        /// </summary>
        private CardInstance _selected;
        /// <summary>
        /// Result of the last action, formatted through Loc on each refresh; cleared by Open and by
        /// selecting another card.
        /// </summary>
        private Msg _msg;

        private const float ZoomHeight = 1000f;

        /// <summary>
        /// Reads the root's own active flag, which Open and Close set.
        /// </summary>
        public bool IsOpen { get { return _root.activeSelf; } }
        public Transform RootTransform { get { return _root.transform; } }

        /// <summary>
        /// Builds every widget once at fixed positions and sizes, wires the button handlers, and
        /// leaves both the zoom overlay and the root inactive until Open is called.
        /// </summary>
        public LabView(Transform canvas, Theme theme, ProgressionConfig config,
            Func<PlayerProfile> getProfile, Action changed, Action close)
        {
            _theme = theme;
            _config = config;
            _getProfile = getProfile;
            _changed = changed;
            _close = close;

            // Anchoring at both corners with zero offsets stretches the root over its parent's
            // full rect, so the size passed to Panel does not decide the final size.
            var rootImg = Ui.Panel(canvas, "Lab", new Color(0.05f, 0.06f, 0.09f, 0.98f), 0, 0, 1920, 1080);
            var rootRect = rootImg.rectTransform;
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.pivot = new Vector2(0.5f, 0.5f);
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;
            _root = rootImg.gameObject;

            _title = Ui.Label(_root.transform, "Title", 34, TextAnchor.MiddleLeft, theme.TextColor,
                40, 22, 900, 56);
            _euros = Ui.Label(_root.transform, "Euros", 28, TextAnchor.MiddleRight,
                new Color(1f, 0.9f, 0.5f), 1000, 24, 420, 52);

            Image backBg;
            // Button labels start empty and are filled from Loc during each refresh, so a language
            // change shows on the next Refresh.
            Ui.MakeThemedButton(_root.transform, "Back", "", 22, theme.ButtonOff,
                1700, 22, 180, 56, () => _close(), theme, out backBg, out _backLabel);

            RectTransform grid;
            // The last vector, 132 by 178, matches the extent of the four border strips each tile
            // gets in CreateTile.
            Ui.ScrollList(_root.transform, "Grid", new Color(0, 0, 0, 0.3f),
                40, 100, 1110, 940, out grid,
                new Vector2(132, 178));
            _gridContent = grid;

            _preview = CardFace.Create(_root.transform, "Preview", 1190, 100, 340, 500, true, false, theme);
            _preview.Root.gameObject.SetActive(false);

            // Same rect as the preview and created after it, so it lies on top and takes the click
            // that opens the zoom.
            var hitImg = Ui.Panel(_root.transform, "PreviewHit", new Color(0, 0, 0, 0.01f), 1190, 100, 340, 500);
            var hitBtn = hitImg.gameObject.AddComponent<Button>();
            hitBtn.targetGraphic = hitImg;
            hitBtn.onClick.AddListener(OpenZoom);
            _previewHit = hitImg.gameObject;
            _previewHit.SetActive(false);

            _info = Ui.Label(_root.transform, "Info", 19, TextAnchor.UpperLeft,
                theme.MutedText, 1550, 100, 330, 500);

            // The upgrade buttons stay clickable at all times; SetButtons only recolours them, and
            // OnUpgrade re-checks every rule itself.
            Ui.MakeThemedButton(_root.transform, "UpAttack", "", 21, theme.ButtonOn, 1190, 620, 335, 56,
                () => OnUpgrade(Stat.Attack), theme, out _upAttackBg, out _upAttackLabel);
            Ui.MakeThemedButton(_root.transform, "UpDefense", "", 21, theme.ButtonOn, 1545, 620, 335, 56,
                () => OnUpgrade(Stat.Defense), theme, out _upDefenseBg, out _upDefenseLabel);

            _pendingText = Ui.Label(_root.transform, "Pending", 20, TextAnchor.MiddleLeft,
                new Color(1f, 0.9f, 0.5f), 1190, 690, 690, 34);
            Ui.MakeThemedButton(_root.transform, "AssignAttack", "", 21, theme.ButtonOn, 1190, 728, 335, 52,
                () => OnAssign(Stat.Attack), theme, out _assignAttackBg, out _assignAttackLabel);
            Ui.MakeThemedButton(_root.transform, "AssignDefense", "", 21, theme.ButtonOn, 1545, 728, 335, 52,
                () => OnAssign(Stat.Defense), theme, out _assignDefenseBg, out _assignDefenseLabel);

            // This orange is repeated in SetButtons as the fuse button's active colour, so the two
            // places need to agree.
            Ui.MakeThemedButton(_root.transform, "Fuse", "", 28, new Color(0.85f, 0.45f, 0.1f),
                1190, 810, 690, 64, OnFuse, theme, out _fuseBg, out _fuseLabel);
            _fuseInfo = Ui.Label(_root.transform, "FuseInfo", 18, TextAnchor.UpperLeft,
                theme.MutedText, 1190, 882, 690, 70);
            _message = Ui.Label(_root.transform, "Message", 20, TextAnchor.UpperLeft,
                new Color(1f, 0.92f, 0.6f), 1190, 960, 690, 90);

            // Created as the root's last child so it covers every other lab widget; its whole
            // surface acts as the close button.
            var zoomImg = Ui.Panel(_root.transform, "Zoom", new Color(0.02f, 0.03f, 0.05f, 0.97f), 0, 0, 1920, 1080);
            var zoomRect = zoomImg.rectTransform;
            zoomRect.anchorMin = Vector2.zero;
            zoomRect.anchorMax = Vector2.one;
            zoomRect.pivot = new Vector2(0.5f, 0.5f);
            zoomRect.offsetMin = Vector2.zero;
            zoomRect.offsetMax = Vector2.zero;
            var zoomBtn = zoomImg.gameObject.AddComponent<Button>();
            zoomBtn.targetGraphic = zoomImg;
            zoomBtn.onClick.AddListener(CloseZoomView);
            _zoomFace = CardFace.Create(zoomImg.transform, "ZoomCard", 0, 0, 676.1905f, ZoomHeight, true, true, theme);
            _zoomHint = Ui.Label(zoomImg.transform, "Hint", 20, TextAnchor.MiddleCenter,
                theme.MutedText, 0, 1040, 1920, 30);
            _zoom = zoomImg.gameObject;
            _zoom.SetActive(false);

            // Starts hidden; Refresh does nothing while the root is inactive, so no content
            // appears before Open.
            _root.SetActive(false);
        }

        /// <summary>
        /// Does nothing without a selection; otherwise renders the selected card in detailed form
        /// with the hint. RefreshDetails keeps this face up to date while the overlay stays open.
        /// </summary>
        private void OpenZoom()
        {
            if (_selected == null) return;
            _zoomFace.Show(ViewModel(_selected, true, true));
            _zoomHint.text = Loc.T("ui.lab.zoom_hint");
            _zoom.SetActive(true);
        }

        private void CloseZoomView()
        {
            _zoom.SetActive(false);
        }

        /// <summary>
        /// The return value tells the caller whether this call closed an open overlay, so one close
        /// request can be spent on the zoom before the lab itself.
        /// </summary>
        public bool CloseZoom()
        {
            if (!_zoom.activeSelf) return false;
            CloseZoomView();
            return true;
        }

        /// <summary>
        /// Zoom, selection and message are reset first so each visit starts with no card chosen;
        /// the root must be active before Refresh, which returns early otherwise.
        /// </summary>
        public void Open()
        {
            _zoom.SetActive(false);
            _selected = null;
            _msg = null;
            _root.SetActive(true);
            Refresh();
        }

        /// <summary>
        /// Only hides widgets and does not call the close callback; selection and message remain
        /// until the next Open clears them.
        /// </summary>
        public void Close()
        {
            _zoom.SetActive(false);
            _root.SetActive(false);
        }

        /// <summary>
        /// Called from a tile click with the card that tile showed at its last refresh.
        /// </summary>
        private void Select(CardInstance card)
        {
            _selected = card;
            _msg = null;
            Refresh();
        }

        /// <summary>
        /// The checks run in a fixed order and the first one that fails picks the message: card has
        /// no levels, already at max, stat not pickable, then not enough XP, which reports the
        /// needed and current XP. Only when all pass is the card upgraded, the message built from
        /// the new level, and the changed callback fired.
        /// </summary>
        private void OnUpgrade(Stat stat)
        {
            var card = _selected;
            if (card == null) return;
            if (!CardProgress.HasLevels(card)) _msg = new Msg("ui.lab.msg_no_levels");
            else if (!card.CanLevelUp) _msg = new Msg("ui.lab.msg_max");
            else if (!CardProgress.CanPick(card, stat)) _msg = new Msg("ui.lab.msg_no_attack");
            else if (!CardProgress.CanUpgrade(card, _config)) _msg = new Msg("ui.lab.msg_need_xp", CardProgress.XpNeeded(card, _config), card.Xp);
            else { CardProgress.Upgrade(card, stat, _config); _msg = new Msg("ui.lab.msg_upgraded", card.Definition, card.Level); _changed(); }
            Refresh();
        }

        /// <summary>
        /// A click with no selection or no pending picks is ignored without a message. On success
        /// the message reads PendingPicks after AssignPending, so it reports the picks still left.
        /// </summary>
        private void OnAssign(Stat stat)
        {
            var card = _selected;
            if (card == null || card.PendingPicks <= 0) return;
            if (!CardProgress.CanPick(card, stat)) _msg = new Msg("ui.lab.msg_no_attack");
            else { card.AssignPending(stat); _msg = new Msg("ui.lab.msg_assigned", card.Definition, card.PendingPicks); _changed(); }
            Refresh();
        }

        /// <summary>
        /// Checks run in order: no levels, no donor copies, then CanFuse false, which is reported
        /// as the max message. On success the instance returned by Fuse becomes the selection, so
        /// the details panel follows the fusion result and the message shows its level and pending
        /// picks.
        /// </summary>
        private void OnFuse()
        {
            var card = _selected;
            if (card == null) return;
            var profile = _getProfile();
            if (!CardProgress.HasLevels(card)) _msg = new Msg("ui.lab.fuse_nolevel");
            else if (Fusion.Donors(profile, card, _config).Count == 0)
                _msg = new Msg("ui.lab.fuse_none", _config.FuseCopies, profile.Collection.Count(c => c.Definition == card.Definition));
            else if (!Fusion.CanFuse(profile, card, _config)) _msg = new Msg("ui.lab.fuse_max");
            else
            {
                var r = Fusion.Fuse(profile, card, _config);
                _selected = r;
                _msg = new Msg("ui.lab.msg_fused", r.Definition, r.Level, r.PendingPicks);
                _changed();
            }
            Refresh();
        }

        /// <summary>
        /// Does nothing while hidden. A selection that is no longer in the current collection is
        /// dropped before drawing, then the header, tile grid and details are refilled.
        /// </summary>
        public void Refresh()
        {
            if (!_root.activeSelf) return;
            var profile = _getProfile();
            if (_selected != null && !profile.Collection.Contains(_selected)) _selected = null;

            _title.text = Loc.T("ui.lab.title");
            _euros.text = Loc.T("ui.lab.currencies", profile.Euros, profile.Diamonds);
            _backLabel.text = Loc.T("ui.lab.back");

            // Orders by definition id, then highest level and highest XP first, so copies of one
            // card sit together with the strongest first; copies of one id at levels 3, 5 and 1
            // appear as 5, 3, 1.
            var sorted = profile.Collection
                .OrderBy(c => c.Definition.Id).ThenByDescending(c => c.Level).ThenByDescending(c => c.Xp).ToList();
            while (_tiles.Count < sorted.Count) _tiles.Add(CreateTile());
            // Every pooled tile is visited so those past the end of the sorted list get hidden.
            for (var i = 0; i < _tiles.Count; i++)
            {
                var tile = _tiles[i];
                if (i >= sorted.Count) { tile.Root.SetActive(false); continue; }
                tile.Root.SetActive(true);
                // Tile.Card is reassigned here, and the click handler from CreateTile reads it at
                // click time, so a tile always selects the card it currently shows.
                tile.Card = sorted[i];
                tile.Face.Show(ViewModel(sorted[i], tile.Card == _selected, false));
                // The selected card gets the theme's Selected colour at full alpha; otherwise a
                // card that can upgrade now or has pending picks gets the Place colour, and all
                // others get a clear border.
                var border = Color.clear;
                if (sorted[i] == _selected) border = new Color(_theme.Selected.r, _theme.Selected.g, _theme.Selected.b, 1f);
                else if (CardProgress.CanUpgrade(sorted[i], _config) || sorted[i].PendingPicks > 0)
                    border = new Color(_theme.Place.r, _theme.Place.g, _theme.Place.b, 1f);
                foreach (var b in tile.Border) b.color = border;
            }

            RefreshDetails(profile);
        }

        /// <summary>
        /// Fills the side panel for the current selection. With none, the preview and buttons are
        /// hidden and only the prompt and any last message show, which is how a message stays
        /// visible after the selection has been dropped.
        /// </summary>
        private void RefreshDetails(PlayerProfile profile)
        {
            var card = _selected;

            if (card == null)
            {
                _preview.Root.gameObject.SetActive(false);
                _previewHit.SetActive(false);
                _info.text = Loc.T("ui.lab.pick_card");
                _pendingText.text = "";
                _fuseInfo.text = "";
                SetButtons(false, false, 0, false, false);
                _message.text = _msg != null ? Loc.Format(_msg) : "";
                return;
            }

            _preview.Root.gameObject.SetActive(true);
            _previewHit.SetActive(true);
            _preview.Show(ViewModel(card, true, true));
            // Keeps an open zoom overlay in step with the current selection and its new values.
            if (_zoom.activeSelf) _zoomFace.Show(ViewModel(card, true, true));

            // All copies of the same definition, the selected one included, lowest level first;
            // copies at levels 3, 1, 3 give the text "1, 3, 3" and a count of 3.
            var sameCopies = profile.Collection.Where(c => c.Definition == card.Definition)
                .OrderBy(c => c.Level).ToList();
            var copyLevels = string.Join(", ", sameCopies.Select(c => c.Level.ToString()));

            // Cards without levels hide every action button by passing visible as false.
            if (!CardProgress.HasLevels(card))
            {
                _info.text = Loc.T("ui.lab.info_nolevel");
                _pendingText.text = "";
                _fuseInfo.text = "";
                SetButtons(false, false, 0, false, false);
            }
            else
            {
                var need = CardProgress.XpNeeded(card, _config);
                // At max level the needed-XP figure is left out and the info_max text is used.
                _info.text = card.CanLevelUp
                    ? Loc.T("ui.lab.info", card.Level, card.Xp, need, card.AttackLevelBonus, card.DefenseLevelBonus, sameCopies.Count, copyLevels)
                    : Loc.T("ui.lab.info_max", card.Level, card.Xp, card.AttackLevelBonus, card.DefenseLevelBonus, sameCopies.Count, copyLevels);

                var canUp = CardProgress.CanUpgrade(card, _config);
                _pendingText.text = card.PendingPicks > 0 ? Loc.T("ui.lab.pending", card.PendingPicks) : "";

                var donors = Fusion.Donors(profile, card, _config);
                var canFuse = Fusion.CanFuse(profile, card, _config);
                // Same order of cases as OnFuse, so this line predicts what pressing fuse would
                // report.
                if (donors.Count == 0) _fuseInfo.text = Loc.T("ui.lab.fuse_none", _config.FuseCopies, sameCopies.Count);
                else if (!canFuse) _fuseInfo.text = Loc.T("ui.lab.fuse_max");
                else _fuseInfo.text = Loc.T("ui.lab.fuse_info", donors.Count, card.Definition,
                    string.Join(", ", donors.Select(d => d.Level.ToString())), Fusion.ResultLevel(donors, _config));

                // Upgrade-attack is highlighted only when XP suffices and attack can be picked,
                // while upgrade-defense needs only enough XP; the pending count decides whether
                // the assign buttons appear.
                SetButtons(canUp && CardProgress.CanPick(card, Stat.Attack), canUp,
                    card.PendingPicks, canFuse, true);
            }

            _message.text = _msg != null ? Loc.Format(_msg) : "";
        }

        /// <summary>
        /// Refreshes every button label from Loc on each call, then sets visibility and colour;
        /// colour is the only available or unavailable cue, since the buttons stay clickable.
        /// Assign buttons appear only when visible is true and pending is above zero;
        /// assign-defense is always coloured active, while assign-attack depends on CanPick for the
        /// selection.
        /// </summary>
        private void SetButtons(bool upAttack, bool upDefense, int pending, bool fuse, bool visible)
        {
            _upAttackLabel.text = Loc.T("ui.lab.upgrade_attack");
            _upDefenseLabel.text = Loc.T("ui.lab.upgrade_defense");
            _assignAttackLabel.text = Loc.T("ui.lab.assign_attack");
            _assignDefenseLabel.text = Loc.T("ui.lab.assign_defense");
            _fuseLabel.text = Loc.T("ui.lab.fuse");
            _upAttackBg.gameObject.SetActive(visible);
            _upDefenseBg.gameObject.SetActive(visible);
            _fuseBg.gameObject.SetActive(visible);
            _upAttackBg.color = upAttack ? _theme.ButtonOn : _theme.ButtonOff;
            _upDefenseBg.color = upDefense ? _theme.ButtonOn : _theme.ButtonOff;
            _fuseBg.color = fuse ? new Color(0.85f, 0.45f, 0.1f) : _theme.ButtonOff;
            var showAssign = visible && pending > 0;
            _assignAttackBg.gameObject.SetActive(showAssign);
            _assignDefenseBg.gameObject.SetActive(showAssign);
            if (showAssign)
            {
                var canAttack = _selected != null && CardProgress.CanPick(_selected, Stat.Attack);
                _assignAttackBg.color = canAttack ? _theme.ButtonOn : _theme.ButtonOff;
                _assignDefenseBg.color = _theme.ButtonOn;
            }
        }

        /// <summary>
        /// Shown attack and defense are base values plus the card's level bonuses. Grid tiles of
        /// cards with levels (detailed false) get a status line where pending picks come first,
        /// then max level, else level with current and needed XP; detailed views and cards without
        /// levels get an empty stats string.
        /// </summary>
        private CardViewModel ViewModel(CardInstance card, bool selected, bool detailed)
        {
            var def = card.Definition;
            var attack = def.BaseAttack + card.AttackLevelBonus;
            var defense = def.BaseDefense + card.DefenseLevelBonus;
            var stats = string.Empty;
            if (!detailed && CardProgress.HasLevels(card))
            {
                if (card.PendingPicks > 0) stats = Loc.T("ui.lab.tile_pending", card.Level);
                else if (!card.CanLevelUp) stats = Loc.T("ui.lab.tile_max", card.Level);
                else stats = Loc.T("ui.lab.tile", card.Level, card.Xp, CardProgress.XpNeeded(card, _config));
            }
            return CardViewModel.Build(card, _theme, attack, defense, stats);
        }

        /// <summary>
        /// Each tile is a near-transparent button container holding a 126 by 172 card face and four
        /// 4-pixel border strips framing a 132 by 178 box.
        /// </summary>
        private Tile CreateTile()
        {
            var tile = new Tile();
            var container = new GameObject("Tile");
            container.transform.SetParent(_gridContent, false);
            container.AddComponent<RectTransform>();
            var bg = container.AddComponent<Image>();
            bg.color = new Color(0, 0, 0, 0.01f);
            var btn = container.AddComponent<Button>();
            btn.targetGraphic = bg;
            // The handler captures the tile object, not a card, so a click reads whatever
            // Tile.Card holds after the latest Refresh.
            var captured = tile;
            btn.onClick.AddListener(() => Select(captured.Card));
            tile.Root = container;

            tile.Face = CardFace.Create(container.transform, "Card", 0, 0, 126, 172, false, true, _theme);
            tile.Border = new[]
            {
                Ui.Panel(container.transform, "BorderTop", Color.clear, 0, 0, 132, 4),
                Ui.Panel(container.transform, "BorderBottom", Color.clear, 0, 174, 132, 4),
                Ui.Panel(container.transform, "BorderLeft", Color.clear, 0, 0, 4, 178),
                Ui.Panel(container.transform, "BorderRight", Color.clear, 128, 0, 4, 178),
            };
            foreach (var b in tile.Border) b.raycastTarget = false;
            return tile;
        }

        /// <summary>
        /// One pooled grid cell; Card is the instance it last showed and is what a click on it
        /// selects.
        /// </summary>
        private sealed class Tile
        {
            public GameObject Root;
            public CardFace Face;
            public Image[] Border;
            public CardInstance Card;
        }
    }
}
