using BepInEx.Configuration;
using OnTogetherMods.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NameDesigner
{
    // The floating window.
    //
    // The two tabs are the same window with a different destination. What you type and colour
    // behaves the same in both; what changes is where it ends up: the "Name" tab applies the
    // player's own name, and the "Session" tab writes the session name box.
    internal sealed class DesignerWindow : MonoBehaviour
    {
        const string PanelId = "NameDesigner";
        // The text boxes' control names. GUI.GetNameOfFocusedControl is how we know when one has
        // focus, so Enter and Escape can clear it.
        const string TextFieldName = "NameDesigner.Text";
        const string HexFieldName = "NameDesigner.Hex";

        const float Width = 500f;
        const float Pad = 10f;
        const float Gap = 6f;
        const float HeaderHeight = 26f;
        const float RowHeight = 30f;
        const float PickerSize = 150f;
        // The hue strip beside the square.
        const float StripWidth = 22f;

        const float LetterWidth = 28f;
        const float LetterHeight = 38f;
        const float LetterGap = 3f;

        const float SwatchSize = 26f;
        const float LabelHeight = 20f;
        const float TipHeight = 18f;
        const float ToolsHeight = 28f;
        const float SaveHeight = 22f;
        // Distance between the window and whatever it is placed beside.
        const float BoxGap = 20f;
        const float StatusSeconds = 5f;
        const float ConfirmSeconds = 3f;

        /// <summary>
        /// The picker draws these as exactly two rows of eight.
        /// </summary>
        static readonly string[] Swatches =
        {
            "FF5C5C", "FF9F43", "FFD93D", "6BCB77", "4D96FF", "9B5DE5", "F15BB5", "00BBF9",
            "FFADAD", "FFD6A5", "FDFFB6", "CAFFBF", "A0C4FF", "BDB2FF", "FFFFFF", "303030",
        };

        enum Tab
        {
            Name,
            Session,
        }

        // Each tab keeps its own name and its own picks: fiddling with your name mustn't disturb
        // the one in the box, or the other way round.
        sealed class TabState
        {
            public Design Design = new Design();
            // The letters being coloured right now. Every recolour applies to all of them.
            // Ctrl-click toggles a letter, shift takes the run from the last pick - the way a text
            // box or a file list works.
            public readonly SortedSet<int> Picked = new SortedSet<int>();
            // The end a shift-click extends from: the last letter picked.
            public int Anchor = -1;
            // Not letters: the name's colon can wear a colour of its own. Only the name tab shows
            // a colon tile.
            public bool ColonPicked;
        }

        /// <summary>
        /// Static so that IsTyping and the other static properties can answer without a reference.
        /// It is only cleared by the instance that set it.
        /// </summary>
        static DesignerWindow _instance;

        readonly PresetStore _presets = new PresetStore();
        readonly ColorPicker _picker = new ColorPicker();
        readonly TabState _name = new TabState();
        readonly TabState _session = new TabState();

        // The preview is a TextBox, drawn with the game's font; the `<color>` tags decide the
        // colours.
        readonly TextBox _preview = new TextBox("NameDesigner Preview",
            TMPro.TextAlignmentOptions.Center);

        ClickBlocker _blocker;
        bool _open;
        bool _iconClicked;
        Tab _tab = Tab.Name;

        // The window opened itself with the session name box, and closes with it.
        bool _autoOpened;
        // Another mod's button asked for it, and closes when that goes away.
        bool _openedForCard;

        // Watching the Create Session box opening and closing: the window attaches to it while it
        // stands there, and closes with it when it opened itself.
        bool _boxWasShowing;
        // The name loads when the window first opens, not when the game starts.
        bool _nameLoaded;
        // The session text exactly as we last saw it. Polled, because nothing fires an event when
        // the box's text changes.
        string _sessionWritten;

        string _hexText = "FFFFFF";

        bool _typing;
        bool _clearFocus;
        /// <summary>
        /// -1 means no slot is waiting for a second click. _dragFrom uses -1 the same way for no
        /// drag.
        /// </summary>
        int _confirmSlot = -1;
        int _dragFrom = -1;
        float _confirmUntil;

        string _status;
        float _statusUntil;

        /// <summary>
        /// This starts well in the past, so the window doesn't count as drawn before it ever has
        /// been.
        /// </summary>
        int _drawnFrame = -100;
        Rect _screenRect;

        // Styles build on first draw, not in Awake: Awake is too early for GUI.skin to be built.
        GUIStyle _boxStyle, _titleStyle, _keyStyle, _tabStyle, _buttonStyle, _fieldStyle,
                 _letterStyle, _presetStyle, _labelStyle, _tipStyle, _hintStyle, _statusStyle;

        // Whether one of the window's text boxes has the keyboard, for other code that reads keys.
        internal static bool IsTyping
        {
            // A closed window never holds the keyboard, even if _typing was left set.
            get { return _instance != null && _instance._open && _instance._typing; }
        }
        internal static bool HoldsKeys
        {
            // A hidden window draws no boxes, so it takes no keys even while typing.
            get { return IsTyping && !PanelStack.Hidden; }
        }
        internal static bool IsMouseOver { get; private set; }

        static Settings S
        {
            get { return Plugin.Settings; }
        }

        TabState Current
        {
            get { return _tab == Tab.Name ? _name : _session; }
        }

        void Awake()
        {
            _instance = this;
            _presets.Load();
            _blocker = new ClickBlocker("NameDesigner ClickBlocker");
            SessionNameLink.SetDesigner(OpenForSessionManager);
            NameDesignerLink.SetDesigner(OpenForCard);
        }

        void OnDestroy()
        {
            // Only the live instance clears the statics and links, so a second copy being
            // destroyed can't unhook the first.
            if (_instance == this)
            {
                _instance = null;
                IsMouseOver = false;
                SessionNameLink.SetDesigner(null);
                NameDesignerLink.SetDesigner(null);
            }
            // Each copy frees its own blocker, preview and picker, whether or not it is the live
            // one.
            if (_blocker != null) _blocker.Destroy();
            _preview.Destroy();
            _picker.Destroy();
        }

        // ---------------------------------------------------------- events

        void Update()
        {
            try
            {
                // Only the change is acted on, once per appearance or disappearance, not on every
                // frame the box stands there.
                bool showing = Game.SessionBoxShowing;
                if (showing != _boxWasShowing)
                {
                    _boxWasShowing = showing;
                    if (showing) BoxAppeared();
                    else if (_autoOpened) Close();
                }

                // A click on the icon toggles the window like the key does.
                bool iconClick = _iconClicked;
                // The icon is drawn in OnGUI, but its click is acted on here, one consume per
                // click.
                _iconClicked = false;
                // The key is ignored while chat is being typed into. The icon is not.
                if ((Input.GetKeyDown(S.ToggleKey.Value) && !IsChatOpen()) || iconClick)
                {
                    // Reopening returns to whichever tab was last in use.
                    if (_open) Close(); else Open(_tab);
                }

                // The card the window was opened for is gone.
                if (_open && _openedForCard && !NameDesignerLink.CardShowing) Close();

                // If the session text changes while the window is open, show it.
                if (_open && _tab == Tab.Session && showing)
                {
                    string now = Game.ReadSession();
                    // The comparison is against what this window last wrote, not what it last
                    // read. The box echoing our own write back is therefore not taken for an edit,
                    // and only a change made in the box itself is re-imported.
                    if (now != _sessionWritten) ImportSession(now);
                }
            }
            catch (Exception e) { Plugin.Log.LogError(e); }

            // This runs outside the try, so click blocking keeps updating even when the code above
            // throws.
            UpdateMouseOver();
        }

        void LateUpdate()
        {
            _preview.LateUpdate();
        }

        void BoxAppeared()
        {
            if (S.DebugLog.Value)
            {
                Rect box;
                Plugin.Log.LogInfo(Game.SessionBoxBounds(out box)
                    ? string.Format("Create Session box at {0} (1080p units, screen {1:0} wide).", box, PanelStack.Width)
                    : "Create Session box is showing, but its spot on screen wasn't found.");
            }
            if (_open)
            {
                // The window was already there: have the session tab pick up the box.
                if (_tab == Tab.Session) StartSessionSync();
                return;
            }
            // Only the main-menu box opens the window by itself. Other session boxes merely sync
            // an already open session tab.
            if (Game.MenuBoxShowing && S.OpenWithCreateSession.Value)
            {
                Open(Tab.Session);
                // It opened itself, so closing it too is fair - unlike a window the player opened,
                // which stays until they close it.
                _autoOpened = true;
            }
        }

        // Designer button on the session name box: switch to the session tab. Opened this way,
        // the window closes with the box.
        void OpenForSessionManager()
        {
            if (!_open)
            {
                Open(Tab.Session);
                // This has to come after Open, because Open always clears _autoOpened.
                _autoOpened = true;
                return;
            }
            if (_tab != Tab.Session) SwitchTab(Tab.Session);
        }

        // Designer button on another mod's card: the player's own name. The panel sits beside the
        // card.
        void OpenForCard()
        {
            if (!_open) Open(Tab.Name);
            else if (_tab != Tab.Name) SwitchTab(Tab.Name);
            // Cleared so that a window the card now claims doesn't also close when the session box
            // goes away.
            _autoOpened = false;
            _openedForCard = true;
        }

        void Open(Tab tab)
        {
            _open = true;
            _autoOpened = false;
            _openedForCard = false;
            _status = null;
            // The name is read once, so later reopenings keep whatever was typed since.
            if (!_nameLoaded) { LoadName(); _nameLoaded = true; }
            SwitchTab(tab);
        }

        void Close()
        {
            _open = false;
            _autoOpened = false;
            _openedForCard = false;
            _typing = false;
            _dragFrom = -1;
            _confirmSlot = -1;
            _clearFocus = true;
        }

        void SwitchTab(Tab tab)
        {
            _tab = tab;
            _dragFrom = -1;
            _confirmSlot = -1;
            // Another tab's editing box has no business staying focused.
            GUIUtility.keyboardControl = 0;
            // Coming to the session tab while the box is there syncs with it right away - the
            // automatic sync waits for the text to change.
            if (tab == Tab.Session && Game.SessionBoxShowing) StartSessionSync();
            SyncPicker(Current);
        }

        // ------------------------------ click blocking and screen the panel actually occupies

        void UpdateMouseOver()
        {
            // The area from the last frame the window drew is what's checked, and nothing once it
            // hasn't drawn for a couple of frames - so an open-but-hidden window isn't a permanent
            // blind spot.
            bool over = _open && Time.frameCount - _drawnFrame <= 2;
            IsMouseOver = over && ClickBlocker.MouseIn(_screenRect);
            // This is called even when not over, so the blocker can switch itself off.
            _blocker?.Update(over, _screenRect);
        }

        static bool IsChatOpen()
        {
            TaskManager tm = MonoSingleton<TaskManager>.I;
            return tm != null && tm.IsWriting;
        }

        // ----------------------------------------------------------- name tab

        // Loads the player's current name into the editor. Returns false if some of its styling
        // couldn't be kept.
        bool LoadName()
        {
            bool lossy;
            _name.Design = Design.Parse(Game.CurrentName(), true, out lossy);
            // A full reload drops the pick. ImportSession only clamps it, so session picks survive
            // the box's text changing under them.
            ClearPicked(_name);
            if (lossy) Status("Some styling in your name (like sizes) can't be edited here, so it's left out.");
            return !lossy;
        }

        void ApplyName()
        {
            // Blank names are never applied.
            if (_name.Design.IsBlank) { Status("Type a name first"); return; }
            try
            {
                bool live = Game.ApplyName(_name.Design.ToRichText());
                Status(live ? "Name applied. Everyone sees it now."
                            : "Name saved. Everyone sees it when you join a world.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(e);
                Status("Couldn't apply the name. See the BepInEx log.");
            }
        }

        // ---------------------------------------------------------- session tab

        void StartSessionSync()
        {
            string text = Game.ReadSession();
            // With both the box and the design empty, this goes on to import, and an empty import
            // is harmless.
            if (string.IsNullOrEmpty(text) && _session.Design.Count > 0)
            {
                // An empty box with a designed name standing behind it: put the name in the box
                // rather than blanking the design.
                WriteSession();
                return;
            }
            ImportSession(text);
        }

        void ImportSession(string text)
        {
            bool lossy;
            _session.Design = Design.Parse(text, false, out lossy);
            _sessionWritten = text;
            ClampPicked(_session);
            if (lossy) Status("Some styling in the box (like sizes) can't be edited here, so it's left out.");
        }

        void WriteSession()
        {
            // The stored text is what Game.WriteSession returns, not what was passed in. If the
            // box alters it, the next poll compares against the box's version and doesn't
            // re-import it as an edit.
            _sessionWritten = Game.WriteSession(_session.Design.ToRichText());
        }

        // ---------------------------------------------------------- shared

        void Changed(TabState tab)
        {
            // The session tab writes straight into the box while it's showing; the name waits for
            // Apply.
            if (tab == _session && Game.SessionBoxShowing) WriteSession();
        }

        // The letters a colour change applies to right now: the pick - or, with none, the whole
        // name.
        static List<int> Targets(TabState tab, bool skipBlank)
        {
            // The colon is picked on its own, not by the run around it: colouring it shouldn't take
            // the name's colours with it, and colouring the name shouldn't take the colon.
            if (tab.ColonPicked) return new List<int>();
            // The bound check drops picks past the end, and skipBlank leaves blank letters out of
            // gradients, rainbows and picker syncing.
            return (tab.Picked.Count > 0 ? tab.Picked : Enumerable.Range(0, tab.Design.Count))
                .Where(i => i < tab.Design.Count && (!skipBlank || !tab.Design.Letters[i].IsBlank)).ToList();
        }

        void SetColour(TabState tab, string hex)
        {
            // A null hex clears the colour, which is how "No colour" works.
            if (tab.ColonPicked) tab.Design.ColonColor = hex;
            foreach (int i in Targets(tab, false)) tab.Design.Letters[i].Color = hex;
            Changed(tab);
        }

        // Follow the colour of whatever's picked - the colon, or the first coloured letter of the
        // pick (or of the whole name when nothing is picked).
        void SyncPicker(TabState tab)
        {
            // With the colon picked but uncoloured, this falls through to the letter loop. Targets
            // returns nothing there, so the picker keeps its previous colour.
            if (tab.ColonPicked && tab.Design.ColonColor != null)
            {
                _picker.Set(Design.FromHex(tab.Design.ColonColor));
                _hexText = tab.Design.ColonColor;
                return;
            }
            foreach (int i in Targets(tab, true))
            {
                string c = tab.Design.Letters[i].Color;
                // If no target letter has a colour, the picker and hex box are left as they were.
                if (c != null) { _picker.Set(Design.FromHex(c)); _hexText = c; return; }
            }
        }

        // Blends from the first target letter's colour to the last one's across every target
        // letter in between.
        void Gradient(TabState tab)
        {
            var targets = Targets(tab, true);
            if (targets.Count < 2) { Status("A gradient needs at least 2 letters"); return; }

            Letter first = tab.Design.Letters[targets[0]], last = tab.Design.Letters[targets[targets.Count - 1]];
            Color from = Design.FromHex(first.Color), to = Design.FromHex(last.Color);
            // With both ends the same colour there's nothing to blend.
            if (first.Color == last.Color) { Status("Give the first and last letters different colours, then click Gradient."); return; }

            for (int i = 0; i < targets.Count; i++)
                tab.Design.Letters[targets[i]].Color = Design.ToHex(Color.Lerp(from, to, (float)i / (targets.Count - 1)));
            Changed(tab);
        }

        // Spreads hues across the target letters. It keeps the picker's saturation and value and
        // only the hue moves, so a pale or dark picker colour rainbows paler or darker. Too grey
        // or too dark a picker colour gets a readable one instead.
        void Rainbow(TabState tab)
        {
            var targets = Targets(tab, true);
            if (targets.Count == 0) return;
            // For example, a picker S of 0.1 becomes 0.75, and a V of 0.2 becomes 1. Values at or
            // above the thresholds are kept.
            float s = _picker.S < 0.25f ? 0.75f : _picker.S;
            float v = _picker.V < 0.35f ? 1f : _picker.V;

            for (int i = 0; i < targets.Count; i++)
            {
                // Stop short of a full loop, so the last letter isn't the same red as the first.
                float hue = targets.Count == 1 ? 0f : 0.8f * i / (targets.Count - 1);
                tab.Design.Letters[targets[i]].Color = Design.ToHex(Color.HSVToRGB(hue, s, v));
            }
            Changed(tab);
        }

        static void ClearPicked(TabState tab)
        {
            tab.Picked.Clear();
            tab.Anchor = -1;
            tab.ColonPicked = false;
        }

        static void ClampPicked(TabState tab)
        {
            // Picks past a shortened text are dropped. Picks still in range stay put even though
            // the letters under them may have changed.
            tab.Picked.RemoveWhere(i => i >= tab.Design.Count);
            if (tab.Design.Count == 0) tab.ColonPicked = false;
            if (tab.Anchor >= tab.Design.Count) tab.Anchor = -1;
        }

        // Shift-click's run: everything between the two letters.
        static void PickRange(TabState tab, int a, int b)
        {
            tab.Picked.Clear();
            tab.ColonPicked = false;
            // Inclusive at both ends and in either order: picking from 7 to 3 gives 3, 4, 5, 6, 7.
            for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++) tab.Picked.Add(i);
        }

        // ----------------------------------------------------------- presets

        Design[] Slots
        {
            get { return _tab == Tab.Name ? _presets.Names : _presets.Sessions; }
        }

        void LoadPreset(TabState tab, int slot)
        {
            Design preset = Slots[slot];
            if (preset == null) return;
            // Cloned so that editing the loaded name never changes the stored preset.
            tab.Design = preset.Clone();
            // A preset may be longer than the field allows, so trim it now.
            tab.Design.Trim(Limit());
            ClearPicked(tab);
            SyncPicker(tab);
            Changed(tab);

            // The name tab says what loading means: nothing has happened until Apply.
            Status(_tab == Tab.Name
                ? "Loaded preset " + (slot + 1) + ". Click Apply name to use it."
                : "Loaded preset " + (slot + 1));
        }

        void SavePreset(TabState tab, int slot)
        {
            if (tab.Design.IsBlank) { Status("Type a name first"); return; }
            // An occupied slot needs a second click on the same slot within ConfirmSeconds. An
            // empty slot saves on the first click.
            if (Slots[slot] != null && !(_confirmSlot == slot && Time.unscaledTime < _confirmUntil))
            {
                _confirmSlot = slot;
                _confirmUntil = Time.unscaledTime + ConfirmSeconds;
                return;
            }
            _confirmSlot = -1;
            // Cloned so that further editing doesn't change the slot that was just saved.
            Slots[slot] = tab.Design.Clone();
            // Save reports failure by returning false. The slot still holds the new design in
            // memory.
            Status(_presets.Save() ? "Saved to preset " + (slot + 1) : "Couldn't save the presets file. See the BepInEx log.");
        }

        void Status(string text)
        {
            _status = text;
            // Unscaled time, so a paused or slowed game doesn't hold the message on screen.
            _statusUntil = Time.unscaledTime + StatusSeconds;
        }

        // The current tab's maximum length.
        int Limit()
        {
            return _tab == Tab.Name ? Game.NameLimit() : Game.SessionLimit();
        }

        // ----------------------------------------------------------- drawing

        void OnGUI()
        {
            // The icon is drawn whether or not the window is open or hidden.
            if (S.ShowIcon.Value && IconBar.Draw(PanelId, 30, Icon.Pixels,
                _open ? IconBar.State.Open : IconBar.State.Off, "Name Designer", S.ToggleKey.Value, null) == IconBar.Click.Left)
                _iconClicked = true;

            // Closing the window blanks the keyboard focus, so none of its boxes keeps it.
            if (_clearFocus) { GUIUtility.keyboardControl = 0; _clearFocus = false; }

            if (!_open || PanelStack.Hidden) return;
            if (_boxStyle == null) MakeStyles();

            var previousMatrix = PanelStack.Begin(out float screenWidth);
            // ExitGUIException is how Unity aborts a GUI pass, so it is left to propagate. The
            // finally always restores the matrix taken by Begin.
            try { DrawWindow(screenWidth); }
            catch (Exception e) when (!(e is ExitGUIException)) { Plugin.Log.LogError(e); }
            finally { PanelStack.End(previousMatrix); }
        }

        void DrawWindow(float screenWidth)
        {
            TabState tab = Current;
            int limit = Limit();
            // Everything inside the box is as wide as the box less its padding.
            float main = Width - Pad * 2;

            // As many letter tiles a row as fit across.
            int perRow = Mathf.Max(1, Mathf.FloorToInt((main + LetterGap) / (LetterWidth + LetterGap)));
            int rows = Mathf.Max(1, Mathf.CeilToInt((float)Tiles(tab) / perRow));
            float gridHeight = rows * LetterHeight + (rows - 1) * LetterGap;

            // This height must equal the sum of every "top +=" step in DrawWindow plus the top and
            // bottom Pad. The body box, the click-blocking area and placement all use it, so a row
            // added to one and not the other shows as overlap or as a gap at the bottom.
            float bodyHeight = Pad + HeaderHeight + Gap + RowHeight + Gap    // header, text field
                             + gridHeight + 4                                 // letters
                             + TipHeight + Gap                                // the tip about what's picked
                             + ToolsHeight + 8                                // whole name / gradient / rainbow / no colour
                             + PickerSize + Pad                               // square + strip, hex, swatches
                             + LabelHeight + RowHeight + LetterGap + SaveHeight + Pad // presets header, grid
                             + RowHeight                                      // apply / status
                             + Pad;

            // The name, centred with `<color>` tags, in the font of the place it will show up.
            string richText = tab.Design.ToRichText();
            const string empty = "<color=#FFFFFF66>(empty)</color>";

            // The session tab previews in the session font when there is one, otherwise in the
            // name font.
            _preview.Font = _tab == Tab.Session ? Game.SessionFont() ?? Game.NameFont() : Game.NameFont();
            Vector2 textSize = _preview.Measure(tab.Design.Count > 0 ? richText : empty);
            // The preview is never narrower than 160 or wider than the window.
            textSize.x = Mathf.Clamp(textSize.x, 160, Width);

            var panelRect = Place(new Vector2(Width, textSize.y + Gap + bodyHeight), screenWidth);
            // The window's whole area, for the card that opened it.
            if (_openedForCard) NameDesignerLink.ShowDesigner(panelRect);

            _preview.Draw(new Rect(panelRect.x + (Width - textSize.x) / 2, panelRect.y,
                textSize.x, textSize.y), tab.Design.Count > 0 ? richText : empty);

            var bodyRect = new Rect(panelRect.x, panelRect.y + textSize.y + Gap, Width, bodyHeight);
            // Layout works in 1080-high units while ClickBlocker works in screen pixels. On a
            // 1440-high screen, scale is 1.333, so a panel at y 300 covers screen y 400.
            float scale = UnityEngine.Screen.height / 1080f;
            _screenRect = new Rect(panelRect.x * scale, panelRect.y * scale, panelRect.width * scale, panelRect.height * scale);
            _drawnFrame = Time.frameCount;

            // Keys are handled before the text fields are drawn, so an Enter or Escape is used up
            // before a TextField can act on it. _typing still holds the previous draw's value
            // here, because it is only refreshed at the end of DrawWindow.
            HandleKeys();
            HandleClickAway(panelRect);

            GUI.Box(bodyRect, GUIContent.none, _boxStyle);
            float left = bodyRect.x + Pad, top = bodyRect.y + Pad;

            // ---- header: the title, the tab buttons and the close key hint.
            DrawHeader(new Rect(left, top, main, HeaderHeight));
            top += HeaderHeight + Gap;

            // ---- the text and what to do with it.
            DrawTextRow(new Rect(left, top, main, RowHeight), tab, limit);
            top += RowHeight + Gap;

            // ---- the letters. Each one shows its own text and colour; clicking picks it, and the
            // square's colour goes on every letter in the pick.
            DrawLetters(new Rect(left, top, main, gridHeight), tab, perRow);
            top += gridHeight + 4;

            // ---- what's picked, said.
            GUI.Label(new Rect(left, top, main, TipHeight), PickTip(tab), _tipStyle);
            top += Gap + TipHeight;

            // ---- tools: what the picked colour goes on, and the shape of the colouring.
            DrawTools(new Rect(left, top, main, ToolsHeight), tab);
            top += ToolsHeight + 8;

            // ---- the picker.
            DrawPicker(new Rect(left, top, main, PickerSize), tab);
            top += PickerSize + Pad;

            // ---- presets.
            DrawPresets(new Rect(left, top, main, LabelHeight + RowHeight + LetterGap + SaveHeight), tab);
            top += LabelHeight + RowHeight + LetterGap + SaveHeight + Pad;

            // ---- action row.
            DrawAction(new Rect(left, top, main, RowHeight), tab);

            // Remember whether a box has the keyboard, for Enter and Escape (in HandleKeys, above).
            string focused = GUI.GetNameOfFocusedControl();
            // The names match the ones given by SetNextControlName before each text box.
            _typing = focused == TextFieldName || focused == HexFieldName;
        }

        // ---------------------------------------------------------- placement

        // Beside whatever it's attached to - the card, or the Create Session box - where there's
        // room. When there's nothing to attach to, the panel is placed like everyone else's.
        Rect Place(Vector2 size, float screenWidth)
        {
            const float reach = Pad;

            if (_openedForCard && NameDesignerLink.CardBounds(out Rect card))
            {
                float x = card.xMax + BoxGap;
                // If the right side overflows, the window flips to the card's left. If that is off
                // screen too, it is pinned to the right edge, but never left of reach.
                if (x + size.x > screenWidth - reach) x = card.x - BoxGap - size.x;
                if (x < reach) x = Mathf.Max(reach, screenWidth - reach - size.x);
                // The window is centred on the card vertically and kept on the 1080-high layout.
                // The Max stops a window taller than the screen from getting an upper bound below
                // reach.
                float y = Mathf.Clamp(card.center.y - size.y / 2, reach, Mathf.Max(reach, 1080f - size.y - reach));
                return new Rect(x, y, size.x, size.y);
            }
            Rect box;
            if (Game.SessionBoxShowing && Game.SessionBoxBounds(out box))
            {
                float x = box.xMax + BoxGap;
                if (x + size.x > screenWidth - reach) x = box.x - BoxGap - size.x;
                // Unlike the card case, a box with no room on either side gives up on attaching
                // and falls back to normal placement.
                if (x >= reach)
                {
                    float y = Mathf.Clamp(box.center.y - size.y / 2, reach, Mathf.Max(reach, 1080f - size.y - reach));
                    return new Rect(x, y, size.x, size.y);
                }
            }
            return PanelStack.Place(PanelId, 50, size);
        }

        void HandleKeys()
        {
            // While a box has the keyboard, Enter and Escape take the focus away from it.
            Event e = Event.current;
            // _typing comes from the previous draw, so a key only counts when a box already had
            // focus then.
            if (e.type != EventType.KeyDown || !_typing) return;
            bool enter = e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter;
            if (!enter && e.keyCode != KeyCode.Escape) return;
            GUIUtility.keyboardControl = 0;
            // Used here so that the text field doesn't also act on the key.
            e.Use();
        }

        // Clicking outside the window blurs its inputs.
        static void HandleClickAway(Rect area)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDown && !area.Contains(e.mousePosition))
                GUIUtility.keyboardControl = 0;
        }

        void DrawHeader(Rect row)
        {
            GUI.Label(row, "<b>NAME DESIGNER</b>", _titleStyle);

            // The tabs start after the title.
            var nameRect = new Rect(row.x + PickerSize, row.y, 84, row.height);
            var sessionRect = new Rect(nameRect.xMax + 4, row.y, 84, row.height);

            if (GUI.Toggle(nameRect, _tab == Tab.Name, "Name", _tabStyle) && _tab != Tab.Name) SwitchTab(Tab.Name);
            if (GUI.Toggle(sessionRect, _tab == Tab.Session, "Session", _tabStyle) && _tab != Tab.Session) SwitchTab(Tab.Session);

            GUI.Label(row, S.ToggleKey.Value + " to close", _keyStyle);
        }

        void DrawTextRow(Rect row, TabState tab, int limit)
        {
            var fieldRect = new Rect(row.x, row.y, row.width - 90 - Gap, row.height);
            string before = tab.Design.Plain;
            GUI.SetNextControlName(TextFieldName);
            // The field accepts up to twice the limit. SetText is what applies the limit to the
            // design.
            string edited = GUI.TextField(fieldRect, before, limit * 2, _fieldStyle);
            if (edited != before)
            {
                tab.Design.SetText(edited, limit);
                ClampPicked(tab);
                Changed(tab);
            }

            // The name tab's Reset puts the current name back; the session tab's Clear empties it.
            var b = new Rect(row.xMax - 90, row.y, 90, row.height);
            if (_tab == Tab.Name)
            {
                if (GUI.Button(b, "Reset", _buttonStyle))
                {
                    GUIUtility.keyboardControl = 0;
                    // When the load was lossy, LoadName has already set its own status, and that
                    // one is kept.
                    if (LoadName()) Status("Back to your current name");
                    SyncPicker(_name);
                }
            }
            else
            {
                // Clear only works when there is text; GUI.enabled is restored below so later
                // controls aren't disabled.
                GUI.enabled = tab.Design.Count > 0;
                if (GUI.Button(b, "Clear", _buttonStyle))
                {
                    GUIUtility.keyboardControl = 0;
                    tab.Design = new Design();
                    ClearPicked(tab);
                    Changed(tab);
                }
                GUI.enabled = true;
            }
        }

        // The colon is a tile too, but only in the name tab and only when there is a name to wear
        // one (the grid is drawn for an empty name as "Type a name above" instead).
        bool ShowsColon(TabState tab)
        {
            return tab == _name && tab.Design.Count > 0;
        }

        int Tiles(TabState tab)
        {
            return tab.Design.Count + (ShowsColon(tab) ? 1 : 0);
        }

        // Coloured letters you click (or drag across) to pick. The coloured bar under each is its
        // own colour; a letter with no colour shows an empty outline there instead.
        void DrawLetters(Rect area, TabState tab, int perRow)
        {
            // The ID is taken on every event, before any early return. IMGUI matches controls by
            // the order their IDs are taken across events, so a press, its drags and its release
            // reach the same id.
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            var letters = tab.Design.Letters;
            int colon = ShowsColon(tab) ? letters.Count : -1;

            // Handled on the event's own type so a press, its drag and its release are one
            // interaction. Grabbing the control for the whole interaction also keeps a drag that
            // wanders off the grid extending to the nearest letter rather than dropping.
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (e.button == 0 && area.Contains(e.mousePosition))
                    {
                        // A click on the letters blurs the text boxes.
                        GUIUtility.keyboardControl = 0;
                        // Tiles includes the colon, so a plain click can land on it at index
                        // letters.Count.
                        int index = LetterAt(area, perRow, Tiles(tab), e.mousePosition, false);
                        // A click inside the grid but between tiles, or past the last one, drops
                        // the whole pick.
                        if (index < 0) ClearPicked(tab);
                        else if (index == colon)
                        {
                            // The colon belongs to no letter, so picking it replaces the pick
                            // rather than joining the run.
                            bool was = tab.ColonPicked;
                            ClearPicked(tab);
                            tab.ColonPicked = !was;
                        }
                        else if (e.shift && tab.Anchor >= 0) PickRange(tab, tab.Anchor, index);
                        else if (e.control || e.command)
                        {
                            tab.ColonPicked = false;
                            if (!tab.Picked.Remove(index)) tab.Picked.Add(index);
                            tab.Anchor = index;
                        }
                        else if (tab.Picked.Count == 1 && tab.Picked.Contains(index)) ClearPicked(tab);
                        else
                        {
                            PickRange(tab, index, index);
                            tab.Anchor = index;
                            _dragFrom = index;
                            // Only a plain click takes hotControl, so only a plain click starts a
                            // drag. Shift- and ctrl-clicks never do.
                            GUIUtility.hotControl = id;
                        }
                        SyncPicker(tab);
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id && _dragFrom >= 0)
                    {
                        // This counts letters only, not Tiles, so a drag never extends onto the
                        // colon tile.
                        int drop = LetterAt(area, perRow, letters.Count, e.mousePosition, true);
                        if (drop >= 0) PickRange(tab, _dragFrom, drop);
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        _dragFrom = -1;
                        e.Use();
                    }
                    break;
            }

            // Tiles are painted only on Repaint; the events above drive picking.
            if (e.type != EventType.Repaint) return;

            if (letters.Count == 0)
            {
                GUI.Label(area, "Type a name above", _hintStyle);
                return;
            }
            for (int i = 0; i < letters.Count; i++)
            {
                var tile = LetterRect(area, perRow, i);
                bool picked = tab.Picked.Contains(i);

                ColorPicker.Fill(tile, picked ? new Color(0.30f, 0.55f, 1f, 0.85f) : new Color(1f, 1f, 1f, 0.1f));
                var g = letters[i];
                _letterStyle.normal.textColor = g.Color != null ? Design.FromHex(g.Color) : Color.white;
                // Blank letters show a dot so they have something visible to click.
                GUI.Label(new Rect(tile.x, tile.y, tile.width, tile.height - 8), g.IsBlank ? "·" : g.Text, _letterStyle);

                // The colour's own bar - an outline means no colour.
                var dot = new Rect(tile.x + 3, tile.yMax - 7, tile.width - 6, 4);
                if (g.Color != null) ColorPicker.Fill(dot, Design.FromHex(g.Color));
                else ColorPicker.Outline(dot, new Color(1f, 1f, 1f, 0.35f));
            }

            // The colon, last and picked on its own.
            if (colon >= 0) DrawColonTile(LetterRect(area, perRow, colon), tab);
        }

        void DrawColonTile(Rect tile, TabState tab)
        {
            string colour = tab.Design.ColonColor;

            if (tab.ColonPicked) ColorPicker.Fill(tile, new Color(0.30f, 0.55f, 1f, 0.85f));
            else ColorPicker.Outline(tile, new Color(1f, 1f, 1f, 0.3f));

            _letterStyle.normal.textColor = colour != null ? Design.FromHex(colour) : Color.white;
            GUI.Label(new Rect(tile.x, tile.y, tile.width, tile.height - 8), ":", _letterStyle);

            var dot = new Rect(tile.x + 3, tile.yMax - 7, tile.width - 6, 4);
            if (colour != null) ColorPicker.Fill(dot, Design.FromHex(colour));
            else ColorPicker.Outline(dot, new Color(1f, 1f, 1f, 0.35f));
        }

        static Rect LetterRect(Rect area, int perRow, int index)
        {
            // For example, with 15 per row, index 16 is column 1 of row 1.
            int col = index % perRow, row = index / perRow;
            return new Rect(area.x + col * (LetterWidth + LetterGap), area.y + row * (LetterHeight + LetterGap),
                            LetterWidth, LetterHeight);
        }

        // The letter under a point. With nearest (dragging), a point anywhere maps to the closest
        // letter rather than to nothing.
        static int LetterAt(Rect area, int perRow, int count, Vector2 mouse, bool nearest)
        {
            if (count == 0) return -1;
            if (!nearest)
            {
                for (int i = 0; i < count; i++) if (LetterRect(area, perRow, i).Contains(mouse)) return i;
                return -1;
            }
            int rows = (count + perRow - 1) / perRow;
            // Points above, below or beside the grid clamp to its edges. The Min keeps a point in
            // the empty part of a short last row on its last letter.
            int row = Mathf.Clamp(Mathf.FloorToInt((mouse.y - area.y) / (LetterHeight + LetterGap)), 0, rows - 1);
            int col = Mathf.Clamp(Mathf.FloorToInt((mouse.x - area.x) / (LetterWidth + LetterGap)), 0, perRow - 1);
            return Mathf.Min(row * perRow + col, count - 1);
        }

        // What the tools will act on, said in the window rather than left for the player to work
        // out from the letters' highlight.
        static string PickTip(TabState tab)
        {
            if (tab.Design.Count == 0) return "";
            if (tab.ColonPicked) return "Colouring the colon in chat. Join notices after your name get it too.";
            int n = tab.Picked.Count;
            if (n == 0) return "Colouring the whole name. Click letters to colour just those.";
            return "Colouring " + n + " letter" + (n == 1 ? "" : "s") + ". Shift-click for a range, Ctrl-click to add one.";
        }

        // Whole name (drop the pick), gradient, rainbow, and no colour.
        void DrawTools(Rect row, TabState tab)
        {
            // Four buttons with three Gap spaces between them. A 480 row gives buttons 115.5 wide.
            float w = (row.width - 3 * Gap) / 4;
            bool hasName = tab.Design.Count > 0;

            // Whole name only has something to undo when letters or the colon are picked.
            GUI.enabled = tab.Picked.Count > 0 || tab.ColonPicked;
            if (GUI.Button(new Rect(row.x, row.y, w, row.height), "Whole name", _buttonStyle))
            {
                ClearPicked(tab);
                SyncPicker(tab);
            }

            // Gradient and Rainbow are disabled while the colon is picked, because that leaves
            // them no letters.
            GUI.enabled = hasName && !tab.ColonPicked;
            if (GUI.Button(new Rect(row.x + w + Gap, row.y, w, row.height), "Gradient", _buttonStyle)) Gradient(tab);
            if (GUI.Button(new Rect(row.x + (w + Gap) * 2, row.y, w, row.height), "Rainbow", _buttonStyle)) Rainbow(tab);

            GUI.enabled = hasName;
            if (GUI.Button(new Rect(row.x + (w + Gap) * 3, row.y, w, row.height), "No colour", _buttonStyle)) SetColour(tab, null);

            GUI.enabled = true;
        }

        // ---------------------------------------------------------- colour picker

        void DrawPicker(Rect pickerRect, TabState tab)
        {
            // The hue strip sits right of the square; the hex entry and swatches start past the
            // strip.
            var boardRect = new Rect(pickerRect.x, pickerRect.y, PickerSize, PickerSize);
            var stripRect = new Rect(boardRect.xMax + 8, pickerRect.y, StripWidth, PickerSize);

            if (_picker.Draw(boardRect, stripRect))
            {
                _hexText = Design.ToHex(_picker.Value);
                SetColour(tab, _hexText);
            }

            float x = stripRect.xMax + 14, w = pickerRect.xMax - x;
            float y = pickerRect.y;

            // Hex entry + current-colour preview.
            GUI.Label(new Rect(x, y, 60, 26), "Colour  #", _labelStyle);
            GUI.SetNextControlName(HexFieldName);
            // Seven characters leave room for a leading '#'.
            string hex = GUI.TextField(new Rect(x + 64, y, 86, 26), _hexText ?? "", 7, _fieldStyle);
            if (hex != _hexText)
            {
                _hexText = hex;
                // Only exactly six characters, after the '#' is trimmed, are applied. Partial
                // input stays in the box without recolouring anything.
                string parsed = hex.TrimStart('#').Length == 6 ? Design.NormalizeHex(hex) : null;
                if (parsed != null)
                {
                    _picker.Set(Design.FromHex(parsed));
                    SetColour(tab, parsed);
                }
            }
            var previewRect = new Rect(x + 64 + 94, y, 40, 26);
            ColorPicker.Fill(previewRect, _picker.Value);
            ColorPicker.Outline(previewRect, new Color(1f, 1f, 1f, 0.5f));
            y += 34;

            // Swatches, two rows of eight. Click one to set the square to it and colour the picked
            // letters with it.
            for (int i = 0; i < Swatches.Length; i++)
            {
                // Eight a row at 32 apart: the last column ends 250 past x, and x sits 194 into a
                // 480 row, so the row fits.
                var swatchRect = new Rect(x + (i % 8) * (SwatchSize + Gap), y + (i / 8) * (SwatchSize + Gap), SwatchSize, SwatchSize);
                Color colour = Design.FromHex(Swatches[i]);
                if (GUI.Button(swatchRect, GUIContent.none, GUIStyle.none))
                {
                    GUIUtility.keyboardControl = 0;
                    _picker.Set(colour);
                    _hexText = Swatches[i];
                    SetColour(tab, Swatches[i]);
                }
                ColorPicker.Fill(swatchRect, colour);
                ColorPicker.Outline(swatchRect, new Color(0, 0, 0, 0.6f));
            }
            // This step assumes exactly two swatch rows, which matches the 16 entries in Swatches.
            y += (SwatchSize + Gap) * 2 + 2;

            GUI.Label(new Rect(x, y, w, pickerRect.yMax - y),
                "Drag in the square and the strip, or click a swatch.", _hintStyle);
        }

        // ---------------------------------------------------------- presets

        void DrawPresets(Rect area, TabState tab)
        {
            GUI.Label(new Rect(area.x, area.y, area.width, LabelHeight), "<b>PRESETS</b>", _titleStyle);
            GUI.Label(new Rect(area.x, area.y, area.width, LabelHeight), "Click one to load it", _keyStyle);

            Design[] slots = Slots;
            // Five slots with four gaps: (480 − 24) / 5 = 91.2 wide each.
            float slotWidth = (area.width - 4 * Gap) / 5;
            float topRow = area.y + LabelHeight;
            float saveRow = topRow + RowHeight + LetterGap;

            // The confirmation times out on its own.
            if (_confirmSlot >= 0 && Time.unscaledTime >= _confirmUntil) _confirmSlot = -1;

            for (int slot = 0; slot < 5; slot++)
            {
                float sx = area.x + slot * (slotWidth + Gap);
                Design preset = slots[slot];

                GUI.enabled = preset != null;
                if (GUI.Button(new Rect(sx, topRow, slotWidth, RowHeight), preset != null ? preset.ToGuiText() : "Empty", _presetStyle))
                {
                    GUIUtility.keyboardControl = 0;
                    LoadPreset(tab, slot);
                }

                // Saving needs text. SavePreset also refuses a blank design.
                GUI.enabled = tab.Design.Count > 0;
                string label = _confirmSlot == slot ? "Replace?" : "Save " + (slot + 1);
                if (GUI.Button(new Rect(sx, saveRow, slotWidth, SaveHeight), label, _buttonStyle))
                    SavePreset(tab, slot);
                GUI.enabled = true;
            }
        }

        // ---------------------------------------------------------- action row

        void DrawAction(Rect row, TabState tab)
        {
            // Status messages expire after StatusSeconds, and the label then falls back to a
            // standing hint.
            bool showStatus = _status != null && Time.unscaledTime < _statusUntil;

            if (_tab == Tab.Name)
            {
                // Apply stays disabled while the design's rich text already equals the saved name.
                bool savedMatches = tab.Design.ToRichText() == Game.SavedName();

                GUI.enabled = !tab.Design.IsBlank && !savedMatches;
                if (GUI.Button(new Rect(row.x, row.y, 140, row.height), "Apply name", _buttonStyle))
                {
                    GUIUtility.keyboardControl = 0;
                    ApplyName();
                }
                GUI.enabled = true;

                var statusRect = new Rect(row.x + 140 + Pad, row.y, row.width - 140 - Pad, row.height);
                // A live status message comes first; otherwise the label says how the design
                // stands against the saved name.
                string text = showStatus ? _status
                            : tab.Design.IsBlank ? "Type a name first"
                            : savedMatches ? "This is your name now"
                            : "Not applied yet";
                GUI.Label(statusRect, text,
                          showStatus ? _statusStyle : _tipStyle);
            }
            else
            {
                // Say where the session name goes right now.
                string text = showStatus ? _status
                            : Game.MenuBoxShowing ? "The Create Session box uses this name."
                            : SessionNameLink.BoxShowing ? "In Session Manager's name box. Click Rename there."
                            : "Open Create Session on the main menu to use this name.";
                GUI.Label(row, text, showStatus ? _statusStyle : _tipStyle);
            }
        }

        // ---------------------------------------------------------- styles

        void MakeStyles()
        {
            var dim = new Color(1f, 1f, 1f, 0.65f);

            _boxStyle = PanelStack.MakeStyle(TextAnchor.UpperLeft);
            _titleStyle = Label(15, Color.white, TextAnchor.MiddleLeft);
            _titleStyle.richText = true;
            _keyStyle = Label(13, dim, TextAnchor.MiddleRight);
            _labelStyle = Label(14, Color.white, TextAnchor.MiddleLeft);
            _tipStyle = Label(14, dim, TextAnchor.MiddleLeft);
            _hintStyle = Label(13, dim, TextAnchor.UpperLeft); _hintStyle.wordWrap = true;
            _statusStyle = Label(14, new Color32(0xFF, 0xD9, 0x66, 0xFF), TextAnchor.MiddleLeft);

            _letterStyle = Label(18, Color.white, TextAnchor.MiddleCenter);
            // Descenders hang below the tile rather than being cut off.
            _letterStyle.clipping = TextClipping.Overflow;

            _buttonStyle = new GUIStyle(GUI.skin.button) { fontSize = 15, padding = new RectOffset(4, 4, 2, 2) };
            _tabStyle = new GUIStyle(GUI.skin.button) { fontSize = 15, padding = new RectOffset(4, 4, 2, 2) };
            _presetStyle = new GUIStyle(GUI.skin.button) { fontSize = 15, richText = true, clipping = TextClipping.Clip,
                                                           padding = new RectOffset(6, 6, 2, 2) };
            _fieldStyle = new GUIStyle(GUI.skin.textField)
            {
                fontSize = 15,
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(8, 8, 4, 4),
                richText = false,
                clipping = TextClipping.Clip,
            };
        }

        static GUIStyle Label(int size, Color color, TextAnchor alignment)
        {
            return new GUIStyle(GUI.skin.label)
            {
                fontSize = size, alignment = alignment, richText = false, wordWrap = false,
                clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0), normal = { textColor = color },
            };
        }
    }
}
