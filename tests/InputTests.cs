/*
 * Tests of the accessibility core's input path. A RecordingReader backend captures speech, and
 * ListScreen builds a screen with the default key map and makes it active. Keys arrive either as
 * real presses through the engine loop or as KeyChords passed straight to core.OnKey. The cases
 * cover focus after a list is rebuilt, stacked input contexts with and without fall-through, the
 * gate between screens, group and type-ahead navigation, key-map options, notifications and
 * popups, and the on/off toggle.
 */
using System;
using Accessibility;
using PlagueIncAccess;
using PlagueIncAccess.Config;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.ScreenReader;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class InputTests
    {
        /// <summary>
        /// Each call builds a new core with default config and a single reader named "R" unless a
        /// reader is passed in, so tests share no core state.
        /// </summary>
        static AccessibilityCore NewCore(RecordingReader reader = null) =>
            new AccessibilityCore(new AccessibilityConfig(), new IScreenReaderBackend[] { reader ?? new RecordingReader("R") });

        /// <summary>
        /// The key map is applied before any items are added and the screen is made active. Items
        /// keep the order in which they were passed.
        /// </summary>
        static AccessibleScreen ListScreen(AccessibilityCore core, params AccessibleItem[] items)
        {
            var screen = new AccessibleScreen("List", core.Speech, core.Input);
            DefaultKeyMap.Apply(screen);
            foreach (var it in items) screen.AddItem(it);
            core.SetActiveScreen(screen);
            return screen;
        }

        /// <summary>
        /// A chord for an unmodified key, or a shifted one when shift is true.
        /// </summary>
        static KeyChord Key(KeyCode k, bool shift = false) => new KeyChord(k, shift);

        [Fact]
        public void A_pressed_key_reaches_the_active_screen_through_the_engine_and_the_layer()
        {
            // This test uses the shared AccessibilityMgr core rather than NewCore, so keys reach
            // it through the engine's key polling.
            AccessibilityMgr.Initialize();
            AccessibilityCore core = AccessibilityMgr.Core;
            bool activated = false;
            var screen = ListScreen(core, new AccessibleItem("New game"), new AccessibleItem("Options", onActivate: () => activated = true));

            // Each press is followed by two engine steps. The first Down focuses "New game" from
            // no focus, the second moves to "Options", and Return activates it.
            UnityEngine.Input.PressKey(KeyCode.DownArrow);
            EngineLoop.Step(2);
            UnityEngine.Input.PressKey(KeyCode.DownArrow);
            EngineLoop.Step(2);
            UnityEngine.Input.PressKey(KeyCode.Return);
            EngineLoop.Step(2);

            Assert.Equal("Options", screen.Current?.Label);
            Assert.True(activated);
        }

        [Fact]
        public void A_move_after_the_list_is_rebuilt_shorter_than_the_focus_lands_in_the_list()
        {
            var core = NewCore();
            var screen = ListScreen(core, new AccessibleItem("A"), new AccessibleItem("B"), new AccessibleItem("C"));
            // End puts focus on C at index 2. Once the list is rebuilt with two items, Down must
            // land inside the list, on D.
            core.OnKey(Key(KeyCode.End));
            screen.ClearItems();
            screen.AddItem(new AccessibleItem("D"));
            screen.AddItem(new AccessibleItem("E"));

            core.OnKey(Key(KeyCode.DownArrow));

            Assert.Equal("D", screen.Current?.Label);
        }

        [Fact]
        public void A_context_without_fall_through_blocks_keys_it_does_not_bind()
        {
            var core = NewCore();
            var screen = ListScreen(core, new AccessibleItem("A"), new AccessibleItem("B"));
            // With FallThrough, keys that the HUD context does not bind pass to the screen below,
            // so Down still moves the list. F6 is bound, and it is raised as ReadDay through
            // OnAction.
            var hud = new InputContext("HUD") { FallThrough = true };
            LogicalAction? raised = null;
            hud.Bind(KeyCode.F6, LogicalAction.ReadDay);
            core.Input.Push(hud);
            core.Input.OnAction += a => raised = a;

            Assert.True(core.OnKey(Key(KeyCode.DownArrow)));
            Assert.Equal("A", screen.Current.Label);
            Assert.True(core.OnKey(Key(KeyCode.F6)));
            Assert.Equal(LogicalAction.ReadDay, raised);

            // A context pushed without FallThrough swallows Down: OnKey returns false and focus
            // stays on A.
            core.Input.Push(new InputContext("Modal"));
            Assert.False(core.OnKey(Key(KeyCode.DownArrow)));
            Assert.Equal("A", screen.Current.Label);
        }

        [Fact]
        public void The_input_gate_holds_screens_between_two_screens_but_not_overlays()
        {
            var core = NewCore();
            var screen = ListScreen(core, new AccessibleItem("A"), new AccessibleItem("B"));

            // While screens are changing, the screen's keys are held, so Down leaves focus null.
            // An overlay still takes keys. After the overlay is popped, ResetInputGate reopens the
            // screen, and its first Down focuses A.
            core.TransitioningScreens();
            core.OnKey(Key(KeyCode.DownArrow));
            Assert.Null(screen.Current);

            var overlay = new AccessibleScreen("Confirm", core.Speech, core.Input);
            DefaultKeyMap.Apply(overlay);
            overlay.AddItem(new AccessibleItem("Yes"));
            core.PushOverlayScreen(overlay);
            core.OnKey(Key(KeyCode.DownArrow));
            Assert.Equal("Yes", overlay.Current.Label);

            core.PopOverlayScreen(overlay);
            core.ResetInputGate();
            core.OnKey(Key(KeyCode.DownArrow));
            Assert.Equal("A", screen.Current.Label);
        }

        [Fact]
        public void Screen_navigation_stops_at_the_ends_jumps_groups_and_types_ahead()
        {
            var core = NewCore();
            bool ran = false;
            // Two groups in order, Africa then Europe, with one disabled item that has an action
            // to detect whether it runs.
            var screen = ListScreen(core,
                new AccessibleItem("Africa one") { Group = "Africa" },
                new AccessibleItem("Africa two") { Group = "Africa" },
                new AccessibleItem("Europe one") { Group = "Europe", IsDisabled = true, OnActivate = () => ran = true },
                new AccessibleItem("Zed") { Group = "Europe" });

            // MovePrev from no focus goes to the first item. A second MovePrev stays there rather
            // than wrapping.
            screen.HandleAction(LogicalAction.MovePrev);
            Assert.Equal("Africa one", screen.Current.Label);
            screen.HandleAction(LogicalAction.MovePrev);
            Assert.Equal("Africa one", screen.Current.Label);
            screen.HandleAction(LogicalAction.NextGroup);
            Assert.Equal("Europe one", screen.Current.Label);
            // Activate on a disabled item does nothing, so ran stays false.
            screen.HandleAction(LogicalAction.Activate);
            Assert.False(ran);
            screen.HandleAction(LogicalAction.MoveLast);
            // MoveNext on the last item stays put. Later, PrevItemWrap from the first item wraps
            // round to the last.
            screen.HandleAction(LogicalAction.MoveNext);
            Assert.Equal("Zed", screen.Current.Label);
            screen.HandleAction(LogicalAction.PrevGroup);
            Assert.Equal("Africa one", screen.Current.Label);
            screen.HandleAction(LogicalAction.PrevItemWrap);
            Assert.Equal("Zed", screen.Current.Label);
            // Type-ahead ignores case: 'A' jumps to the first label starting with A, and 'a' typed
            // again moves on to the next match.
            screen.HandleText('A');
            Assert.Equal("Africa one", screen.Current.Label);
            screen.HandleText('a');
            Assert.Equal("Africa two", screen.Current.Label);
        }

        [Fact]
        public void Key_map_options_bind_what_their_names_say()
        {
            var core = NewCore();
            var plain = new AccessibleScreen("Plain", core.Speech, core.Input);
            DefaultKeyMap.Apply(plain);
            var slider = new AccessibleScreen("Slider", core.Speech, core.Input);
            // This screen drops list arrows but binds Left to NudgeLeft and Escape to Back. With
            // Tab cycling off, only ctrl+Tab stays bound.
            DefaultKeyMap.Apply(slider, listNav: false, hasSlider: true, escapeBack: true, allowTabCycle: false);
            var noBack = new AccessibleScreen("Result", core.Speech, core.Input);
            // skipBack removes Backspace and isList false removes Home, while Down stays bound.
            DefaultKeyMap.Apply(noBack, skipBack: true, isList: false);

            // By default Backspace is bound, Escape is not, and Tab moves to the next screen tab.
            Assert.True(plain.Context.TryGetAction(Key(KeyCode.Backspace), out _));
            Assert.False(plain.Context.TryGetAction(Key(KeyCode.Escape), out _));
            Assert.True(plain.Context.TryGetAction(Key(KeyCode.Tab), out var tab) && tab == LogicalAction.NextScreenTab);

            Assert.False(slider.Context.TryGetAction(Key(KeyCode.UpArrow), out _));
            Assert.True(slider.Context.TryGetAction(Key(KeyCode.LeftArrow), out var left) && left == LogicalAction.NudgeLeft);
            Assert.True(slider.Context.TryGetAction(Key(KeyCode.Escape), out var esc) && esc == LogicalAction.Back);
            Assert.False(slider.Context.TryGetAction(Key(KeyCode.Tab), out _));
            Assert.True(slider.Context.TryGetAction(new KeyChord(KeyCode.Tab, control: true), out _));

            Assert.False(noBack.Context.TryGetAction(Key(KeyCode.Backspace), out _));
            Assert.False(noBack.Context.TryGetAction(Key(KeyCode.Home), out _));
            Assert.True(noBack.Context.TryGetAction(Key(KeyCode.DownArrow), out _));
        }

        [Fact]
        public void Enter_runs_an_armed_notification_once_and_a_popup_takes_keys_until_hidden()
        {
            var reader = new RecordingReader("R");
            var core = NewCore(reader);
            bool activated = false;
            var screen = ListScreen(core, new AccessibleItem("Play", onActivate: () => activated = true));
            screen.HandleAction(LogicalAction.MoveFirst);
            int dismissed = 0;

            // An armed notification takes the first Enter in place of the focused item, and it
            // runs only once.
            core.SetNotification(() => dismissed++);
            core.OnKey(Key(KeyCode.Return));
            Assert.Equal(1, dismissed);
            Assert.False(activated);

            // While shown, the popup takes Enter and runs its callback. After HideUI, the next
            // Enter reaches "Play" again.
            var popup = new TutorialPopupUI("Pick a country.", "OK", () => dismissed++);
            core.ShowUI(popup);
            core.OnKey(Key(KeyCode.Return));
            Assert.Equal(2, dismissed);
            core.HideUI(popup);
            core.OnKey(Key(KeyCode.Return));
            Assert.True(activated);
        }

        [Fact]
        public void Turning_the_layer_off_silences_its_output()
        {
            var reader = new RecordingReader("R");
            var core = NewCore(reader);
            // Both toggles announce themselves. Output sent while the layer is off is dropped, so
            // WaitFor(3) sees only three lines.
            core.ToggleEnabled();
            core.Output("unheard");
            core.ToggleEnabled();
            core.Output("heard");

            Assert.Equal(new[] { "Accessibility off.", "Accessibility on.", "heard" }, reader.WaitFor(3));
        }
    }
}
