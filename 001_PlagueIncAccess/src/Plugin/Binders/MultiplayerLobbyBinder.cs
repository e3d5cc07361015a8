using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// MultiplayerLobbyScreen (the Search round, page 2 of 2). Walks the
    /// two player slot blocks and the status block; ready is a real
    /// toggle, opponent edits and disconnects auto-change state.
    ///
    /// `T` (<see cref="LogicalAction.ReadMpStatus"/>) is the awareness
    /// read: one utterance of the current state, the countdown, opponent
    /// status / ready / edit changes and difficulty. Countdown milestones
    /// (30 / 10 / 5) are announced by the per-frame hook.
    /// </summary>
    public sealed class MultiplayerLobbyBinder : IScreenBinder, IBinderContract
    {
        private AccessibilityCore _core;
        private LobbyScreen _screen;
        private MonoBehaviour _gameScreen;

        private Component _mySlot;       // LobbyPlayerMySlotUI
        private Component _oppSlot;       // LobbyPlayerOpponentSlotUI
        private Component _statusUi;      // LobbyGameModeStatusUI
        private Component _nameInput;     // LobbyPlayerMySlotUI.diseaseNameInput (UIInput)
        /// <summary>The "Disease name" box button, for mouse fallback.</summary>
        private Component _nameBtn;
        private PropertyInfo _nameValueProp;
        private PropertyInfo _nameDefaultProp;
        private PropertyInfo _nameSelectProp;
        private PropertyInfo _nameIsSelProp;

        /// <summary>Last state name / readiness signature, for change detection.</summary>
        private string _lastState = "";
        private string _lastSig = "";

        /// <summary>
        /// Last countdown milestone announced (30, 10, 5), so each is spoken
        /// once as the timer crosses it.
        /// </summary>
        private int _lastMilestone = int.MaxValue;

        public string TargetTypeName => "MultiplayerLobbyScreen";

        public string[] RequiredGameMembers => new[]
        {
            "MultiplayerLobbyScreen.currentUIState",
            "MultiplayerLobbyScreen.myPlayerSlotUI",
            "MultiplayerLobbyScreen.opponentPlayerSlotUI",
            "MultiplayerLobbyScreen.gameModeStatusUI",
            "MultiplayerLobbyScreen.activeGamesLabel",
            "LobbyGameModeStatusUI.p1StatusToggle",
            "LobbyGameModeStatusUI.quickMatchButton",
            "LobbyGameModeStatusUI.practiceMatchButton",
            "LobbyGameModeStatusUI.startPracticeGameButton",
            "LobbyGameModeStatusUI.inviteFriendButton",
            "LobbyGameModeStatusUI.sendInviteButton",
            "LobbyGameModeStatusUI.cancelSearchButton",
            "LobbyGameModeStatusUI.quitGameButton",
            "LobbyGameModeStatusUI.backToMenuButton",
            "LobbyGameModeStatusUI.gameStatusLabel",
            "LobbyGameModeStatusUI.gameStatusTimerLabel",
            "LobbyGameModeStatusUI.difficultyToggles",
            "LobbyGameModeStatusUI.difficultyTogglesRoot",
            "LobbyGameModeStatusUI.difficultyStatusLabel",
            "LobbyGameModeStatusUI.difficultyPresetLabel",
            "LobbyPlayerMySlotUI.diseaseNameInput",
            "LobbyPlayerMySlotUI.diseaseNameBtn",
            "LobbyPlayerMySlotUI.editPlagueBtn",
            "LobbyPlayerBaseSlotUI.headerLabel",
            "LobbyPlayerOpponentSlotUI.readyInfo",
            "LobbyPlayerOpponentSlotUI.editingInfo",
            "LobbyPlayerOpponentSlotUI.searchingInfo",
            "LobbyPlayerOpponentSlotUI.preFriendInfo"
        };

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;

            _mySlot = GetField<Component>(gameScreen, "myPlayerSlotUI");
            _oppSlot = GetField<Component>(gameScreen, "opponentPlayerSlotUI");
            _statusUi = GetField<Component>(gameScreen, "gameModeStatusUI");
            ResolveNameBox();

            // Guard the enter. MultiplayerLobbyScreen.OnEnterScreen runs every
            // time a round is pushed, also its SETUP round. Without the guard it
            // jumps focus to "Ready up" just for setup's edit-plague button to
            // inherit that focus, so pressing SPACE to edit reads back as "Ready
            // up ... on" and a second press drops you back to the levels.
            try { MpLobbyEnterGuard.Arm(gameScreen != null ? gameScreen.gameObject : null); }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }

            _screen = new LobbyScreen(this, core.Speech, core.Input);

            DefaultKeyMap.Apply(_screen, gameScreen, false, false);
            // Binds key code 32 with the second modifier flag set to the status read. This sits
            // next to the plain T handled in LobbyScreen.HandleText.
            _screen.Context.Bind(new KeyChord(32, false, true, false), LogicalAction.ReadMpStatus);

            // Seeds the last state so the state already showing on enter is not announced as a
            // change on the first tick.
            _lastState = ReadStateName();
            _lastSig = "";
            // Resets the countdown tracking so a milestone spoken in an earlier bind can be spoken
            // again.
            _lastMilestone = int.MaxValue;
            Rebuild();

            core.SetActiveScreen(_screen);
        }

        public void Refresh() => Rebuild();

        public void Unbind()
        {
            // Keep the snap; the enter this round pushes lands right after the
            // one Unbind is answering, so a clear here is wiped before it is read.
            MpLobbyEnterGuard.ScheduleRelease();
            // Nulls the screen and game screen so LobbyTick and Rebuild return early if they run
            // after unbind.
            _screen = null;
            _gameScreen = null;
            _core = null;
            _mySlot = _oppSlot = _statusUi = null;
            _nameInput = null;
            _nameBtn = null;
            _nameValueProp = _nameDefaultProp = _nameSelectProp = _nameIsSelProp = null;
        }

        /// <summary>
        /// Per-frame hook from MultiplayerLobbyScreen.Update: announces state
        /// transitions and the countdown milestones so a blind player does
        /// not have to guess the matchmaking lifecycle or miss it.
        /// </summary>
        public void LobbyTick()
        {
            if (_screen == null || _gameScreen == null) return;

            string state = ReadStateName();
            if (state != _lastState)
            {
                _lastState = state;
                // A new state re-arms the milestones, so a countdown in the next state can
                // announce 30, 10 and 5 again.
                _lastMilestone = int.MaxValue;
                string friendly = FriendlyState(state);
                if (!string.IsNullOrEmpty(friendly))
                    _core.Speech.Speak(friendly, SpeechPriority.UI, "mp-state", false);
            }

            int timer = ReadTimerSeconds();
            if (timer >= 0)
            {
                // Picks the lowest milestone the timer has reached: above 30 maps to none, 11 to
                // 30 maps to 30, 6 to 10 maps to 10, and 0 to 5 maps to 5. A timer at 7 yields 10.
                int milestone = timer > 30 ? int.MaxValue : (timer > 10 ? 30 : (timer > 5 ? 10 : 5));
                // Speaks only when the milestone is lower than the last one spoken, so each of 30,
                // 10 and 5 is said once per countdown. A timer that starts at 8 says "10 seconds."
                // at once and skips 30.
                if (milestone < _lastMilestone && timer <= milestone)
                {
                    _lastMilestone = milestone;
                    _core.Speech.Speak(milestone.ToString() + " seconds.", SpeechPriority.UI, "mp-timer", false);
                }
                // Re-arm for the next match when the timer jumps back up.
                if (timer > 30) _lastMilestone = int.MaxValue;
            }

            // The windowless mutation (edit-plague commits, difficulty changes)
            // also lands here: a changed signature folds the new value into the row.
            string sig = ComputeSignature();
            if (sig != _lastSig)
            {
                _lastSig = sig;
                // Captures the focused row's label before Rebuild clears the items, so focus can
                // be put back on the same row by name afterwards.
                string label = _screen.Current != null ? _screen.Current.Label : null;
                Rebuild();
                // Looks the row up by label, not by index, because Rebuild can add or drop rows
                // and shift the indices.
                if (label != null) _screen.TryFocusLabel(label);
            }
        }

        // -- items -------------------------------------------------------------

        /// <summary>
        /// Builds the menu rows from <see cref="LobbyModel"/>. Each row's
        /// Commit/Detail delegate comes from the model; a row without a
        /// commit is read as static text.
        /// </summary>
        private bool TryBuildFromModel()
        {
            try
            {
                LobbyModel.Attach(_core);
                LobbyModel.Refresh();
                // With no model rows this returns false, and Rebuild falls back to the fixed
                // per-role layout.
                if (LobbyModel.Count == 0) return false;   // gate down: method path stays

                foreach (var row in LobbyModel.Rows)
                {
                    // Copies the loop variable so each delegate keeps its own row.
                    var r = row;
                    var item = new AccessibleItem(r.Label,
                        r.Commit != null ? ItemRole.Button : ItemRole.StaticText,
                        null)
                    {
                        DescriptionProvider = () => r.Detail != null ? r.Detail() : null,
                        OnActivate = () => { if (r.Commit != null) r.Commit(); }
                    };
                    _screen.AddItem(item);
                }
                return true;
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); return false; }
        }

        /// <summary>One-line renderer for the deep self-test (no speech).</summary>
        internal string ModelStatusLine()
        {
            try { return LobbyModel.StatusLine(); }
            catch { return null; }
        }

        private void Rebuild()
        {
            if (_screen == null || _gameScreen == null) return;
            _screen.ClearItems();
            // Takes the baseline before the rows are built, so LobbyTick sees no change right
            // after a rebuild and does not loop into another one.
            _lastSig = ComputeSignature(); // baseline for the tick's change detection

            // Windowless path: model rows in place of the fixed per-role layout.
            if (TryBuildFromModel()) { AddDiseaseNameItem(); return; }

            // Ready up (the per-frame label, not the UILabel headerLabel)
            AddReadyItem();

            // My disease (page 2)
            _screen.AddItem(new AccessibleItem("My disease", ItemRole.GroupHeader, null));
            AddDiseaseNameItem();
            AddButtonItem("Edit plague", _mySlot, "editPlagueBtn");

            // Opponent
            _screen.AddItem(new AccessibleItem("Opponent", ItemRole.GroupHeader, null));
            AddOpponentStateItem();
            EnumerateDifficultyToggles();

            // Actions
            _screen.AddItem(new AccessibleItem("Actions", ItemRole.GroupHeader, null));
            AddButtonItem("Quick match", _statusUi, "quickMatchButton");
            AddButtonItem("Practice match", _statusUi, "practiceMatchButton");
            AddButtonItem("Start practice game", _statusUi, "startPracticeGameButton");
            AddButtonItem("Invite friend", _statusUi, "inviteFriendButton");
            AddButtonItem("Send invite", _statusUi, "sendInviteButton");
            AddButtonItem("Cancel search", _statusUi, "cancelSearchButton");
            AddButtonItem("Quit game", _statusUi, "quitGameButton");
            AddButtonItem("Back to menu", _statusUi, "backToMenuButton");

            // Status (the mousepad description, verbatim)
            AddStatusLabel("Status", _statusUi, "gameStatusLabel");
        }

        private string ComputeSignature()
        {
            var sb = new System.Text.StringBuilder(64);
            sb.Append(ReadStateName());
            AppendLive(sb, _statusUi, "p1StatusToggle");
            AppendLive(sb, _statusUi, "quickMatchButton");
            AppendLive(sb, _statusUi, "practiceMatchButton");
            AppendLive(sb, _statusUi, "startPracticeGameButton");
            AppendLive(sb, _statusUi, "inviteFriendButton");
            AppendLive(sb, _statusUi, "sendInviteButton");
            AppendLive(sb, _statusUi, "cancelSearchButton");
            AppendLive(sb, _statusUi, "quitGameButton");
            AppendLive(sb, _statusUi, "backToMenuButton");
            AppendLive(sb, _statusUi, "difficultyTogglesRoot");
            AppendLive(sb, _mySlot, "editPlagueBtn");
            try
            {
                // Counts the name box as live only when it is both enabled and active. The editing
                // lock flips enabled, so that lock also changes the signature.
                Behaviour nameInput = _nameInput as Behaviour;
                sb.Append(nameInput != null && nameInput.enabled && nameInput.gameObject.activeInHierarchy ? '1' : '0');
            }
            catch { sb.Append('0'); }
            return sb.ToString();
        }

        private static void AppendLive(StringBuilder sb, Component owner, string fieldName)
        {
            bool live = false;
            try
            {
                FieldInfo fInfo = owner?.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object val = fInfo != null ? fInfo.GetValue(owner) : null;
                GameObject go = val as GameObject;
                // The field may hold a GameObject, such as the toggle root, or a component, such
                // as a button. Both end up as a GameObject for the active check.
                if (!(val is GameObject))
                {
                    // Component root (UIButton etc. is a Component) lifts to its gameObject.
                    go = (val as Component)?.gameObject;
                }
                live = go != null && go.activeInHierarchy;
            }
            catch { }
            // Appends exactly one character per field, so each position in the signature always
            // stands for the same field.
            sb.Append(live ? '1' : '0');
        }

        // -- rows --------------------------------------------------------------

        private void AddReadyItem()
        {
            var toggle = GetField<Component>(_statusUi, "p1StatusToggle");
            if (toggle == null || !toggle.gameObject.activeInHierarchy) return;

            var captured = toggle;
            var ready = new AccessibleItem(
                "Ready up",
                ItemRole.Toggle,
                () =>
                {
                    // The game disables this toggle while you are editing the
                    // plague. Pressing it then is a silent dead key (no click,
                    // nothing logged). Say what to do instead.
                    var tb = captured as Behaviour;
                    // A disabled toggle is the game's editing lock. The press is turned into
                    // spoken advice and the value is left alone.
                    if (tb != null && !tb.enabled)
                    {
                        _core.Speech.Speak("Finish editing your plague first, then ready up.", SpeechPriority.UI, null, true);
                        return;
                    }
                    // Reads the current value and flips it, so the spoken confirmation matches the
                    // value that was written.
                    bool newValue = !ReadToggleValue(captured);
                    try
                    {
                        // Writes the value property directly. If the property is missing, the
                        // null-conditional makes this a silent no-op and no click is sent. The
                        // click is sent only when the write throws.
                        captured.GetType().GetProperty("value")?.SetValue(captured, newValue, null);
                    }
                    catch { NguiClick.Click(captured); }   // mouse-path parity fallback
                    _core.Speech.Speak(newValue ? "Ready. Waiting for your opponent." : "Ready cancelled.",
                        SpeechPriority.UI, null, true);
                })
            {
                ValueProvider = () => ReadToggleValue(captured) ? "on" : "off",
                Description = "Marks you ready to start. The match begins when both players are ready, or when the lobby countdown runs out."
            };
            _screen.AddItem(ready);
        }

        private static bool ReadToggleValue(Component toggle)
        {
            try
            {
                object v = toggle.GetType().GetProperty("value")?.GetValue(toggle, null);
                // Any value that is not a boxed true, including null or a missing property, counts
                // as off.
                return v is bool b && b;
            }
            catch { return false; }
        }

        private string ReadStateName()
        {
            try
            {
                // Reads only the non-public field. Any failure gives "", which FriendlyState maps
                // to no announcement.
                FieldInfo f = _gameScreen?.GetType().GetField("currentUIState", BindingFlags.Instance | BindingFlags.NonPublic);
                return f != null ? f.GetValue(_gameScreen)?.ToString() ?? "" : "";
            }
            catch { return ""; }
        }

        /// <summary>Plain-English version of one matchmaking state, for the announcement.</summary>
        private static string FriendlyState(string state)
        {
            switch (state)
            {
                case "LobbyEntrance": return "Lobby. Set up your plague, then press Enter on Ready up.";
                case "SearchingForPlayers": return "Searching for an opponent.";
                case "WaitingForFriends": return "Waiting for your friend to join.";
                case "ConnectingToFriend": return "Connecting.";
                case "WaitingToStart": return "Opponent found. Edit your plague, then press Enter on Ready up.";
                case "PlayersReadied": return "Both players ready. Match starting soon.";
                case "StartingGame": return "Match starting now.";
                case "StartingPractice": return "Practice match starting now.";
                default: return null;
            }
        }

        /// <summary>The countdown label, parsed to whole seconds; -1 if hidden/unreadable.</summary>
        private int ReadTimerSeconds()
        {
            try
            {
                FieldInfo f = _statusUi?.GetType().GetField("gameStatusTimerLabel",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Component c = f != null ? f.GetValue(_statusUi) as Component : null;
                if (c == null || !c.gameObject.activeInHierarchy) return -1;
                string t = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                if (string.IsNullOrEmpty(t)) return -1;
                int v = 0; bool any = false;
                // Joins every digit in the text into one number and ignores the rest. "0:15" reads
                // as 15, but "1:05" would read as 105, so this assumes the label shows whole
                // seconds.
                foreach (char ch in t)
                { if (ch >= '0' && ch <= '9') { v = v * 10 + (ch - '0'); any = true; } }
                // Returns -1 when the text has no digits, so callers treat that the same as a
                // hidden label.
                return any ? v : -1;
            }
            catch { return -1; }
        }

        /// <summary>
        /// One-shot spoken reconstruction, the blind equivalent of opening
        /// the pause browser on the Search round: state, countdown,
        /// opponent name / ready / editing, difficulty lines, button
        /// sentence, game status. Reads fresh each time.
        /// </summary>
        internal void SpeakLobbyStatus()
        {
            var sb = new System.Text.StringBuilder(192);
            string friendly = FriendlyState(ReadStateName());
            if (!string.IsNullOrEmpty(friendly)) sb.Append(friendly);

            int timer = ReadTimerSeconds();
            if (timer >= 0) sb.Append(' ').Append(timer).Append(" seconds on the clock.");

            // Each piece is added only when its label is active and non-empty, so hidden parts of
            // the lobby are skipped instead of being read as blanks.
            string opp = ReadLiveLabel(_oppSlot, "headerLabel");
            if (!string.IsNullOrEmpty(opp)) sb.Append(" Opponent: ").Append(opp).Append('.');
            string oppState = OpponentStateText();
            if (!string.IsNullOrEmpty(oppState)) sb.Append(' ').Append(oppState).Append('.');

            string diff = ReadLiveLabel(_statusUi, "difficultyStatusLabel");
            // Falls back to the preset label when the status label is hidden or empty.
            if (string.IsNullOrEmpty(diff)) diff = ReadLiveLabel(_statusUi, "difficultyPresetLabel");
            if (!string.IsNullOrEmpty(diff)) sb.Append(" Difficulty: ").Append(diff).Append('.');

            string status = ReadLiveLabel(_statusUi, "gameStatusLabel");
            if (!string.IsNullOrEmpty(status)) sb.Append(' ').Append(status).Append('.');
            string games = ReadLiveLabel(_gameScreen, "activeGamesLabel");
            if (!string.IsNullOrEmpty(games)) sb.Append(' ').Append(games).Append('.');

            // Guarantees that T always produces speech, even when every read fails.
            if (sb.Length == 0) sb.Append("Lobby status unavailable.");
            _core.Speech.Speak(sb.ToString(), SpeechPriority.UI, null, true);
        }

        private static string ReadLiveLabel(Component owner, string fieldName)
        {
            try
            {
                FieldInfo f = owner?.GetType().GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Component c = f != null ? f.GetValue(owner) as Component : null;
                if (c == null || !c.gameObject.activeInHierarchy) return null;
                string t = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                return string.IsNullOrEmpty(t) ? null : t.Trim();
            }
            catch { return null; }
        }

        /// <summary>Which of the opponent state panels is showing, in words.</summary>
        private string OpponentStateText()
        {
            try
            {
                Component slot = _oppSlot;
                if (slot == null) return "";
                Type t = slot.GetType();
                // The two arrays are parallel and checked in order, so the first active panel
                // wins. Ready takes precedence if more than one panel is showing.
                for (int i = 0; i < s_oppStateFields.Length; i++)
                {
                    FieldInfo f = t.GetField(s_oppStateFields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    GameObject go = f != null ? f.GetValue(slot) as GameObject : null;
                    if (go != null && go.activeInHierarchy) return s_oppStateTexts[i];
                }
            }
            catch { }
            return "";
        }

        private static readonly WindowlessLobbyScreen LobbyModel = new WindowlessLobbyScreen();

        private static readonly string[] s_oppStateFields = { "readyInfo", "editingInfo", "searchingInfo", "preFriendInfo" };
        private static readonly string[] s_oppStateTexts = { "Opponent is ready", "Opponent is editing their plague", "Searching for an opponent", "Waiting for your friend to join" };

        private void AddOpponentStateItem()
        {
            if (_oppSlot == null) return;
            // One item reconstructing whichever of the opponent states is
            // currently active (ready / editing / searching / pre-friend).
            // These are GameObjects, not UILabels, so their text cannot be
            // read directly.
            _screen.AddItem(new AccessibleItem("Opponent status", ItemRole.StaticText, null)
            {
                ValueProvider = OpponentStateText
            });
        }

        /// <summary>
        /// The Difficulty block on the Search round: a group header over
        /// one button per visible difficulty toggle, each named by its
        /// first active label. Skipped while the toggle root is hidden.
        /// </summary>
        private void EnumerateDifficultyToggles()
        {
            if (_statusUi == null) return;
            // The block sits hidden outside search.
            var root = GetField<GameObject>(_statusUi, "difficultyTogglesRoot");
            // A null root does not skip the block. Only a root that is found and inactive does.
            if (root != null && !root.activeInHierarchy) return;
            var toggles = GetField<Array>(_statusUi, "difficultyToggles");
            if (toggles == null || toggles.Length == 0) return;

            _screen.AddItem(new AccessibleItem("Difficulty", ItemRole.GroupHeader, null));
            for (int i = 0; i < toggles.Length; i++)
            {
                var t = toggles.GetValue(i) as Component;
                if (t == null || !t.gameObject.activeInHierarchy) continue;
                // the button's own text child names the preset-to-be
                string tText = FindFirstActiveLabel(t.transform) ?? ("Difficulty " + (i + 1));

                var captured = t;
                var item = new AccessibleItem(tText, ItemRole.Button, () =>
                {
                    // activate by writing the radio's value like a mouse click
                    // does; NguiClick fallback
                    try
                    {
                        var p = captured.GetType().GetProperty("value");
                        // Rebuilds after the write, because picking a difficulty can change which
                        // rows and toggles are shown.
                        if (p != null) { p.SetValue(captured, true, null); Rebuild(); return; }
                    }
                    catch { }
                    NguiClick.Click(captured);
                    Rebuild();
                })
                {
                    ValueProvider = () =>
                    {
                        try
                        {
                            object v = captured.GetType().GetProperty("value")?.GetValue(captured, null);
                            // Only the selected toggle speaks a value. The others speak nothing
                            // instead of "not selected".
                            return (v is bool b && b) ? "selected" : null;
                        }
                        catch { return null; }
                    }
                };
                _screen.AddItem(item);
            }
        }

        private void AddStatusLabel(string display, Component owner, string fieldName)
        {
            if (owner == null) return;
            // The field is looked up once, but the label is read fresh each time the row is
            // spoken.
            var field = owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) return;

            var item = new AccessibleItem(display, ItemRole.StaticText, null)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        Component lbl = field.GetValue(owner) as Component;
                        // Returns "" rather than null, so a hidden status row reads as empty.
                        if (lbl == null) return "";
                        if (!lbl.gameObject.activeInHierarchy) return "";
                        return lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            };
            _screen.AddItem(item);
        }

        private void ResolveNameBox()
        {
            _nameInput = GetField<Component>(_mySlot, "diseaseNameInput");
            _nameBtn = GetField<Component>(_mySlot, "diseaseNameBtn");
            // Clears the cached properties first, so a rebind where the name box is absent does
            // not keep the previous input's accessors.
            _nameValueProp = _nameDefaultProp = _nameSelectProp = _nameIsSelProp = null;
            if (_nameInput == null) return;
            try
            {
                Type t = _nameInput.GetType();
                _nameValueProp = t.GetProperty("value");
                _nameDefaultProp = t.GetProperty("defaultText");
                _nameSelectProp = t.GetProperty("selected");
                _nameIsSelProp = t.GetProperty("isSelected");
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        /// <summary>
        /// Why the game will not let the name box be edited right now, or
        /// null when it is safe to focus. Checks the lobby state and the
        /// name box's own enabled / visible flags, so the refusal can be
        /// spoken up front instead of surfacing as a silent dead keystroke.
        /// </summary>
        private string NameGateReason()
        {
            if (_nameInput == null) return "the name box is not on this screen";
            string state = ReadStateName();
            // The state is checked before the box's own flags, so the spoken reason names the
            // lobby phase when that is the cause.
            if (state == "LobbyEntrance" || state == "Init") return "start looking for a match first";
            if (state == "PlayersReadied" || state == "StartingGame") return "your plague is locked in, the match is starting";
            try
            {
                Behaviour b = _nameInput as Behaviour;
                if (b != null && !b.enabled) return "the game has locked the name box";
                if (!_nameInput.gameObject.activeInHierarchy) return "the name box is not on screen yet";
            }
            catch { }
            return null;
        }

        /// <summary>The typed value, or null when it is empty / the placeholder hint.</summary>
        private string TypedDiseaseName()
        {
            try
            {
                if (_nameInput == null || _nameValueProp == null) return null;
                string v = _nameValueProp.GetValue(_nameInput, null) as string;
                if (string.IsNullOrEmpty(v)) return null;
                string def = _nameDefaultProp?.GetValue(_nameInput, null) as string;
                // A value equal to the placeholder hint, compared ignoring case and outer spaces,
                // counts as unnamed.
                if (!string.IsNullOrEmpty(def) && string.Equals(v.Trim(), def.Trim(), StringComparison.OrdinalIgnoreCase))
                    return null; // still shows the proposed-name hint
                return v.Trim();
            }
            catch { return null; }
        }

        private bool NameBoxHasFocus()
        {
            try
            {
                if (_nameInput == null || _nameIsSelProp == null) return false;
                object v = _nameIsSelProp.GetValue(_nameInput, null);
                return v is bool b && b;
            }
            catch { return false; }
        }

        private void AddDiseaseNameItem()
        {
            string gate = NameGateReason();
            // The gate is checked when the row is built, so the "unavailable" label can be out of
            // date until the next rebuild. FocusDiseaseName checks again on press.
            var item = new AccessibleItem(gate == null ? "Disease name" : "Disease name, unavailable, " + gate, ItemRole.TextInput, null)
            {
                ValueProvider = () => TypedDiseaseName() ?? "not named yet",
                Description = "Press Enter to start typing your plague's name, then press Enter again to finish. Until you name it, the game uses a default name.",
                OnActivate = FocusDiseaseName
            };
            _screen.AddItem(item);
        }

        private void FocusDiseaseName()
        {
            string gate = NameGateReason();
            if (gate != null)
            {
                _core.Speech.Speak("The disease name cannot be changed right now: " + gate + ".", SpeechPriority.UI, null, true);
                return;
            }
            // Focus attempts escalate. First the selected property is set, then the OnSelect
            // message is sent, then the box button is clicked. Each later step runs only if the
            // box still lacks focus.
            try { _nameSelectProp?.SetValue(_nameInput, true, null); }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }

            // OnSelect message as a second attempt.
            if (!NameBoxHasFocus())
            {
                try { _nameInput.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver); }
                catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            }

            if (!NameBoxHasFocus() && _nameBtn != null)
            {
                // Mouse-path parity: a click on the box selects it.
                try { NguiClick.Click(_nameBtn); }
                catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            }

            if (!NameBoxHasFocus())
            {
                _core.Speech.Speak("The name box would not take focus. Your plague will use its default name.", SpeechPriority.UI, null, true);
                return;
            }
            // Clears input left over from the Enter that activated the row, so that key does not
            // also reach the newly focused box.
            try { UnityEngine.Input.ResetInputAxes(); }
            catch { }
            string current = TypedDiseaseName();
            _core.Speech.Speak("Editing the disease name. " +
                (current == null ? "Not named yet. " : "Currently " + current + ". ") +
                "Type the name, then press Enter to finish.", SpeechPriority.UI, null, true);
        }

        private void AddButtonItem(string label, Component owner, string fieldName)
        {
            if (owner == null) return;
            var field = owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) return;
            var btn = field.GetValue(owner) as Component;
            if (btn == null) return;
            // A button that is hidden on this screen state is left out.
            if (!btn.gameObject.activeInHierarchy) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button,
                () => NguiClick.Click(btn)));
        }

        private static T GetField<T>(object owner, string fieldName) where T : class
        {
            if (owner == null) return null;
            try
            {
                FieldInfo f = owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                return f != null ? f.GetValue(owner) as T : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Depth-first search under <paramref name="root"/> for the first
        /// active UILabel whose text is longer than one character.
        /// </summary>
        private static string FindFirstActiveLabel(Transform root)
        {
            if (root == null) return null;
            var pending = new Stack<Transform>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                Transform node = pending.Pop();
                // An inactive node is skipped together with its whole subtree, because its
                // children are never pushed.
                if (!node.gameObject.activeInHierarchy) continue;
                foreach (Component c in node.GetComponents<Component>())
                {
                    if (c == null || c.GetType().Name != "UILabel") continue;
                    try
                    {
                        string text = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                        // Requires more than one character after trimming, so single-character
                        // labels are passed over.
                        if (!string.IsNullOrEmpty(text) && text.Trim().Length > 1) return text.Trim();
                    }
                    catch { }
                }
                // Children are pushed in order, so they are popped in reverse and the last child
                // is searched first.
                for (int i = 0; i < node.childCount; i++) pending.Push(node.GetChild(i));
            }
            return null;
        }

        // -- screen ------------------------------------------------------------

        private sealed class LobbyScreen : AccessibleScreen
        {
            private readonly MultiplayerLobbyBinder _owner;

            public LobbyScreen(MultiplayerLobbyBinder owner, SpeechMgr speech, InputMgr input)
                : base("Multiplayer Lobby", speech, input)
            {
                _owner = owner;
            }

            public override void HandleAction(LogicalAction action)
            {
                // The status action is handled here before the base class sees it, so it never
                // falls through to default handling.
                if (action == LogicalAction.ReadMpStatus) { _owner.SpeakLobbyStatus(); return; }
                base.HandleAction(action);
            }

            public override void HandleText(char ch)
            {
                // Catches T in either case as typed text, so the status read works even when the
                // key arrives as a character rather than an action.
                if (ch == 'T' || ch == 't') { _owner.SpeakLobbyStatus(); return; }
                base.HandleText(ch);
            }
        }
    }
}
