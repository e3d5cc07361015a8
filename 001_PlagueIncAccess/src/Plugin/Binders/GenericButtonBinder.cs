/*
 * Builds a generic button list for any game screen or popup lacking a dedicated binder. Bind
 * collects clickable widgets in two passes that share a seen set. The first pass takes the
 * screen's typed button fields, labelled from the field name. The second takes button and
 * text-input components under its transform, labelled from their UILabel text. The finished screen
 * is either pushed as an overlay or made the active screen, and Unbind pops it only if it was
 * pushed.
 */
using System;
using Accessibility;
using PlagueIncAccess.Input;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Fallback binder for screens without a handwritten binder. Walks the MonoBehaviour's UIButton fields and
    /// its descendant button components, and activates each via NguiClick.
    /// 
    /// When asOverlay is true (and the overlay stack is enabled), the resulting screen is pushed over the active
    /// screen rather than replacing it, and BindsAsOverlay returns true.
    /// </summary>
    public sealed class GenericButtonBinder : IOverlayBinder
    {
        private readonly string _typeName;
        private readonly string _displayName;
        private readonly bool _asOverlay;
        private AccessibleScreen _screen;
        private AccessibilityCore _core;
        private bool _pushed;

        public GenericButtonBinder(string typeName, string displayName, bool asOverlay = false)
        {
            _typeName = typeName;
            _displayName = displayName;
            _asOverlay = asOverlay;
        }

        public string TargetTypeName { get { return _typeName; } }
        /// <summary>
        /// True only when the constructor asked for an overlay and the global overlay stack is
        /// enabled.
        /// </summary>
        public bool BindsAsOverlay { get { return _asOverlay && Accessibility.AccessibilityMgr.OverlayStackEnabled; } }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _screen = new AccessibleScreen(_displayName, core.Speech, core.Input);
            Plugin.Binders.DefaultKeyMap.Apply(_screen, gameScreen);

            // Pass 1: typed UIButton / UIImageButton fields owned by the gameScreen.
            var seen = new System.Collections.Generic.HashSet<object>();
            var fields = gameScreen.GetType().GetFields(System.Reflection.BindingFlags.Instance |
                                                         System.Reflection.BindingFlags.Public |
                                                         System.Reflection.BindingFlags.NonPublic);
            foreach (var fi in fields)
            {
                if (fi.FieldType == null) continue;
                var typeName = fi.FieldType.Name;
                // Matching is by exact type name, so subclasses of UIButton or UIImageButton are
                // not picked up in this pass.
                if (typeName != "UIButton" && typeName != "UIImageButton") continue;
                object btn = fi.GetValue(gameScreen);
                if (btn == null) continue;
                // Recorded so pass 2 does not add the same component again under its label text.
                seen.Add(btn);
                var label = HumanizeFieldName(fi.Name);
                AddButton(label, btn);
            }

            // Pass 2: any UIButton, UIImageButton or UIInput component attached to a descendant GameObject of the
            // MonoBehaviour's transform. Catches screens that don't expose their buttons as fields.
            CollectButtonsBeneath(gameScreen.transform, seen);

            // With no buttons at all, the display name becomes the only item, so the screen is
            // never empty.
            if (_screen.ItemCount == 0)
            {
                _screen.AddItem(new AccessibleItem(_displayName, ItemRole.StaticText));
            }

            // The overlay decision is fixed here, so Unbind pops only what Bind pushed, even if
            // the global flag changes in between.
            _pushed = BindsAsOverlay;
            if (_pushed) core.PushOverlayScreen(_screen);
            else core.SetActiveScreen(_screen);
        }

        public void Unbind()
        {
            if (_pushed && _screen != null)
            {
                // Pop failures are swallowed so the fields below are always reset.
                try { _core?.PopOverlayScreen(_screen); }
                catch { }
            }
            _pushed = false;
            _screen = null;
            _core = null;
        }

        public void Refresh() { }

        private void CollectButtonsBeneath(Transform root, System.Collections.Generic.HashSet<object> seen)
        {
            if (root == null) return;
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                // An inactive object is skipped before its children are pushed, so nothing beneath
                // a disabled object is collected.
                if (!t.gameObject.activeSelf) continue;
                var comps = t.GetComponents<Component>();
                foreach (var c in comps)
                {
                    if (c == null) continue;
                    var cn = c.GetType().Name;
                    if (cn != "UIButton" && cn != "UIImageButton" && cn != "UIInput") continue;
                    if (seen.Contains(c)) continue;
                    seen.Add(c);
                    var labelText = ExtractLabelText(t);
                    // Components without label text are logged and skipped rather than listed as
                    // nameless buttons.
                    if (string.IsNullOrEmpty(labelText))
                    {
                        PIALog.Info("GenericButtonBinder: skipping unlabelled button '" + c.gameObject.name + "' on " + _displayName);
                        continue;
                    }
                    // A text field (read by its label) is selected for typing next frame, past the Enter that chose it; Enter ends it.
                    if (cn == "UIInput") _screen.AddItem(new AccessibleItem(labelText, ItemRole.TextInput, () => AccessibilityHost.RunNextFrame(() => c.GetType().GetProperty("isSelected")?.SetValue(c, true, null))));
                    else AddButton(labelText, c);
                }
                // Children are pushed last to first so they pop in index order, giving a top-down
                // walk in document order.
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        private void AddButton(string label, object button)
        {
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(button)));
        }

        private static string ExtractLabelText(Transform root)
        {
            // The transform's own UILabel wins; otherwise descendants are searched depth-first in
            // child order. Active state is not checked here, so a hidden label's text can be
            // returned. Returns null when no label has text.
            var direct = root.GetComponent("UILabel");
            if (direct != null)
            {
                var t0 = direct.GetType().GetProperty("text")?.GetValue(direct, null) as string;
                if (!string.IsNullOrEmpty(t0)) return t0;
            }
            // Otherwise search the children's subtrees for the first UILabel with text.
            var stack = new System.Collections.Generic.Stack<Transform>();
            for (int i = root.childCount - 1; i >= 0; i--) stack.Push(root.GetChild(i));
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var lbl = t.GetComponent("UILabel");
                if (lbl != null)
                {
                    var t1 = lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string;
                    if (!string.IsNullOrEmpty(t1)) return t1;
                }
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
            return null;
        }

        private static string HumanizeFieldName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            // Strip common "button" prefix and capitalize remainder.
            if (name.StartsWith("button")) name = name.Substring(6);
            if (name.Length == 0) return "Button";
            var sb = new System.Text.StringBuilder(name.Length + 4);
            sb.Append(char.ToUpperInvariant(name[0]));
            for (int i = 1; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
