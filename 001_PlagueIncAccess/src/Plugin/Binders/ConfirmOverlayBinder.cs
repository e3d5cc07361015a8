/*
 * Turns the game's modal confirmation dialog into a screen with an optional title and message line
 * and up to two button items. Bind detaches the game's continue, evolve and accept actions on the
 * dialog and reads its labels and buttons by reflection. It wires Back to hide escapeable dialogs
 * and either pushes the screen onto the overlay stack or makes it active. It then speaks a summary
 * at critical priority. Clicking a button only clicks the game's button; Unbind later restores the
 * detached actions and pops the screen if it was pushed.
 */
using System;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Menu;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for <c>CConfirmOverlay</c>. Presents the modal confirmation
    /// dialog with Yes/No buttons, arrow-key navigation, and title/message
    /// announcement.
    /// </summary>
    public sealed class ConfirmOverlayBinder : IScreenBinder, IBinderContract
    {
        public string TargetTypeName { get { return "CConfirmOverlay"; } }

        public string[] RequiredGameMembers
        {
            get
            {
                return new string[]
                {
                    // Reachability + activation.
                    "CConfirmOverlay.buttonA",
                    "CConfirmOverlay.buttonB",
                    // Labels read by the model.
                    "CConfirmOverlay.buttonAText",
                    "CConfirmOverlay.buttonBText",
                    "CConfirmOverlay.msgTitle",
                    "CConfirmOverlay.msgText",
                };
            }
        }

        private AccessibleScreen _screen;
        private UnityEngine.MonoBehaviour _overlay;
        private AccessibilityCore _core;
        /// <summary>
        /// Records whether Bind pushed the screen onto the overlay stack, so that Unbind pops it
        /// only in that case.
        /// </summary>
        private bool _pushed;
        private readonly CActionMgrGuard _guard = new CActionMgrGuard();

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen)
        {
            _core = core;
            _overlay = gameScreen;

            // A failure to detach is logged and binding goes on, so the dialog still gets a
            // screen.
            try
            {
                _guard.Detach(new string[] { "INPUT_CONTINUE", "SC_INPUT_EVOLVE", "INPUT_ACCEPT" },
                              new UnityEngine.GameObject[] { gameScreen.gameObject });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            _screen = new AccessibleScreen("Confirm", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, allowTabCycle: false, hasSlider: false);

            string title = ReadLabel("msgTitle");
            string message = ReadLabel("msgText");
            // The header item is added only when the title or the message has text; JoinNonEmpty
            // drops the empty part, so title "Exit" with no message gives "Exit".
            if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(message))
            {
                _screen.AddItem(new AccessibleItem(
                    JoinNonEmpty(new[] { title, message }),
                    ItemRole.StaticText));
            }

            UnityEngine.Component buttonA = ResolveField<UnityEngine.Component>("buttonA");
            // ReadLabel returns null for a missing or empty label, so button A falls back to "No";
            // the fallback text is still spoken in the summary even if the button itself is
            // missing and gets no item.
            string textA = ReadLabel("buttonAText") ?? "No";
            if (buttonA != null)
            {
                // A per-button copy, so each lambda clicks its own component.
                var captured = buttonA;
                _screen.AddItem(new AccessibleItem(textA, ItemRole.Button,
                    () => ClickAndAnnounce(captured, textA)));
            }

            UnityEngine.Component buttonB = ResolveField<UnityEngine.Component>("buttonB");
            string textB = ReadLabel("buttonBText") ?? "Yes";
            if (buttonB != null)
            {
                var captured = buttonB;
                _screen.AddItem(new AccessibleItem(textB, ItemRole.Button,
                    () => ClickAndAnnounce(captured, textB)));
            }

            // Backing out does what the game's Exit key does: it closes an escapeable dialog
            // without taking either answer (button A is OK on some dialogs).
            _screen.BackAction = () =>
            {
                // When IsEscapeable is false, Back does nothing; Hide is looked up as a
                // parameterless method, and if it is absent the null-conditional call skips it.
                if (ReflCache.FieldValue<bool>(_overlay, "IsEscapeable"))
                    _overlay.GetType().GetMethod("Hide", Type.EmptyTypes)?.Invoke(_overlay, null);
            };

            // The overlay stack setting is read once per bind; the same value decides how Unbind
            // removes the screen.
            _pushed = AccessibilityMgr.OverlayStackEnabled;
            if (_pushed) core.PushOverlayScreen(_screen);
            else core.SetActiveScreen(_screen);

            // Example: title "Exit", message "Quit to menu", buttons "No" and "Yes" give "Confirm.
            // Exit. Quit to menu. No or Yes. Arrow keys to navigate, Enter to confirm." An empty
            // title or message is left out.
            var sb = new StringBuilder();
            sb.Append("Confirm. ");
            if (!string.IsNullOrEmpty(title)) { sb.Append(title); sb.Append(". "); }
            if (!string.IsNullOrEmpty(message)) { sb.Append(message); sb.Append(". "); }
            sb.Append(textA); sb.Append(" or "); sb.Append(textB);
            sb.Append(". Arrow keys to navigate, Enter to confirm.");
            core.Output(sb.ToString(), Speech.SpeechPriority.Critical, group: null, interrupt: true);

            PIALog.Info("ConfirmOverlayBinder bound. A='" + textA + "' B='" + textB + "'");
        }

        public void Unbind()
        {
            // Game input is restored before the screen is popped, and each step is guarded so that
            // the references are still cleared.
            try { _guard.Restore(); } catch { }

            if (_pushed && _screen != null)
            {
                // Pops the same screen instance that Bind pushed.
                try { _core?.PopOverlayScreen(_screen); } catch { }
            }
            _pushed = false;
            _screen = null;
            _overlay = null;
            _core = null;
        }

        public void Refresh()
        {
            // Dialog is one-shot; nothing to refresh.
        }

        /// <summary>
        /// Click the Yes/No button and log the chosen answer. The overlay is
        /// not popped here; that happens in <see cref="Unbind"/>.
        /// </summary>
        private void ClickAndAnnounce(UnityEngine.Component button, string label)
        {
            // Click errors are logged rather than thrown back into the input handling that called
            // the item.
            try
            {
                NguiClick.Click(button);
                PIALog.Info("ConfirmOverlayBinder: clicked " + label);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Looks up a public or non-public instance field on the overlay. It returns null when the
        /// field is missing, when the value is not a T, or when reflection throws.
        /// </summary>
        private T ResolveField<T>(string name) where T : class
        {
            try
            {
                FieldInfo fi = _overlay.GetType().GetField(name,
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                return fi != null ? fi.GetValue(_overlay) as T : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads the named field as a Component, then that component's "text" property by
        /// reflection; empty text is turned into null so that callers can apply defaults with ??.
        /// </summary>
        private string ReadLabel(string fieldName)
        {
            try
            {
                FieldInfo fi = _overlay.GetType().GetField(fieldName,
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                UnityEngine.Component label = fi != null ? fi.GetValue(_overlay) as UnityEngine.Component : null;
                if (label == null) return null;
                PropertyInfo prop = label.GetType().GetProperty("text");
                string text = prop != null ? prop.GetValue(label, null) as string : null;
                return string.IsNullOrEmpty(text) ? null : text;
            }
            catch { return null; }
        }

        /// <summary>
        /// Joins the non-empty parts with ". ", for example ("Exit", "", "Sure") gives "Exit.
        /// Sure"; if every part is empty it returns an empty string.
        /// </summary>
        private static string JoinNonEmpty(params string[] parts)
        {
            var sb = new StringBuilder();
            foreach (var p in parts)
            {
                if (string.IsNullOrEmpty(p)) continue;
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(p);
            }
            return sb.ToString();
        }
    }
}
