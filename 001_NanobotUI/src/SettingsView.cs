/*
 * Builds a hidden overlay for two local options: the deck layout (three choices) and whether deck
 * cards show faces or backs. The constructor creates a full-screen dim layer, a panel and rows of
 * buttons whose clicks go to OnLayout or OnFaces. Each handler writes the value to GameOptions,
 * saves it, refreshes the view and then invokes the changed callback. Refresh fills every text
 * from Loc and highlights the active choices, but it does nothing while the overlay is hidden, so
 * Open activates the root before refreshing.
 */
using System;
using Nanobot.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Nanobot.UI
{
    /// <summary>Локални UI-настройки: подредба на тестето и образ/гръб.</summary>
    public sealed class SettingsView
    {
        private readonly Theme _theme;
        /// <summary>
        /// Invoked after every option change, once the new value is saved and the buttons are
        /// redrawn.
        /// </summary>
        private readonly Action _changed;
        private readonly GameObject _root;

        private readonly Text _title;
        private readonly Text _layoutLabel;
        private readonly Text _facesLabel;
        private readonly Text _hint;
        private readonly Text _closeLabel;

        public bool IsOpen => _root.activeSelf;
        public Transform RootTransform => _root.transform;

        /// <summary>
        /// Indexed by the DeckLayout value cast to int, so slot i belongs to (DeckLayout)i for i =
        /// 0, 1, 2.
        /// </summary>
        private readonly Image[] _layoutBg = new Image[3];
        private readonly Text[] _layoutText = new Text[3];
        /// <summary>
        /// Index 0 is the card-back option and index 1 the card-face option, matching faces = (i ==
        /// 1) in the constructor.
        /// </summary>
        private readonly Image[] _facesBg = new Image[2];
        private readonly Text[] _facesText = new Text[2];

        public SettingsView(Transform canvas, Theme theme, Action changed)
        {
            _theme = theme;
            _changed = changed;
            // Anchors 0..1 with zero offsets stretch the dim layer over its whole parent, so the
            // explicit size passed here does not limit it.
            var dim = Ui.Panel(canvas, "Settings", new Color(0f, 0f, 0f, 0.55f), 0, 0, 1920, 1080);
            var dimRt = dim.rectTransform;
            dimRt.anchorMin = Vector2.zero;
            dimRt.anchorMax = Vector2.one;
            dimRt.pivot = new Vector2(0.5f, 0.5f);
            dimRt.offsetMin = Vector2.zero;
            dimRt.offsetMax = Vector2.zero;
            _root = dim.gameObject;

            var panel = Ui.Panel(_root.transform, "Panel", new Color(0.07f, 0.08f, 0.12f, 0.98f), 560, 250, 800, 560).transform;
            _title = Ui.Label(panel, "Title", 36, TextAnchor.MiddleCenter, theme.TextColor, 0, 18, 800, 56);
            _title.fontStyle = FontStyle.Bold;

            // ---- Подредба на тестето ----
            _layoutLabel = Ui.Label(panel, "LayoutLabel", 24, TextAnchor.MiddleLeft, theme.TextColor, 40, 100, 720, 40);
            for (var i = 0; i < 3; i++)
            {
                // Copied into a per-iteration local so each lambda captures its own value;
                // capturing the shared loop variable i would give every handler 3.
                var layout = (DeckLayout)i;
                // A 230-wide button at a 245 step gives x = 40, 285 and 530, leaving 15-pixel
                // gaps.
                var x = 40 + i * 245;
                // Labels start empty and ButtonOff is only the initial colour; Refresh writes the
                // localized text and the real highlight.
                Ui.MakeThemedButton(panel, "Layout" + i, "", 22, theme.ButtonOff,
                    x, 146, 230, 56, () => OnLayout(layout), theme, out var bg, out var txt);
                _layoutBg[i] = bg;
                _layoutText[i] = txt;
            }

            // ---- Външен вид на картите ----
            _facesLabel = Ui.Label(panel, "FacesLabel", 24, TextAnchor.MiddleLeft, theme.TextColor, 40, 236, 720, 40);
            for (var i = 0; i < 2; i++)
            {
                var faces = i == 1;
                var x = 40 + i * 245;
                Ui.MakeThemedButton(panel, "Faces" + i, "", 22, theme.ButtonOff,
                    x, 282, 230, 56, () => OnFaces(faces), theme, out var bg, out var txt);
                _facesBg[i] = bg;
                _facesText[i] = txt;
            }

            _hint = Ui.Label(panel, "Hint", 18, TextAnchor.UpperLeft, theme.MutedText, 40, 362, 720, 100);

            Ui.MakeThemedButton(panel, "Close", "", 24, theme.ButtonOn,
                280, 478, 240, 56, Close, theme, out var closeBtn, out _closeLabel);

            // Starts hidden, so all labels stay empty until Open runs the first Refresh.
            _root.SetActive(false);
        }

        public void Open()
        {
            _root.SetActive(true);
            // Must follow SetActive, because Refresh returns early on an inactive root.
            Refresh();
        }

        public void Close() => _root.SetActive(false);

        private void OnLayout(DeckLayout layout)
        {
            GameOptions.Layout = layout;
            GameOptions.Save();
            Refresh();
            _changed();
        }

        private void OnFaces(bool faces)
        {
            GameOptions.DeckFaces = faces;
            GameOptions.Save();
            Refresh();
            _changed();
        }

        public void Refresh()
        {
            // A call while hidden is skipped at no cost, because Open refreshes everything anyway.
            if (!_root.activeSelf) return;
            _title.text = Loc.T("ui.settings.title");
            _layoutLabel.text = Loc.T("ui.settings.deck_layout");
            _facesLabel.text = Loc.T("ui.settings.deck_cards");
            _hint.text = Loc.T("ui.settings.deck_hint");
            _closeLabel.text = Loc.T("ui.settings.close");

            var layout = GameOptions.Layout;
            string[] keys = { "ui.settings.layout_rows", "ui.settings.layout_columns", "ui.settings.layout_groups" };
            for (var i = 0; i < 3; i++)
            {
                _layoutText[i].text = Loc.T(keys[i]);
                // Lights only the button whose index equals the current layout; for example,
                // layout value 2 lights the third button and dims the other two.
                _layoutBg[i].color = (int)layout == i ? _theme.ButtonOn : _theme.ButtonOff;
            }

            var faces = GameOptions.DeckFaces;
            _facesText[0].text = Loc.T("ui.settings.cards_back");
            _facesText[1].text = Loc.T("ui.settings.cards_face");
            // Exactly one face button is lit: the back option when DeckFaces is false, the face
            // option when it is true.
            _facesBg[0].color = !faces ? _theme.ButtonOn : _theme.ButtonOff;
            _facesBg[1].color = faces ? _theme.ButtonOn : _theme.ButtonOff;
        }
    }
}
