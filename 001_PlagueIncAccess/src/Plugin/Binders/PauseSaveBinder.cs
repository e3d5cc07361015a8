using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Handles CPauseSaveSubScreen — in-game save slot UI. Enumerates every active button
    // beneath the screen, plus a single "Save game" trigger (calls OnClickConfirm).
    public sealed class PauseSaveBinder : IScreenBinder
    {
        /// <summary>
        /// No game screen reference is stored; the item closures capture what they need.
        /// </summary>
        private AccessibleScreen _screen;

        public string TargetTypeName => "CPauseSaveSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _screen = new AccessibleScreen("Save game", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);

            // Wire Escape to call the screen's OnClickBack — same dismiss path the
            // visible Back button uses.
            _screen.BackAction = BackButtonHelper.ResolveClickBack(gameScreen);

            // Pause-save lays out its UI as plain Transform children of the screen
            // root (no UIGrid). Walk descendants and enumerate every UIButton /
            // UIImageButton that hasn't been seen yet.
            var enumerated = new HashSet<object>();
            // Buttons are added before the Save game trigger, so that trigger always comes after
            // them.
            CollectButtonsBeneath(gameScreen.transform, enumerated);

            // OnClickConfirm is the "Save game" trigger. Use the bound method
            // directly.
            var confirm = gameScreen.GetType().GetMethod("OnClickConfirm",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // Resolved through reflection, private methods included; without the method there is
            // no Save game entry.
            if (confirm != null)
            {
                _screen.AddItem(new AccessibleItem("Save game", ItemRole.Button,
                    () =>
                    {
                        try
                        {
                            // Invoked with no arguments, so OnClickConfirm must take no parameters
                            // or the call throws and is logged here.
                            confirm.Invoke(gameScreen, null);
                        }
                        catch (Exception ex)
                        {
                            AccessibilityUtils.LogFatalError(ex);
                        }
                    }));
            }

            // Placeholder only when nothing was found, so the screen never opens as an empty list.
            if (_screen.ItemCount == 0)
            {
                _screen.AddItem(new AccessibleItem("Save game panel.", ItemRole.StaticText));
            }

            core.SetActiveScreen(_screen);
            // Spoken after activation, with the count including any placeholder; a panel with two
            // buttons plus Save says "3 options".
            core.Output("Save game. " + _screen.ItemCount + " options.", Speech.SpeechPriority.UI);
        }

        public void Refresh()
        {
        }

        public void Unbind()
        {
            _screen = null;
        }

        private void CollectButtonsBeneath(Transform root, HashSet<object> seen)
        {
            if (root == null) return;
            // Works as a stack, so the walk is depth-first; children are pushed last first, so
            // siblings come out in child order.
            var queue = new System.Collections.Generic.Stack<Transform>();
            queue.Push(root);
            while (queue.Count > 0)
            {
                Transform t = queue.Pop();
                // An inactive node is skipped together with its whole subtree, because its
                // children are never pushed.
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (Component comp in t.GetComponents<Component>())
                {
                    if (comp == null) continue;
                    string tn = comp.GetType().Name;
                    // Matched by exact type name, so subclasses with other names are ignored.
                    if (tn != "UIButton" && tn != "UIImageButton") continue;
                    // A component is added once, even if it is reached twice or a shared set
                    // already holds it.
                    if (seen.Contains(comp)) continue;
                    seen.Add(comp);
                    // Pull the visible label off the button or any UILabel beneath it; fall back to GameObject name.
                    string label = ExtractLabelText(t) ?? comp.gameObject.name;
                    // Copied into a local so every closure clicks its own button.
                    Component captured = comp;
                    _screen.AddItem(new AccessibleItem(label, ItemRole.Button,
                        () => NguiClick.Click(captured)));
                }
                for (int i = t.childCount - 1; i >= 0; i--) queue.Push(t.GetChild(i));
            }
        }

        /// <summary>
        /// Checks the node itself first, then descendants depth-first; returns the first non-empty
        /// text, or null when none has any.
        /// </summary>
        private static string ExtractLabelText(Transform root)
        {
            Component lbl = root.GetComponent("UILabel");
            if (lbl != null)
            {
                string t = lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string;
                if (!string.IsNullOrEmpty(t)) return t;
            }
            // Look through descendants too.
            var queue = new System.Collections.Generic.Stack<Transform>();
            for (int i = root.childCount - 1; i >= 0; i--) queue.Push(root.GetChild(i));
            while (queue.Count > 0)
            {
                Transform t = queue.Pop();
                // Inactive descendants are searched too, unlike in the button walk.
                Component l = t.GetComponent("UILabel");
                if (l != null)
                {
                    string x = l.GetType().GetProperty("text")?.GetValue(l, null) as string;
                    if (!string.IsNullOrEmpty(x)) return x;
                }
                for (int i = t.childCount - 1; i >= 0; i--) queue.Push(t.GetChild(i));
            }
            return null;
        }
    }
}
