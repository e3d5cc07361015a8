/// <summary>
/// Binder for CMainHelpSubScreen. Exposes the screen's button fields:
///   - buttonTutorial: starts the tutorial
///   - buttonHowToPlay: opens how-to-play pages
///   - buttonBack: back navigation
/// When neither of the first two resolves, any NGUI buttons under the screen are listed.
/// </summary>

using System;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Presents the help sub-screen as an accessible "Help" list of buttons, each clicked through
    /// NguiClick. The tutorial and how-to-play rows come from public fields on the screen. When
    /// neither resolves, the screen's transform tree is walked for UIButton and UIImageButton
    /// components instead. A Back row from buttonBack is appended last in either case, and the list
    /// is activated once it is built.
    /// </summary>
    public sealed class HelpBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public string TargetTypeName => "CMainHelpSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Help", core.Speech, core.Input);
            // Both list navigation and Escape-as-back are turned off in the default key map for
            // this screen.
            DefaultKeyMap.Apply(_screen, gameScreen, listNav: false, escapeBack: false);

            AddButton("Start tutorial", "buttonTutorial",
                description: "Begins the interactive tutorial. You will be asked to confirm Yes or No.");
            AddButton("How to play", "buttonHowToPlay",
                description: "Opens the how to play guide. Arrow to the page items and press Enter to read each section.");

            // The tree walk runs only when neither named button produced a row. Back is added
            // after this check so it does not suppress the walk.
            if (_screen.ItemCount == 0) CollectAnyButtons(gameScreen.transform);
            AddButton("Back", "buttonBack",
                description: "Returns to the previous menu. Backspace does the same thing.");

            core.SetActiveScreen(_screen);
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        public void Refresh() { }

        /// <summary>
        /// Only public instance fields are read. A missing field, a null value or a value that is
        /// not a Component adds no row and raises no error.
        /// </summary>
        private void AddButton(string label, string fieldName, string description)
        {
            var f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            var btn = f?.GetValue(_gameScreen) as Component;
            if (btn == null) return;
            _screen.AddItem(new AccessibleItem(
                label: label,
                role: ItemRole.Button,
                onActivate: () => NguiClick.Click(btn))
            { Description = description });
        }

        private void CollectAnyButtons(Transform root)
        {
            if (root == null) return;
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(root);
            // The root is always scanned even if it is inactive. Inactive descendants are skipped
            // together with their whole subtrees, because children are pushed only after this
            // check passes.
            bool rootPass = true;
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (!rootPass && !t.gameObject.activeSelf) continue;
                rootPass = false;

                foreach (var c in t.GetComponents<Component>())
                {
                    if (c == null) continue;
                    var n = c.GetType().Name;
                    // The match is on the exact type name, so only components named UIButton or
                    // UIImageButton become rows.
                    if (n != "UIButton" && n != "UIImageButton") continue;
                    // The label is the first non-empty UILabel text found in this object's
                    // subtree, including the object itself, and falls back to the GameObject's
                    // name.
                    var label = ExtractLabel(t) ?? c.gameObject.name;
                    _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(c)));
                }

                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            // When the walk finds no button, a static "Help" line keeps the list non-empty. A
            // resolved Back row may still follow it.
            if (_screen.ItemCount == 0)
                _screen.AddItem(new AccessibleItem("Help", ItemRole.StaticText, null));
        }

        /// <summary>
        /// Searches depth-first, last child first, including inactive objects, and returns the
        /// trimmed text of the first UILabel whose text property is non-empty. It returns null when
        /// none is found.
        /// </summary>
        private static string ExtractLabel(Transform root)
        {
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var lbl = t.GetComponent("UILabel");
                if (lbl != null)
                {
                    var v = lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string;
                    if (!string.IsNullOrEmpty(v)) return v.Trim();
                }
                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            return null;
        }
    }
}
