/*
 * Runs the whole duel screen for one human player (index 0) against a scripted opponent (index 1)
 * on a 1920x1080 reference canvas. Start loads the card library, language, profile and theme,
 * builds the canvas and opens a duel. From then on, every click, key, chat line and AI step
 * changes the GameState or the selection fields and then calls Refresh, which redraws slots,
 * strips, boxes, preview, chat, result panel and lab from that state. AiTurn is a coroutine that
 * sets _busy to lock out human input while it plays. A theme change destroys and rebuilds the
 * canvas without touching the game or the chat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nanobot.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Nanobot.UI
{
    // The whole duel screen: the enemy's queue above mine in the middle of the table, each
    // player's station, life, bot, field-card, graveyard and deck boxes to its left, and the
    // menu, chat and card preview at the sides. The enemy's lane is mirrored top to bottom.
    public sealed class BoardView : MonoBehaviour
    {
        /// <summary>
        /// Player index of the person at this screen; the opponent is always index 1 in the arrays
        /// and in FillResult.
        /// </summary>
        private const int Human = 0;
        /// <summary>
        /// Queue slot size and spacing in reference pixels; one row step is SlotH + Gap = 168 and
        /// one column step is SlotW + Gap = 126.
        /// </summary>
        private const float SlotW = 118f, SlotH = 160f, Gap = 8f;
        // Side columns: two 110px box columns and the deck column, then the queue grid.
        private const float BoardX = 360f, ColField = 480f, ColDeck = 600f;
        /// <summary>
        /// Left edge of the first queue column: five slots run from 960 to 960 + 4*126 + 118 =
        /// 1582, which is where the divider that starts at BoardX with width 1222 also ends.
        /// </summary>
        private const float GridX = 960f;
        /// <summary>
        /// Top y of the human's lower half: its front row, bots box, graveyard and deck box all
        /// start here, 12px below the divider (514 + 8 = 522).
        /// </summary>
        private const float DeckTop = 534f;
        /// <summary>
        /// Height of each graveyard box; UpdateStrips fills 88 + 204 = 292 of it below the label.
        /// </summary>
        private const float GraveHeight = 296f;

        private Theme _theme;
        private string[] _themeNames;
        private int _themeIndex;
        private string[] _languageCodes;
        private int _languageIndex;
        private CardLibrary _library;
        private GameState _game;
        /// <summary>
        /// True while the AI coroutine runs; it makes HumanTurn false, so slot, deck, life and Next
        /// clicks only preview and never move.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Hand card picked for placing; cleared on placing, phase change, cancel or a second click
        /// on the same card.
        /// </summary>
        private CardInstance _selectedCard;
        private FieldCard _selectedAttacker;
        /// <summary>
        /// The card the preview shows when nothing is hovered; _previewField is set only when the
        /// card was taken from the field, so field stats can be shown.
        /// </summary>
        private CardInstance _previewCard;
        private FieldCard _previewField;
        /// <summary>
        /// Hover wins over the clicked preview while the pointer is on a slot, strip or deck card;
        /// ClearHover drops back to _previewCard.
        /// </summary>
        private CardInstance _hoverCard;
        private FieldCard _hoverField;
        /// <summary>
        /// One-off message that replaces the phase hint in the message label until the next action
        /// clears it.
        /// </summary>
        private Msg _message;
        private GameObject _canvasObject;
        private Transform _canvasTransform;
        private RectTransform _arrowRect;
        private ArrowGraphic _arrow;
        private DeckView _deckView;
        private SettingsView _settings;
        private CardFace _preview;
        private Text _statusText, _messageText, _detailText;
        private Image _nextBg;
        private Text _nextLabel, _themeLabel, _languageLabel, _newGameLabel, _settingsLabel, _exitLabel,
            _sendLabel, _labLabel;
        private PlayerProfile _profile;
        private ProgressionConfig _config;
        private CommandContext _commandContext;
        private LabView _lab;
        /// <summary>
        /// Rewards of the finished duel; filled once by ApplyRewards and read by FillResult.
        /// </summary>
        private DuelResult _result;
        /// <summary>
        /// Guards ApplyRewards so that the many Refresh calls after game over pay out only once per
        /// duel.
        /// </summary>
        private bool _rewardsApplied;
        /// <summary>
        /// Whether the result panel is wanted; Refresh still hides it while the lab is open.
        /// </summary>
        private bool _showResult;
        private Image _resultPanel;
        private Text _resultTitle, _resultBody, _resultLabLabel, _resultNewLabel, _resultCloseLabel;
        private ScrollRect _chatScroll;
        private RectTransform _chatContent;
        private InputField _chatInput;
        private Text _chatPlaceholder;

        private readonly ChatLog _chat = new ChatLog();
        /// <summary>
        /// Every queue slot view, fifteen per player, in build order; refilled by BuildRow whenever
        /// the canvas is rebuilt.
        /// </summary>
        private readonly List<SlotView> _slots = new List<SlotView>();
        /// <summary>
        /// Pooled graveyard strips per player, indexed like Players; strips are made on demand and
        /// hidden, not destroyed, when a grave shrinks.
        /// </summary>
        private readonly List<StripView>[] _graveStrips = { new List<StripView>(), new List<StripView>() };
        /// <summary>
        /// Per-player box views, indexed 0 for the human and 1 for the opponent.
        /// </summary>
        private readonly BoxView[] _stationBox = new BoxView[2], _lifeBox = new BoxView[2],
            _botsBox = new BoxView[2], _graveBox = new BoxView[2], _fieldBox = new BoxView[2],
            _deckBox = new BoxView[2];
        /// <summary>
        /// Only handed to DuelRewards.Apply for the reward rolls.
        /// </summary>
        private readonly System.Random _random = new System.Random();
        private enum StripKind { Grave }
        /// <summary>
        /// View state of one queue slot; Current is refreshed from the game on every RefreshSlot
        /// and is what hover and the arrow origin look up.
        /// </summary>
        private sealed class SlotView
        {
            public Image Bg, Highlight;
            public Text Hint;
            public CardFace Face;
            public FieldCard Current;
            public int Player;
            public Row Row;
            public int Index;
        }
        /// <summary>
        /// One clickable line in a graveyard box; Card is replaced on each UpdateStrips, so the
        /// click and hover handlers always read the card shown now.
        /// </summary>
        private sealed class StripView
        {
            public Image Bg;
            public Text Label;
            public CardInstance Card;
            public StripKind Kind;
            public int Owner;
        }
        /// <summary>
        /// BaseColor keeps the unlit box colour, so Brighten can go back to it after lighting the
        /// box.
        /// </summary>
        private sealed class BoxView
        {
            public Image Bg, Highlight;
            public Text Label;
            public Color BaseColor;
        }
        // The chat log is rebuilt only when it or the language changes -- not on every
        // Refresh(), which runs on every click and in every AI step.
        private readonly List<Text> _chatRows = new List<Text>();
        /// <summary>
        /// -1 never equals a real chat version, so the first RefreshChat after a build always
        /// redraws and sticks to the bottom.
        /// </summary>
        private int _chatShownVersion = -1;
        private string _chatShownLanguage = "";

        /// <summary>
        /// The human may act only when no AI step is running, a game exists and is not over, and it
        /// is seat 0's turn; the property pattern also covers a null _game.
        /// </summary>
        private bool HumanTurn => !_busy && _game is { GameOver: false } && _game.ActiveIndex == Human;

        /// <summary>
        /// Without a card library nothing can be built, so a load failure is logged and the screen
        /// stays empty; Update and Refresh return early on the null _game.
        /// </summary>
        private void Start()
        {
            try { _library = CardLoader.Load(); }
            catch (Exception error) { Debug.LogException(error); return; }

            _languageCodes = LangLoader.ListCodes();
            string saved = LangLoader.SavedCode();
            // IndexOf gives -1 for a saved code that is not listed, which Math.Max turns into 0,
            // so an unknown saved language falls back to the first listed one.
            _languageIndex = Math.Max(0, Array.IndexOf(_languageCodes, saved));
            LangLoader.Use(_languageCodes[_languageIndex]);

            _config = ProgressionLoader.Load();
            _profile = ProfileStore.Load(_library);
            _commandContext = new CommandContext { Profile = _profile, Library = _library };

            _themeNames = Theme.ListNames();
            // The same -1 to 0 fallback picks the first theme when the saved theme name is not
            // found.
            _themeIndex = Mathf.Max(0, Array.IndexOf(_themeNames, GameOptions.Theme));
            _theme = Theme.Load(_themeNames[_themeIndex]);

            // The order matters: the event system must exist for clicks, BuildUi must make the
            // views before StartDuel's Refresh writes into them, and BuildUi reads _theme, _config
            // and _profile.
            EnsureEventSystem();
            BuildUi();
            StartDuel(keepChat: false);
        }

        // A fresh duel with the current profile.
        private void NewGame()
        {
            StartDuel(keepChat: false);
        }

        /// <summary>
        /// Throws away any running AI coroutine first, so a half-played AI turn cannot go on moving
        /// pieces in the new game; the human always plays the profile's deck against the opponent's
        /// starter deck.
        /// </summary>
        private void StartDuel(bool keepChat)
        {
            StopAllCoroutines();
            _busy = false;
            var human = new PlayerState("@faction.corporations", _profile.BuildDeck());
            var enemy = new PlayerState("@faction.ecologists", DeckBuilder.Starter(_library, Faction.Ecologists));
            _game = new GameState(human, enemy);

            _selectedCard = null; _selectedAttacker = null;
            _previewCard = null; _previewField = null;
            _hoverCard = null; _hoverField = null;
            _message = null;
            // Resetting these before Refresh keeps the last duel's rewards and result panel out of
            // the new one.
            _result = null; _rewardsApplied = false; _showResult = false;

            // A rematch keeps the conversation -- the names are static, so the lines stay true.
            if (!keepChat) _chat.Clear();
            _chat.AddSystem(new Msg("log.new_game"));
            Refresh();
            // If the opponent opens the duel, its turn starts at once; otherwise the human's first
            // Refresh has already run.
            if (_game.ActiveIndex != Human) StartCoroutine(AiTurn());
        }

        // The lab only makes sense for the person holding the profile: it opens once the game
        // is over, or before the first card has been placed. Opening it midway through a duel
        // would either thrash the active game or let you score it for free.
        private bool LabAvailable => _game.GameOver || IsPristine;

        // Nothing of this duel has been played yet -- no move, no card placed this round.
        // Stricter than "round one": it is what makes a lab round-trip here a no-op.
        private bool IsPristine => !_busy && _game.Round == 1
                                   && !_game.Players[Human].FieldCards.Any()
                                   && _game.Players[Human].Graveyard.Count == 0;

        /// <summary>
        /// A locked lab only sets a message; closing any open result first keeps the two panels
        /// from stacking.
        /// </summary>
        private void OpenLab()
        {
            if (!LabAvailable) { _message = new Msg("ui.lab.locked"); Refresh(); return; }
            _showResult = false;
            _lab.Open();
            Refresh();
        }

        // Closing the lab with an untouched duel restarts that duel with the changed deck,
        // keeping the chat.
        private void CloseLab()
        {
            // A restart only happens while the duel is untouched, so a finished or running duel
            // stays on the board when the lab closes.
            _lab.Close();
            if (!_game.GameOver && IsPristine) { StartDuel(keepChat: true); return; }
            Refresh();
        }

        /// <summary>
        /// Called by the lab after each profile change: saved at once, then redrawn so the boxes
        /// show the new euros and diamonds.
        /// </summary>
        private void OnProfileChanged()
        {
            ProfileStore.Save(_profile);
            Refresh();
        }

        /// <summary>
        /// The new profile must also go into the command context, or later chat commands would
        /// still act on the old one; the reset line is added after StartDuel because StartDuel
        /// clears the chat.
        /// </summary>
        private void ResetProfile()
        {
            _profile = ProfileStore.NewProfile(_library);
            _commandContext.Profile = _profile;
            ProfileStore.Save(_profile);
            StartDuel(keepChat: false);
            _chat.AddSystem(new Msg("cmd.reset"));
            Refresh();
        }

        // Rewards are computed once per duel, then shown until "New duel".
        private void ApplyRewards()
        {
            // The flag is set before the payout, so even if Apply fails it is not tried again on
            // every later Refresh.
            _rewardsApplied = true;
            _result = DuelRewards.Apply(_game, Human, _profile, _library, _config, _random);
            ProfileStore.Save(_profile);
            _showResult = true;
            // The chat line gives the euro and XP amounts and the count of new cards, formatted
            // later through the loc.
            _chat.AddSystem(new Msg("log.reward", _result.Euros, _result.Xp, _result.NewCards.Count));
        }

        private void CloseResult() { _showResult = false; Refresh(); }

        // Leaving the result for the lab keeps the finished duel on the board.
        private void OpenLabFromResult() { _showResult = false; OpenLab(); }
        private void NewGameFromResult() { StartDuel(keepChat: false); }

        // Switching the theme rebuilds the whole canvas around the other board sprites; the
        // game state and the chat log survive, so a duel in progress goes on.
        private void NextTheme()
        {
            // Cycles through the listed themes and wraps: with three themes, index 2 goes back to
            // 0. The choice is saved before the rebuild.
            _themeIndex = (_themeIndex + 1) % _themeNames.Length;
            GameOptions.Theme = _themeNames[_themeIndex];
            GameOptions.Save();
            _theme = Theme.Load(_themeNames[_themeIndex]);
            BuildUi();
            Refresh();
        }

        private void NextLanguage()
        {
            // Only the labels change; Refresh rewrites all of them, and RefreshChat redraws the
            // log because Loc.Language no longer matches.
            _languageIndex = (_languageIndex + 1) % _languageCodes.Length;
            LangLoader.Use(_languageCodes[_languageIndex]);
            Refresh();
        }

        private void OnSettings() => _settings.Open();

        private void OnExit() => Application.Quit();

        /// <summary>
        /// A deck card is always previewed, but it is picked only in the human's preparation phase;
        /// clicking the picked card again drops it, and picking a card drops any picked attacker.
        /// </summary>
        private void OnDeckCard(CardInstance card)
        {
            _previewCard = card; _previewField = null;
            if (!HumanTurn || _game.Phase != Phase.Preparation) { _message = new Msg("ui.msg.not_prep"); Refresh(); return; }
            _selectedCard = _selectedCard == card ? null : card;
            _selectedAttacker = null;
            _message = null;
            Refresh();
        }

        /// <summary>
        /// The canvas buttons need an EventSystem; one with an Input System UI module is made only
        /// when the scene has none, so a scene's own stays in use.
        /// </summary>
        private static void EnsureEventSystem()
        {
            if (FindAnyObjectByType<EventSystem>() != null) return;
            var go = new GameObject("EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
        }

        // --- layout ---

        private void BuildUi()
        {
            // Destroying the old canvas removes every view built on it, which is why the slot,
            // strip and chat lists are emptied below before they are filled again.
            if (_canvasObject != null) Destroy(_canvasObject); // a different theme rebuilds the whole table

            _canvasObject = new GameObject("Canvas");
            _canvasObject.transform.SetParent(transform, false);
            var canvas = _canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = _canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All positions below are in 1920x1080 reference pixels; with matchWidthOrHeight at
            // 0.5 the scale follows width and height equally on other aspect ratios.
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            _canvasObject.AddComponent<GraphicRaycaster>();
            _canvasTransform = _canvasObject.transform;
            var root = _canvasTransform;

            _slots.Clear();
            _graveStrips[0].Clear(); _graveStrips[1].Clear();
            // The chat rows died with the old canvas; -1 makes the next RefreshChat draw them all
            // again.
            _chatRows.Clear(); _chatShownVersion = -1;

            var board = Ui.Panel(root, "Board", _theme.Background, 0, 0, 1920, 1080);
            Ui.Skin(board, _theme.Board, _theme.Background);
            Stretch(board.rectTransform);
            board.raycastTarget = false; // the queue boards are art; their grids below take the clicks

            // Both side lanes are built before the rows, so the slots come later in the sibling
            // order and are drawn over the board and boxes.
            BuildSide(1, true);
            BuildSide(0, false);

            // The enemy's queue on top, its back row at the top edge.
            BuildRow(1, Row.Back, RowY(1, Row.Back));
            BuildRow(1, Row.Middle, RowY(1, Row.Middle));
            BuildRow(1, Row.Front, RowY(1, Row.Front));

            // My queue below the divider, its back row at the bottom edge.
            BuildRow(0, Row.Front, RowY(0, Row.Front));
            BuildRow(0, Row.Middle, RowY(0, Row.Middle));
            BuildRow(0, Row.Back, RowY(0, Row.Back));

            // The strip between the two queues, 514 to 522: the enemy's front row ends at 346 +
            // 160 = 506 and mine starts at DeckTop 534.
            Image root_divider = Ui.Panel(root, "Divider", _theme.Divider, BoardX, 514, 1222, 8);
            root_divider.raycastTarget = false;

            _statusText = Ui.Label(root, "Status", 22, TextAnchor.UpperLeft,
                                   _theme.TextColor, 20f, 14f, 320f, 70f);
            // The Next button's image and label are kept because Refresh recolours it and changes
            // its text to fit the phase.
            Ui.MakeThemedButton(root, "Next", "", 22, _theme.ButtonOn, 20f, 92f, 320f, 58f, OnNext, _theme,
                                out Image nextBg, out Text nextLabel);
            _nextBg = nextBg; _nextLabel = nextLabel;
            _messageText = Ui.Label(root, "Message", 18, TextAnchor.UpperLeft,
                                    new Color(1f, 0.92f, 0.6f), 20f, 158f, 320f, 96f);

            // The conversation below the message -- a ScrollRect so a long game scrolls; an
            // InputField at its foot takes typed lines and commands.
            _chatScroll = Ui.ScrollList(root, "Chat", new Color(0, 0, 0, 0.28f),
                                        20f, 262f, 320f, 716f, out RectTransform chatContent);
            _chatContent = chatContent;
            _chatInput = Ui.MakeInput(root, "ChatInput", 17, 20f, 986f, 240f, 44f, out Text placeholder);
            _chatPlaceholder = placeholder;
            // Enter in the field and the Send button end up in the same SubmitChat.
            _chatInput.onEndEdit.AddListener(OnChatEndEdit);
            Ui.MakeThemedButton(root, "Send", "", 17, _theme.ButtonOn, 266f, 986f, 74f, 44f, SubmitChat, _theme,
                                out _, out Text sendLabel);
            _sendLabel = sendLabel;

            Ui.MakeThemedButton(root, "Theme", "", 18, _theme.ButtonOff, 1600f, 14f, 145f, 52f, NextTheme, _theme,
                                out _, out Text themeLabel);
            _themeLabel = themeLabel;
            Ui.MakeThemedButton(root, "Language", "", 18, _theme.ButtonOff, 1755f, 14f, 145f, 52f, NextLanguage, _theme,
                                out _, out Text languageLabel);
            _languageLabel = languageLabel;
            Ui.MakeThemedButton(root, "NewGame", "", 18, _theme.ButtonOff, 1600f, 74f, 145f, 52f, NewGame, _theme,
                                out _, out Text newGameLabel);
            _newGameLabel = newGameLabel;
            Ui.MakeThemedButton(root, "Settings", "", 18, _theme.ButtonOff, 1755f, 74f, 145f, 52f, OnSettings, _theme,
                                out _, out Text settingsLabel);
            _settingsLabel = settingsLabel;
            Ui.MakeThemedButton(root, "Lab", "", 18, new Color(0.55f, 0.35f, 0.1f), 1600f, 134f, 145f, 52f, OpenLab, _theme,
                                out _, out Text labLabel);
            _labLabel = labLabel;
            Ui.MakeThemedButton(root, "Exit", "", 18, _theme.ButtonOff, 1755f, 134f, 145f, 52f, OnExit, _theme,
                                out _, out Text exitLabel);
            _exitLabel = exitLabel;

            _detailText = Ui.Label(root, "Detail", 17, TextAnchor.LowerLeft, _theme.MutedText,
                                   1600f, 300f, 300f, 320f);
            // The large card preview in the right column, under the detail text; it stays hidden
            // until a card is hovered or clicked.
            _preview = CardFace.Create(root, "Preview", 1608f, 636f, 284f, 420f, true, false, _theme);
            _preview.Root.gameObject.SetActive(false);

            // The lab reads the profile through a delegate, so it sees the new object after
            // ResetProfile replaces _profile.
            _lab = new LabView(root, _theme, _config, () => _profile, OnProfileChanged, CloseLab);
            _settings = new SettingsView(root, _theme, Refresh);

            // The result window is built hidden; Refresh shows it only after game over, while it
            // is wanted and while the lab is closed.
            _resultPanel = Ui.Panel(root, "Result", new Color(0.02f, 0.03f, 0.05f, 0.94f), 611, 250, 720, 540);
            _resultTitle = Ui.Label(_resultPanel.transform, "Title", 56, TextAnchor.MiddleCenter,
                                    Color.white, 0f, 16f, 720f, 90f);
            _resultTitle.fontStyle = FontStyle.Bold;
            _resultBody = Ui.Label(_resultPanel.transform, "Body", 23, TextAnchor.UpperLeft,
                                   _theme.TextColor, 36f, 124f, 648f, 290f);
            Ui.MakeThemedButton(_resultPanel.transform, "Lab", "", 21, new Color(0.55f, 0.35f, 0.1f),
                                30f, 450f, 210f, 64f, OpenLabFromResult, _theme, out _, out _resultLabLabel);
            Ui.MakeThemedButton(_resultPanel.transform, "NewGame", "", 21, _theme.ButtonOn,
                                255f, 450f, 210f, 64f, NewGameFromResult, _theme, out _, out _resultNewLabel);
            Ui.MakeThemedButton(_resultPanel.transform, "Close", "", 21, _theme.ButtonOff,
                                480f, 450f, 210f, 64f, CloseResult, _theme, out _, out _resultCloseLabel);
            _resultPanel.gameObject.SetActive(false);

            // The attack arrow covers the whole canvas so its local coordinates span the screen;
            // it takes no raycasts, so clicks reach the slots under it.
            var arrowObj = new GameObject("Arrow");
            arrowObj.transform.SetParent(root, false);
            _arrowRect = arrowObj.AddComponent<RectTransform>();
            Stretch(_arrowRect);
            _arrow = arrowObj.AddComponent<ArrowGraphic>();
            _arrow.color = new Color(1f, 0.55f, 0.1f, 0.9f);
            _arrow.raycastTarget = false;
            arrowObj.SetActive(false);
        }

        /// <summary>
        /// Fills the parent exactly: anchors at the corners and zero offsets.
        /// </summary>
        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        // Top y of a row on the 1920x1080 canvas: the enemy's queue from the top edge down,
        // mine from below the divider, front rows nearest the middle.
        private static float RowY(int player, Row row)
        {
            // Human rows, front to back: 534, 702 and 870, so the back row ends at 1030.
            if (player == 0)
                return row switch
                {
                    Row.Front => DeckTop,
                    Row.Middle => DeckTop + SlotH + Gap,
                    _ => DeckTop + 2*(SlotH + Gap)
                };
            // Enemy rows, back to front: 10, 178 and 346, so its front row ends at 506, just above
            // the divider.
            return row switch
            {
                Row.Back => 10f,
                Row.Middle => 10f + SlotH + Gap,
                _ => 10f + 2*(SlotH + Gap)
            };
        }

        /// <summary>
        /// Builds the five slots of one row left to right with that row's colour and art; their
        /// order in _slots follows the BuildRow calls in BuildUi.
        /// </summary>
        private void BuildRow(int player, Row row, float y)
        {
            Color bg = row == Row.Back ? _theme.SlotBack : row == Row.Middle ? _theme.SlotMiddle : _theme.SlotFront;
            Sprite art = row == Row.Back ? _theme.SlotBackImage : row == Row.Middle ? _theme.SlotMiddleImage : _theme.SlotFrontImage;
            for (int i = 0; i < 5; i++)
            {
                var slot = new SlotView { Player = player, Row = row, Index = i };
                var captured = slot;
                float x = GridX + i * (SlotW + Gap);
                // Each click handler holds its own slot view, so OnSlot knows which player, row
                // and index was hit.
                Ui.MakeButton(_canvasTransform, "Slot", "", 12, bg, x, y, SlotW, SlotH, () => OnSlot(captured),
                              out Image button, out Text hint);
                Ui.Skin(button, art, bg);
                slot.Bg = button;
                slot.Hint = hint; hint.color = _theme.MutedText;

                if (_theme.SlotFrame != null)
                {
                    // The optional nine-sliced frame is a child of the slot button and does not
                    // catch clicks, so the click still reaches the button.
                    var frame = Ui.Panel(button.transform, "SlotFrame", new Color(bg.r, bg.g, bg.b, 1), 0, 0, SlotW, SlotH);
                    frame.raycastTarget = false;
                    Ui.Slice(frame, _theme.SlotFrame, SlotW, SlotH, 0f);
                }

                // The card face is inset by 4px so the slot's frame shows around it; it stays
                // hidden until RefreshSlot finds a card there.
                slot.Face = CardFace.Create(button.transform, "Card", 0, 0, SlotW - 4, SlotH - 4, false, true, _theme);
                slot.Face.Root.gameObject.SetActive(false);
                // Added after the face so the target and selection tint covers the card; it starts
                // fully clear.
                slot.Highlight = Ui.Panel(button.transform, "Highlight", new Color(0,0,0,0), 0, 0, SlotW, SlotH);
                slot.Highlight.raycastTarget = false;

                var hover = button.gameObject.AddComponent<Hover>();
                // Hover only previews when the slot holds a card at that moment, read from Current
                // as set by the last RefreshSlot.
                hover.Entered = () => { if (captured.Current != null) SetHover(captured.Current.Card, captured.Current); };
                hover.Exited = ClearHover;

                _slots.Add(slot);
            }
        }

        // One player's lane of boxes left of the queues: station, life and bot boxes in the
        // first column, field card and graveyard in the second, the deck in the third -- and
        // for my own side the deck view inside it. The enemy's lane is mirrored top to bottom.
        private void BuildSide(int player, bool top)
        {
            // With top true the boxes run downward from y 10 (enemy); with top false they run
            // upward from the bottom edge (human). For the human the station box is at 930 to
            // 1030, life at 812 to 922 and bots at 534 to 804.
            float stationY = top ? 10f : 930f, lifeY = top ? 118f : 812f, botsY = top ? 236f : DeckTop;
            float fieldY = top ? 10f : 840f, graveY = top ? 210f : DeckTop, deckY = top ? 10f : DeckTop;
            int p = player;
            // p is copied so each lambda below keeps this player's index.
            _stationBox[p] = MakeBox("Stations", _theme.StatsBox, BoardX, stationY, 110, 100, false, () => BoxInfo("ui.info.stations"));
            _lifeBox[p] = MakeBox("Life", _theme.GraveBox, BoardX, lifeY, 110, 110, false, () => OnLife(p));
            _botsBox[p] = MakeBox("Bots", _theme.BotsBox, BoardX, botsY, 110, 270, false, () => BoxInfo("ui.info.bots"));
            _fieldBox[p] = MakeBox("FieldCard", _theme.FieldBox, ColField, fieldY, 110, 190, false, () => BoxInfo("ui.info.field"));
            // The graveyard box has no click of its own; its strips, laid on top by UpdateStrips,
            // take the clicks.
            _graveBox[p] = MakeBox("Graveyard", _theme.GraveBox, ColField, graveY, 110, GraveHeight, true, null, labelHeight: 82);
            // Only the human's deck box is laid out like a strips box with its label at the top,
            // as the deck view fills the rest of it.
            _deckBox[p] = MakeBox("Deck", _theme.DeckBox, ColDeck, deckY, 340, 496, p == Human, null);
            // The deck view sits 4px in from the deck box's left edge and 56px below its top,
            // under the label; its hover and click send cards to the shared preview.
            if (p == Human) _deckView = new DeckView(_canvasTransform, _theme, 604, 590f, 332, 436f, OnDeckCard, card => SetHover(card, null), ClearHover, card => ViewModel(card, null));
        }

        /// <summary>
        /// Makes one clickable info box; stripsBox moves the label to the top band of labelHeight,
        /// pushed down by 14px when the theme draws a frame, so the area below is free for strips
        /// or the deck view.
        /// </summary>
        private BoxView MakeBox(string name, Color color, float x, float y, float w, float h, bool stripsBox,
                                Action click, float labelHeight = 50f)
        {
            Ui.MakeButton(_canvasTransform, name, "", 18, color, x, y, w, h, click, out Image bg, out Text label);
            Ui.Skin(bg, _theme.BoxImage, color);
            label.color = _theme.TextColor;
            if (stripsBox)
            {
                label.alignment = TextAnchor.UpperCenter;
                float framePad = _theme.BoxFrame != null ? 14f : 0f;
                Ui.Rect(label.gameObject, 3, 3 + framePad, w - 6, labelHeight - framePad);
            }
            // Box labels shrink to fit a long number, down to 10px.
            Ui.BestFit(label, 10);

            // The theme's drawn border, nine-sliced over the whole box and put first so it
            // sits behind the label.
            if (_theme.BoxFrame != null)
            {
                // The frame colour is the box colour made opaque, then blended halfway to white.
                var frame = Ui.Panel(bg.transform, "BoxFrame",
                                     Color.Lerp(new Color(color.r, color.g, color.b, 1), Color.white, 0.5f),
                                     0, 0, w, h);
                frame.raycastTarget = false;
                Ui.Slice(frame, _theme.BoxFrame, w, h, 14f);
                frame.transform.SetSiblingIndex(0);
            }

            // A highlight on top of the box art, used to mark the box as a target.
            var highlight = Ui.Panel(bg.transform, "Highlight", new Color(0, 0, 0, 0), 0, 0, w, h);
            highlight.raycastTarget = false;
            return new BoxView { Bg = bg, Label = label, BaseColor = color, Highlight = highlight };
        }

        private void BoxInfo(string key)
        {
            _message = new Msg(key); Refresh();
        }

        /// <summary>
        /// On the enemy's life box in the human's battle phase with an attacker picked, the click
        /// is a direct attack; any other click only shows life info.
        /// </summary>
        private void OnLife(int player)
        {
            if (player != Human && HumanTurn && _game.Phase == Phase.Battle && _selectedAttacker != null)
            {
                DoAttack(null); // battle: an attacker attacks this player directly
                Refresh();
                return;
            }
            _message = new Msg(player == Human ? "ui.info.life_you" : "ui.info.life_enemy");
            Refresh();
        }

        // A tap on a graveyard strip: preview the card, damage numbers and all.
        // Graves show no target highlights -- there is nothing to attack there.
        private void OnStrip(StripView strip)
        {
            _previewCard = strip.Card;
            _previewField = null;
            Refresh();
        }

        /// <summary>
        /// Any card clicked on either side goes into the preview first, even out of turn; only then
        /// does the phase decide what the click does, and only on the human's turn.
        /// </summary>
        private void OnSlot(SlotView slot)
        {
            var fieldCard = _game.Players[slot.Player].SlotAt(slot.Row, slot.Index);
            if (fieldCard != null) { _previewCard = fieldCard.Card; _previewField = fieldCard; }
            if (HumanTurn)
            switch (_game.Phase)
            {
                case Phase.Preparation: SlotInPreparation(slot, fieldCard); break;
                case Phase.Battle: SlotInBattle(slot, fieldCard); break;
                default: SlotInEnd(slot, fieldCard); break;
            }
            Refresh();
        }

        /// <summary>
        /// Checks go from cheap to costly: an occupied slot, the enemy's side, no card picked,
        /// wrong row for the card's type, then the game's own rule check, whose message is shown as
        /// is.
        /// </summary>
        private void SlotInPreparation(SlotView slot, FieldCard fieldCard)
        {
            if (fieldCard != null) return; // the card on this slot is shown, not replaced
            if (slot.Player != Human) { _message = new Msg("ui.msg.only_your_side"); return; }
            if (_selectedCard == null) { _message = new Msg("ui.msg.pick_card_first"); return; }
            if (GameState.RowFor(_selectedCard.Definition.Type) != slot.Row)
            {
                _message = new Msg("ui.msg.wrong_row");
                return;
            }
            if (_game.ValidatePlace(_selectedCard, slot.Index) is { } blocked)
            {
                _message = blocked;
                return;
            }

            // After the placement the new field card is previewed, the stale hover is dropped and
            // the pick is cleared, so the next placement needs a new pick.
            var placed = _game.PlaceCard(_selectedCard, slot.Index);
            _chat.AddSystem(new Msg("log.place", _selectedCard.Definition));
            _previewCard = placed.Card;
            _previewField = placed;
            _hoverCard = null; _hoverField = null;
            _selectedCard = null;
            _message = null;
        }

        /// <summary>
        /// A click on one's own card picks, or with a second click drops, an attacker; back row,
        /// defense position and having attacked already are refused with their own messages. A
        /// click on an enemy card attacks it with the picked attacker.
        /// </summary>
        private void SlotInBattle(SlotView slot, FieldCard fieldCard)
        {
            if (fieldCard == null) return;
            if (slot.Player == Human)
            {
                if (fieldCard == _selectedAttacker) { _selectedAttacker = null; _message = null; return; }
                if (fieldCard.Row == Row.Back) { _message = new Msg("ui.msg.cant_attack_back"); return; }
                if (fieldCard.Position != Position.Attack) { _message = new Msg("ui.msg.in_defense"); return; }
                if (fieldCard.HasAttacked) { _message = new Msg("ui.msg.already_attacked"); return; }
                _selectedAttacker = fieldCard;
                _message = new Msg("ui.msg.arrow_hint");
                return;
            }

            if (_selectedAttacker == null) { _message = new Msg("ui.msg.pick_attacker"); return; }
            DoAttack(fieldCard);
        }

        /// <summary>
        /// In the end phase a click on one's own card flips its position if the game allows it, and
        /// the log names the new position.
        /// </summary>
        private void SlotInEnd(SlotView slot, FieldCard fieldCard)
        {
            if (fieldCard == null || slot.Player != Human) return;
            if (_game.ValidateChangePosition(fieldCard) is { } blocked) { _message = blocked; return; }
            _game.ChangePosition(fieldCard);
            _chat.AddSystem(new Msg("log.pos_change", fieldCard.Card.Definition,
                        fieldCard.Position == Position.Attack ? "@pos.attack_word" : "@pos.defense_word"));
            _message = null;
        }

        // The player aborts a pick that has not been played yet: the selected attacker (the arrow
        // disappears) or the selected hand card.
        private void CancelSelection()
        {
            if (_selectedAttacker == null && _selectedCard == null) return;
            _selectedAttacker = null; _selectedCard = null; _message = null;
            Refresh();
        }

        /// <summary>
        /// The game validates the attack first; a refusal only sets the message and keeps the
        /// attacker picked, so another target can be tried.
        /// </summary>
        private void DoAttack(FieldCard target)
        {
            FieldCard attacker = _selectedAttacker;
            if (_game.ValidateAttack(attacker, target) is { } blocked) { _message = blocked; return; }

            // Both definitions are read before Attack runs, so the log line names the cards as
            // they were when the attack began.
            CardDefinition before = attacker.Card.Definition;
            CardDefinition targetBefore = target?.Card.Definition;
            CombatResult result = _game.Attack(attacker, target);

            // A direct hit on the player is its own line; a fight is described by its outcome.
            Msg line = target == null
                ? new Msg("log.attack_life", before, result.DamageToDefenderPlayer)
                : DescribeResult(before, targetBefore, result);
            _chat.AddSystem(line);
            // The game's queued events follow the attack line in the log.
            LogEvents();
            _message = line;
            _selectedAttacker = null;
        }

        /// <summary>
        /// Picks a log line from the combat outcome: a destroyed target mentions damage to the
        /// defending player only when it is above zero, and the fallback case mentions damage to
        /// the attacker's side only when it is above zero.
        /// </summary>
        private static Msg DescribeResult(CardDefinition attacker, CardDefinition target, CombatResult r) => r.Outcome switch
        {
            CombatOutcome.TargetDestroyed => r.DamageToDefenderPlayer > 0
                ? new Msg("log.result.destroyed_dmg", attacker, target, r.DamageToDefenderPlayer)
                : new Msg("log.result.destroyed", attacker, target),
            CombatOutcome.AttackerDestroyed => new Msg("log.result.lost", attacker, target, r.DamageToAttackerPlayer),
            CombatOutcome.BothDestroyed => new Msg("log.result.both", attacker, target),
            _ => r.DamageToAttackerPlayer > 0
                ? new Msg("log.result.holds", target, r.DamageToAttackerPlayer)
                : new Msg("log.result.nothing", attacker, target)
        };

        /// <summary>
        /// Picks are cleared before the phase moves on so no highlight or arrow carries over; when
        /// the turn passes to the opponent its coroutine starts here.
        /// </summary>
        private void OnNext()
        {
            if (!HumanTurn) return;
            _selectedCard = null; _selectedAttacker = null; _message = null;
            _game.NextPhase();
            if (!_game.GameOver && _game.ActiveIndex != Human) StartCoroutine(AiTurn());
            Refresh();
        }

        // onEndEdit also fires when the field loses focus; only Enter sends.
        private void OnChatEndEdit(string text)
        {
            var keyboard = Keyboard.current;
            if (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
                SubmitChat();
        }

        /// <summary>
        /// The field is emptied before the checks so even a blank line clears it. Clear and reset
        /// are not echoed; any other command is echoed, answered by a system line, and the profile
        /// is saved afterwards.
        /// </summary>
        private void SubmitChat()
        {
            string text = _chatInput.text.Trim();
            _chatInput.text = "";
            if (text.Length == 0) return;

            if (Commands.IsClear(text))
            {
                _chat.Clear();
                _chat.AddSystem(new Msg("cmd.cleared"));
            }
            else if (Commands.IsReset(text)) ResetProfile();
            else if (Commands.IsCommand(text))
            {
                _chat.AddPlayer(Human, text);
                _chat.AddSystem(Commands.Execute(_game, Human, text, _commandContext));
                ProfileStore.Save(_profile);
            }
            else _chat.AddPlayer(Human, text);
            Refresh();
            // Puts the focus back in the field after sending, so typing can go on.
            _chatInput.ActivateInputField();
        }

        // --- rendering ---

        // The conversation as one label per entry (a '> ' prefix marks the engine's own lines).
        // Rebuilt only when its content or the language changed, and shown newest-last; a log
        // that was left scrolled up keeps its place while new lines land.
        private void RefreshChat()
        {
            if (_chatScroll == null) return;
            if (_chatShownVersion == _chat.Version && _chatShownLanguage == Loc.Language) return;

            // The log follows new lines only on its first draw or when it was already within 2% of
            // the bottom (0 is the bottom in a ScrollRect).
            bool followBottom = _chatShownVersion < 0 || _chatScroll.verticalNormalizedPosition <= 0.02f;

            var entries = _chat.Entries;
            // Rows are pooled: missing ones are added and extra ones destroyed from the end, so a
            // cleared chat shrinks the list.
            while (_chatRows.Count < entries.Count)
                _chatRows.Add(Ui.ListRow(_chatContent, 15, _theme.MutedText));
            while (_chatRows.Count > entries.Count)
            {
                Destroy(_chatRows[_chatRows.Count - 1].gameObject);
                _chatRows.RemoveAt(_chatRows.Count - 1);
            }
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                // The engine's own lines go through the loc; a player's typed text is shown verbatim after their name.
                if (entry.Kind == ChatKind.System) { _chatRows[i].text = "> " + Loc.Format(entry.Message); _chatRows[i].color = _theme.MutedText; continue; }

                // A player's name is a loc key such as "@faction.corporations" and is resolved in
                // the current language each time the log is redrawn.
                string sender = Loc.Resolve(_game.Players[entry.Player].Name);
                _chatRows[i].text = Loc.T("chat.player", sender, entry.Text);
                _chatRows[i].color = _theme.TextColor;
            }
            _chatShownVersion = _chat.Version;
            _chatShownLanguage = Loc.Language;

            // The content size is rebuilt now so that setting the scroll position below acts on
            // the new height and not on last frame's.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_chatContent);
            if (followBottom) _chatScroll.verticalNormalizedPosition = 0f;
        }

        // Escape closes an open window first; otherwise Escape or a right click drops the pick.
        // While an attacker is picked, the arrow follows the mouse.
        private void Update()
        {
            // Update can run before Start has built anything, or after a failed load; both leave
            // these null.
            if (_game == null || _arrow == null) return;
            var mouse = Mouse.current;
            var keyboard = Keyboard.current;

            // An open settings window answers Escape first -- nothing behind it was touched yet.
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame && _settings is { IsOpen: true })
            { _settings.Close(); return; }
            // An open lab answers Escape by closing its zoom first, then the lab itself.
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame && _lab is { IsOpen: true })
            { if (!_lab.CloseZoom()) CloseLab(); return; }

            // A right click or Escape drops the current pick.
            if (mouse != null && mouse.rightButton.wasPressedThisFrame || keyboard != null && keyboard.escapeKey.wasPressedThisFrame) CancelSelection();

            // The arrow shows only while an attacker is picked on the human's turn and that card
            // is still in a slot.
            bool show = false;
            if (mouse != null && _selectedAttacker != null && HumanTurn)
            {
                SlotView origin = _slots.FirstOrDefault(s => s.Current == _selectedAttacker);
                if (origin != null)
                {
                    var originRect = origin.Bg.rectTransform;
                    // The slot centre is moved from slot space to world space and then into the
                    // arrow's own space, where the mouse point is also taken; a null camera fits
                    // the screen-space overlay canvas.
                    Vector3 worldOrigin = originRect.TransformPoint(originRect.rect.center);
                    var from = (Vector2)_arrowRect.InverseTransformPoint(worldOrigin);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        _arrowRect, mouse.position.ReadValue(), null, out var to);
                    _arrow.Set(from, to);
                    show = true;
                }
            }
            // SetActive is called only when visibility really changes.
            if (_arrow.gameObject.activeSelf != show) _arrow.gameObject.SetActive(show);
            if (show) _arrow.transform.SetAsLastSibling(); // drawn over the board
        }

        /// <summary>
        /// Waits 0.7s after locking input, then lets the AI play, one shown step every 0.6s. The
        /// outer loop starts PlayTurn again while it is still the opponent's turn, at most four
        /// times, so a turn that does not hand back control cannot loop forever.
        /// </summary>
        private IEnumerator AiTurn()
        {
            _busy = true;
            Refresh();
            yield return new WaitForSeconds(0.7f);

            int guard = 0;
            while (!_game.GameOver && _game.ActiveIndex != Human && guard++ < 4)
            {
                // Each step of the AI's turn is shown as it happens, with a pause between steps.
                var steps = SimpleAi.PlayTurn(_game).GetEnumerator();
                while (true)
                {
                    // The enumerator is advanced through NextStep because C# does not allow yield
                    // return inside a try block that has a catch; an AI error is logged and ends
                    // that pass.
                    bool keep = NextStep(steps, out Msg line);
                    if (!keep)
                        break;
                    // A step may yield null to be shown without a log line of its own.
                    if (line != null)
                        _chat.AddSystem(line);
                    LogEvents();
                    Refresh();
                    yield return new WaitForSeconds(0.6f);
                }
            }

            // Input is unlocked only after all passes; on game over the message is cleared so the
            // hint shows instead.
            _busy = false;
            _message = _game.GameOver ? null : new Msg("ui.msg.your_turn");
            Refresh();
        }

        /// <summary>
        /// Returns false at the end of the steps or on an exception, so the caller treats a failing
        /// step like the end of the turn.
        /// </summary>
        private static bool NextStep(IEnumerator<Msg> steps, out Msg line)
        {
            line = null;
            try
            {
                if (!steps.MoveNext()) return false;
                line = steps.Current;
                return true;
            }
            catch (Exception error)
            {
                Debug.LogException(error);
                return false;
            }
        }

        /// <summary>
        /// Moves the game's queued event lines into the chat; it is called after each attack and
        /// each AI step, so the events follow the action that caused them.
        /// </summary>
        private void LogEvents()
        {
            foreach (var line in _game.TakeEvents())
                _chat.AddSystem(line);
        }

        /// <summary>
        /// Hover only redraws the preview, not the whole board, since it fires on every pointer
        /// enter and exit.
        /// </summary>
        private void SetHover(CardInstance card, FieldCard field)
        {
            _hoverCard = card;
            _hoverField = field;
            RefreshPreview();
        }

        private void ClearHover()
        {
            _hoverCard = null;
            _hoverField = null;
            RefreshPreview();
        }

        /// <summary>
        /// The one redraw of the screen. Rewards are paid here the first time the game is seen as
        /// over, so every path that ends a duel pays before the result panel is shown in the same
        /// pass.
        /// </summary>
        private void Refresh()
        {
            if (_game == null) return;
            if (_game.GameOver && !_rewardsApplied) ApplyRewards();

            foreach (var slot in _slots) RefreshSlot(slot);
            RefreshStrips();
            _settings.Refresh();
            for (int p = 0; p < 2; p++) RefreshBoxes(p);

            string who = Loc.Resolve(_game.Active.Name);
            string turn = _game.GameOver ? Loc.T("ui.game_over")
                        : Loc.T(_game.ActiveIndex == Human ? "ui.turn.you" : "ui.turn.ai", who);
            // The phase enum name in lower case builds the loc key, for example Battle becomes
            // "phase.battle".
            _statusText.text = Loc.T("ui.status", _game.Round, Loc.T("phase." + _game.Phase.ToString().ToLowerInvariant()), turn);

            _nextBg.color = HumanTurn ? _theme.ButtonOn : _theme.ButtonOff;
            // On the human's turn the Next label names what the press will do; otherwise it says
            // the game is over or that the AI is playing.
            _nextLabel.text = HumanTurn ? NextLabel() : Loc.T(_game.GameOver ? "ui.next.over" : "ui.next.ai_turn");

            _themeLabel.text = Loc.T("ui.menu.theme", Loc.T("theme." + _theme.Folder));
            _languageLabel.text = Loc.T("ui.menu.language", Loc.T("lang." + Loc.Language));
            _newGameLabel.text = Loc.T("ui.menu.new_game");
            _settingsLabel.text = Loc.T("ui.menu.settings");
            _exitLabel.text = Loc.T("ui.menu.exit");
            _labLabel.text = Loc.T("ui.menu.lab");
            _resultLabLabel.text = Loc.T("ui.result.lab");
            _resultNewLabel.text = Loc.T("ui.result.new_game");
            _resultCloseLabel.text = Loc.T("ui.result.close");
            _sendLabel.text = Loc.T("chat.send");
            _chatPlaceholder.text = Loc.T("chat.placeholder");
            // Theme and language names vary in length, so their labels shrink to fit.
            Ui.BestFit(_themeLabel, 11);
            Ui.BestFit(_languageLabel, 11);
            RefreshPreview();

            // A pending message wins; without one the message label shows the hint for the current
            // phase.
            _messageText.text = _message != null ? Loc.Format(_message) : Hint();

            RefreshChat();

            // The lab hides the result panel without clearing _showResult, so the panel can come
            // back after the lab is closed.
            bool showResult = _game.GameOver && _showResult && _result != null && !_lab.IsOpen;
            _resultPanel.gameObject.SetActive(showResult);
            if (showResult) FillResult();

            _lab.Refresh();
        }

        private void FillResult()
        {
            // Winner 0 is a win and winner 1 is a loss; any other value is shown as a draw, in the
            // same red as a loss.
            _resultTitle.text = Loc.T(_game.WinnerIndex == Human ? "ui.over.win"
                                    : _game.WinnerIndex == 1 ? "ui.over.lose" : "ui.over.draw");
            _resultTitle.color = _game.WinnerIndex == Human
                ? new Color(0.5f, 1f, 0.5f) : new Color(1f, 0.5f, 0.5f);
            DuelResult r = _result;
            // The XP line says so when no card got XP, the strengths are rounded to one decimal,
            // and the new-cards line is empty when there are none, so the filter below drops it.
            var lines = new List<string>
            {
                Loc.T("ui.result.euros", r.Euros, r.EurosTotal),
                r.XpCards.Count > 0 ? Loc.T("ui.result.xp", r.Xp, r.XpCards.Count) : Loc.T("ui.result.xp_none"),
                Loc.T("ui.result.strength", Math.Round(r.MyStrength, 1), Math.Round(r.OpponentStrength, 1)),
                r.NewCards.Count > 0 ? Loc.T("ui.result.cards", string.Join(", ", from c in r.NewCards select Loc.CardName(c))) : ""
            };
            _resultBody.text = string.Join("\n\n", lines.Where(l => l.Length > 0));
        }

        /// <summary>
        /// The station box shows the count out of 5, and the human's bots box also shows the
        /// profile's euros and diamonds. The deck count is only the cards the player may still use,
        /// checked through IsAvailable.
        /// </summary>
        private void RefreshBoxes(int p)
        {
            PlayerState player = _game.Players[p];
            bool active = !_game.GameOver && _game.ActiveIndex == p;
            string who = Loc.T(p == Human ? "ui.who.you" : "ui.who.ai");
            _stationBox[p].Label.text = Loc.T("ui.box.stations", player.StationCount, 5);
            _lifeBox[p].Label.text = Loc.T("ui.box.life", who, player.Life);
            _botsBox[p].Label.text = Loc.T("ui.box.bots", player.Bots, player.BotIncome, _game.Round);
            if (p == Human)
                _botsBox[p].Label.text += "\n\n" + Loc.T("ui.box.euros", _profile.Euros) + "\n\n" +
                    Loc.T("ui.box.diamonds", _profile.Diamonds);
            _fieldBox[p].Label.text = Loc.T("ui.box.field");
            _graveBox[p].Label.text = Loc.T("ui.box.grave", player.Graveyard.Count);
            int availableCards = player.Deck.Count(c => player.IsAvailable(c));
            _deckBox[p].Label.text = Loc.T(p == Human ? "ui.box.deck_you" : "ui.box.deck_ai",
                availableCards);

            Brighten(_botsBox[p], active);
            Brighten(_lifeBox[p], active);
            Color lifeColor = Color.clear;
            // The enemy's life box is tinted only when the picked attacker could hit the player
            // directly, which is checked with a null target.
            if (p != Human && HumanTurn && _game.Phase == Phase.Battle &&
                _selectedAttacker != null && _game.ValidateAttack(_selectedAttacker, null) == null)
                lifeColor = _theme.Target; // the selected card's direct attack target
            _lifeBox[p].Highlight.color = lifeColor;
        }

        // The active player's boxes are lit: a box image is dimmed while idle, a plain colour
        // is brightened while active.
        private void Brighten(BoxView box, bool on)
        {
            // With box art the idle box is tinted to 80% grey and the active one is left untinted;
            // a plain colour is multiplied by 1.35 and capped at 1, so 0.6 becomes 0.81 and 0.8
            // becomes 1.
            if (_theme.BoxImage != null) { box.Bg.color = on ? Color.white : new Color(0.8f, 0.8f, 0.8f, 1); return; }
            var c = box.BaseColor;
            box.Bg.color = on ? new Color(Mathf.Min(1f, c.r*1.35f), Mathf.Min(1f, c.g*1.35f), Mathf.Min(1f, c.b*1.35f), c.a) : c;
        }

        private void RefreshSlot(SlotView slot)
        {
            // Current is updated on every redraw, so hover and the arrow use the card in the slot
            // now.
            FieldCard card = _game.Players[slot.Player].SlotAt(slot.Row, slot.Index);
            slot.Current = card;
            Color overlay = new Color(0, 0, 0, 0);
            // Only defense cards outside the back row are turned on their side; back-row cards
            // stay upright in either position.
            bool vertical = card?.Position == Position.Defense && card.Row != Row.Back;

            if (card == null)
            {
                slot.Face.Root.gameObject.SetActive(false);
                slot.Hint.text = slot.Player == Human ? RowHint(slot.Row) : "";
                // An empty slot of the human is marked as a place target only when placing the
                // picked card there would pass the same checks as SlotInPreparation.
                if (HumanTurn && _game.Phase == Phase.Preparation && slot.Player == Human
                    && _selectedCard != null && GameState.RowFor(_selectedCard.Definition.Type) == slot.Row
                    && _game.ValidatePlace(_selectedCard, slot.Index) == null)
                    overlay = _theme.Place;
                slot.Highlight.color = overlay;
                return;
            }
            slot.Hint.text = "";
            slot.Face.Root.gameObject.SetActive(true);
            slot.Face.Show(ViewModel(card.Card, card));

            // A defense card lies on its side, shrunk to fit the slot.
            if (vertical)
            {
                // 118/160 = 0.7375: after turning by 90 degrees, the face's 156px height becomes
                // about 115px wide, which fits the 118px slot.
                const float DefenseScale = SlotW / SlotH;
                slot.Face.Root.localRotation = Quaternion.Euler(0, 0, 90);
                slot.Face.Root.localScale = new Vector3(DefenseScale, DefenseScale, 1);
            }
            else { slot.Face.Root.localRotation = Quaternion.identity; slot.Face.Root.localScale = Vector3.one; }

            // The picked attacker is marked as selected; enemy cards it may attack now are marked
            // as targets, and all others are left clear.
            if (card == _selectedAttacker) overlay = _theme.Selected;
            else if (_selectedAttacker != null && slot.Player != Human && HumanTurn
                     && _game.ValidateAttack(_selectedAttacker, card) == null) overlay = _theme.Target;
            slot.Highlight.color = overlay;
        }

        // The deck view, and inside each graveyard box one strip per dead card in the card's
        // own colour; the strips squeeze together as the grave fills. A strip opens its card
        // in the preview with its full damage breakdown.
        private void RefreshStrips()
        {
            PlayerState human = _game.Players[Human];
            // The deck view gets only the human's available cards, in deck order, with the pick
            // and the saved layout and face options.
            var hand = human.Deck.Where(c => human.IsAvailable(c)).ToList();
            _deckView.Refresh(hand, _selectedCard, GameOptions.Layout, GameOptions.DeckFaces);
            for (int p = 0; p < 2; p++)
            {
                // Enemy graves start at 210 and the human's at DeckTop, and the strips begin 88px
                // lower, below the box label.
                float graveY = p == Human ? DeckTop : 210f;

                UpdateStrips(_graveStrips[p], StripKind.Grave, p, _game.Players[p].Graveyard,
                             ColField + 4, graveY + 88, 102, 204, 24, fontSize: 11);
            }
        }

        /// <summary>
        /// Lays out one pool of strips over a fixed height: the step is maxStep until the cards no
        /// longer fit, then h divided by the count. With h 204 and maxStep 24, five cards take 24px
        /// each, seventeen take 12px, and thirty take 6.8px each with at least 8px high strips that
        /// overlap.
        /// </summary>
        private void UpdateStrips(List<StripView> pool, StripKind kind, int owner,
                                  IList<CardInstance> cards, float x, float y, float w, float h, float maxStep,
                                  int fontSize)
        {
            int count = cards.Count;
            float step = count == 0 ? maxStep : Mathf.Min(maxStep, h / count);
            float entryHeight = Mathf.Max(8f, step - 1f);
            // Runs over the longer of the pool and the card list: extra strips are hidden, and
            // missing strips are made as needed.
            for (int i = 0; i < pool.Count || i < count; i++)
            {
                if (i >= count)
                {
                    pool[i].Bg.gameObject.SetActive(false);
                    continue;
                }
                if (i >= pool.Count) pool.Add(CreateStrip(kind, owner, fontSize));
                StripView strip = pool[i];
                CardInstance card = cards[i];
                strip.Card = card;
                strip.Bg.gameObject.SetActive(true);
                Ui.Rect(strip.Bg.gameObject, x, y + i * step, w, entryHeight);
                Ui.Rect(strip.Label.gameObject, 3, 0, w - 6, entryHeight);
                strip.Label.text = StripText(card, kind);

                var color = _theme.CardColor(card.Definition, card.Level);
                color.a = 0.85f;
                // A strip for the picked hand card is drawn gold; any other strip is drawn in its
                // card's colour at 85% opacity.
                strip.Bg.color = card == _selectedCard ? new Color(0.9f, 0.78f, 0.2f, 1) : color;
            }
        }

        private StripView CreateStrip(StripKind kind, int owner, int fontSize)
        {
            var strip = new StripView { Kind = kind, Owner = owner };
            // The size given here is a placeholder; UpdateStrips sets the real rect right after.
            // The handlers read strip.Card at call time, so the reused strip always answers for
            // its current card.
            Ui.MakeButton(_canvasTransform, "Strip", "", fontSize, Color.gray, 0, 0, 100, 20, () => OnStrip(strip),
                          out Image button, out Text label);
            Ui.BestFit(label, 7);
            strip.Bg = button;
            strip.Label = label;
            var hover = button.gameObject.AddComponent<Hover>();
            hover.Entered = () => SetHover(strip.Card, null);
            hover.Exited = ClearHover;
            // A new strip is added last in the canvas and would cover the overlays, so lab,
            // settings, result and arrow are moved back on top, with the arrow last of all.
            KeepOverlaysOnTop();
            return strip;
        }

        private void KeepOverlaysOnTop()
        {
            if (_lab != null) _lab.RootTransform.SetAsLastSibling();
            if (_settings != null) _settings.RootTransform.SetAsLastSibling();
            if (_resultPanel != null) _resultPanel.transform.SetAsLastSibling();
            if (_arrow != null) _arrow.transform.SetAsLastSibling();
        }

        // A grave strip names the card, its damage and its defensive number: enough to
        // tell graves apart at a glance. The skill text lives in the card view
        // (preview): it is too long to put in front of every grave strip.
        private string StripText(CardInstance card, StripKind kind)
        {
            CardDefinition def = card.Definition;
            string name = Loc.CardName(def);
            if (def.Type == CardType.BotStation) return name;     // a station has no numbers
            // The grave shows the card's own attack and defense from base, level bonus and its own
            // modifiers, not field values, since the card is no longer on the field.
            int attack = StatCalculator.Compute(Stat.Attack, def.BaseAttack, card.AttackLevelBonus, card.Modifiers).Final;
            int defense = StatCalculator.Compute(Stat.Defense, def.BaseDefense, card.DefenseLevelBonus, card.Modifiers).Final;
            return Loc.T("ui.strip.grave", name, attack, defense);
        }

        private void RefreshPreview()
        {
            if (_preview == null) return;
            // The hovered card wins; its field card goes with it, otherwise the clicked preview's
            // field card is used.
            CardInstance card = _hoverCard ?? _previewCard;
            FieldCard field = _hoverCard != null ? _hoverField : _previewField;
            // A field card no longer on any player's field is dropped, so a destroyed card is
            // described as a card and not with stale field numbers.
            if (field != null && !_game.Players.Any(p => p.FieldCards.Contains(field))) field = null;

            if (card == null)
            {
                _preview.Root.gameObject.SetActive(false);
                _detailText.text = "";
                return;
            }

            _preview.Root.gameObject.SetActive(true);
            _preview.Show(ViewModel(card, field));
            _detailText.text = field != null ? DescribeField(field) : DescribeCard(card);
        }

        /// <summary>
        /// Builds what a card face shows. With a field card, attack and defense come from the game
        /// and include field effects; without one they are computed from the card's base stats,
        /// level bonuses and modifiers.
        /// </summary>
        private CardViewModel ViewModel(CardInstance card, FieldCard field)
        {
            var def = card.Definition;
            bool hasStats = def.Type is CardType.Combat or CardType.Shooter or CardType.Mage or CardType.Hero;
            string shortType = Loc.T("type." + def.Type.ToString().ToLowerInvariant());
            string faction = Loc.T("faction." + def.Faction.ToString().ToLowerInvariant());
            // Cards with an alignment get a longer type line that names it.
            string typeLine = def.Alignment == Alignment.None ? Loc.T("card.typeline", shortType, faction)
                : Loc.T("card.typeline_align", shortType, faction, Loc.T("align." + def.Alignment.ToString().ToLowerInvariant()));
            return new CardViewModel
            {
                Id = def.Id, Name = Loc.CardName(def), ShortType = shortType, TypeLine = typeLine, Cost = GameState.CostOf(card),
                Level = card.Level, HasLevel = LevelGrowth.HasLevels(def.Type), HasStats = hasStats,
                Attack = field != null ? _game.AttackValue(field) : StatCalculator.Compute(Stat.Attack, def.BaseAttack, card.AttackLevelBonus, card.Modifiers).Final,
                Defense = field != null ? _game.DefenseValue(field) : StatCalculator.Compute(Stat.Defense, def.BaseDefense, card.DefenseLevelBonus, card.Modifiers).Final,
                StationText = def.Type == CardType.BotStation ? Loc.T("card.station_text") : "",
                Description = Loc.CardSkill(def),
                PositionText = field == null ? "" : Loc.T(field.Position == Position.Attack ? "pos.attack" : "pos.defense"),
                Color = _theme.CardColor(def, card.Level)
            };
        }

        /// <summary>
        /// In round one the preparation phase's button names the end of the phase, not battle; in
        /// later rounds preparation leads to battle.
        /// </summary>
        private string NextLabel() => _game.Phase switch
        {
            Phase.Preparation => Loc.T(_game.Round == 1 ? "ui.next.end_phase" : "ui.next.battle"),
            Phase.Battle => Loc.T("ui.next.end_phase"),
            _ => Loc.T("ui.next.end_turn")
        };

        private string Hint() => _game.GameOver ? Loc.T("ui.hint.over"): _busy ? Loc.T("ui.hint.ai")
            : _game.Phase switch { Phase.Preparation => Loc.T("ui.hint.prep"), Phase.Battle => Loc.T("ui.hint.battle"),
                                   _ => Loc.T("ui.hint.end") };

        private static string RowHint(Row row) => row switch
        {
            Row.Front => Loc.T("ui.row.front"), Row.Middle => Loc.T("ui.row.middle"), _ => Loc.T("ui.row.back")
        };

        private string DescribeCard(CardInstance card)
        {
            CardDefinition def = card.Definition;
            if (def.Type == CardType.BotStation) return Loc.CardSkill(def);
            return Loc.T("ui.detail.base", card.Level, def.BaseAttack + card.AttackLevelBonus, def.BaseDefense + card.DefenseLevelBonus, GameState.CostOf(card))
                   + Breakdown(Stat.Attack, card.Modifiers, def.BaseAttack, card.AttackLevelBonus, 0)
                   + Breakdown(Stat.Defense, card.Modifiers, def.BaseDefense, card.DefenseLevelBonus, 0);
        }

        /// <summary>
        /// Lists how a stat is reached: the base line, each modifier with the running total, and
        /// then the temporary hit if above zero. It returns an empty string when only the base line
        /// exists and there is no hit, so stats without changes add nothing.
        /// </summary>
        private static string Breakdown(Stat stat, List<StatModifier> modifiers, int baseValue, int levelBonus,
                                        int tempReduction)
        {
            StatBreakdown breakdown = StatCalculator.Compute(stat, baseValue, levelBonus, modifiers);
            if (breakdown.Lines.Count <= 1 && tempReduction == 0) return "";
            var steps = new List<string>();
            for (int i = 0; i < breakdown.Lines.Count; i++)
            {
                BreakdownLine line = breakdown.Lines[i];
                steps.Add(i == 0 ? Loc.T("ui.breakdown.base", line.Value)
                                 : Loc.T("ui.breakdown.step", Loc.Format(line.Label), line.Running));
            }
            if (tempReduction > 0) steps.Add(Loc.T("ui.breakdown.hit", tempReduction));
            string statName = Loc.T(stat == Stat.Attack ? "ui.stat.attack" : "ui.stat.defense");
            return Loc.T("ui.breakdown.line", statName, string.Join("; ", steps));
        }

        /// <summary>
        /// Field cards show their current attack and defense from the game, followed by both
        /// breakdowns with any temporary reductions and the position; stations fall back to the
        /// card's own skill text.
        /// </summary>
        private string DescribeField(FieldCard field)
        {
            CardDefinition def = field.Card.Definition;
            if (def.Type == CardType.BotStation) return DescribeCard(field.Card); // the station view
            return Loc.T("ui.detail.field", field.Card.Level, GameState.CostOf(field.Card),
                       _game.AttackValue(field), _game.DefenseValue(field))
                   + Breakdown(Stat.Attack, field.Modifiers, def.BaseAttack,
                       field.Card.AttackLevelBonus, field.TempAttackReduction)
                   + Breakdown(Stat.Defense, field.Modifiers, def.BaseDefense,
                       field.Card.DefenseLevelBonus, field.TempDefenseReduction)
                   + Loc.T(field.Position == Position.Attack ? "ui.detail.pos_attack" : "ui.detail.pos_defense");
        }
    }
}
