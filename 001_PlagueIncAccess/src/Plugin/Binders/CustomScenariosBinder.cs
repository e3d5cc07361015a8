/*
 * Gives a screen-reader list for the game's custom scenario browser by reading the game screen's
 * public fields by name through reflection. Bind stores the game screen, creates the accessible
 * screen with the default keys (Left and Right go to the dropdowns), fills it with Rebuild and
 * makes it active. Rebuild clears and refills the whole list on every call: from Refresh, after
 * any tab toggle is chosen, and after "More information". Each helper skips a widget whose field
 * is missing or does not hold a Component, so the list follows what the game screen holds at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin.Binders
{
    public sealed class CustomScenariosBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CMainCustomSubScreen"; } }
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Custom Scenarios", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, hasDropdowns: true);
            Rebuild();
            core.SetActiveScreen(_screen);
        }

        public void Refresh() { Rebuild(); }
        public void Unbind() { _screen = null; _gameScreen = null; }

        private void Rebuild()
        {
            // Returns early once Unbind has cleared the fields, because item actions created
            // earlier can still call Rebuild after the screen is gone.
            if (_screen == null || _gameScreen == null) return;
            // Clears first because every helper appends; without this each rebuild would add a
            // second copy of every item.
            _screen.ClearItems();
            _screen.AddItem(new AccessibleItem("Filter tabs", ItemRole.GroupHeader));
            AddToggleItem("All",              "allTabToggle");
            AddToggleItem("Featured",         "featuredTabToggle");
            AddToggleItem("Subscribed",       "subscribedTabToggle");
            AddToggleItem("Local files",      "localfilesTabToggle");
            AddToggleItem("New files",        "newFilesTabToggle");
            AddToggleItem("Scenario settings","settingsToggle");
            _screen.AddItem(new AccessibleItem("Search", ItemRole.GroupHeader));
            AddInputItem("Search", "searchInputField");
            AddButtonItem("Clear search", "clearSearchTextButton");
            AddDropdownItem("Category", "categoryDropdown");
            AddDropdownItem("Language", "languageTagDropdown");
            _screen.AddItem(new AccessibleItem("Page", ItemRole.GroupHeader));
            AddButtonItem("Previous page", "navigationTablePreviousButton");
            AddButtonItem("Next page", "navigationTableNextButton");
            AddLabelItem("From", "fromTableCellValueLabel");
            AddLabelItem("To", "toTableCellValueLabel");
            AddLabelItem("Total", "totalTableCellsValueLabel");
            AddButtonItem("Refresh list", "refreshTableButton");
            _screen.AddItem(new AccessibleItem("Scenarios", ItemRole.GroupHeader));
            // Rows go in between the "Scenarios" and "Selected scenario" headers, and the count
            // decides whether the placeholder line is added.
            int rows = EnumerateRows();
            if (rows == 0) _screen.AddItem(new AccessibleItem("No scenarios in this view.", ItemRole.StaticText));
            _screen.AddItem(new AccessibleItem("Selected scenario", ItemRole.GroupHeader));
            // The details it shows hold the vote toggles, so the list is rebuilt to offer them.
            AddButtonItem("More information", "moreInformationButton", rebuild: true);
            // Reads null if the field is missing or unset; the toggles below then fall back to
            // looking on the game screen itself, since AddToggleItem treats a null owner as the
            // game screen.
            object details = _gameScreen.GetType().GetField("scenarioDetails", BindingFlags.Public | BindingFlags.Instance)?.GetValue(_gameScreen);
            AddToggleItem("Vote up", "rateUpToggle", details);
            AddToggleItem("Vote down", "rateDownToggle", details);
            AddButtonItem("Show more from author", "showMoreFromAuthorButton");
            AddButtonItem("Subscribe", "subscribeButton");
            AddButtonItem("Unsubscribe", "unsubscribeButton");
            AddButtonItem("Open Scenario Creator. Warning: separate program, not yet screen reader accessible", "useEditorTabButton");
            AddButtonItem("Report scenario bug", "reportBugButton");
        }

        /// <summary>
        /// Looks the field up on owner, or on the game screen when owner is null, and adds the
        /// toggle only when it is active in the hierarchy, so hidden tabs or vote toggles leave no
        /// item.
        /// </summary>
        private void AddToggleItem(string label, string fieldName, object owner = null)
        {
            owner = owner ?? _gameScreen;
            FieldInfo f = owner.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            var toggle = f != null ? f.GetValue(owner) as Component : null;
            if (toggle == null || !toggle.gameObject.activeInHierarchy) return;
            // Choosing the item sets the toggle's value property to true, and any reflection error
            // is swallowed. Rebuild still runs either way, so a tab switch is followed by a fresh
            // read of the rows.
            var item = new AccessibleItem(label, ItemRole.Button, () =>
            {
                // NGUI UIToggle: set value = true (guarded).
                try { toggle.GetType().GetProperty("value")?.SetValue(toggle, true, null); } catch { }
                Rebuild();
            });
            // Read when the item is spoken. It gives "selected" only for a boolean true value;
            // false, a missing property or an error all give null.
            item.ValueProvider = () =>
            {
                try
                {
                    var v = toggle.GetType().GetProperty("value")?.GetValue(toggle, null);
                    return (v is bool && (bool)v) ? "selected" : null;
                }
                catch { return null; }
            };
            _screen.AddItem(item);
        }

        /// <summary>
        /// Unlike buttons and toggles, an input is added even when inactive. Its value reads as an
        /// empty string when the property is missing, not a string, or throws.
        /// </summary>
        private void AddInputItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            var input = f != null ? f.GetValue(_gameScreen) as Component : null;
            if (input == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.TextInput)
            {
                ValueProvider = () =>
                {
                    try { return input.GetType().GetProperty("value")?.GetValue(input, null) as string ?? ""; }
                    catch { return ""; }
                },
                OnActivate = () =>
                {
                    // UIInput: selected = true (guarded), next frame, so the Enter that chose it does not submit it.
                    Accessibility.AccessibilityHost.RunNextFrame(() => { try { input.GetType().GetProperty("selected")?.SetValue(input, true, null); } catch { } });
                }
            });
        }

        /// <summary>
        /// Adds a dropdown item whether or not the widget is active. Activation first tries a
        /// parameterless OnClickToggle method, public or not; if that is absent or throws, it falls
        /// through to a plain click on the dropdown.
        /// </summary>
        private void AddDropdownItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            var dropdown = f != null ? f.GetValue(_gameScreen) as Component : null;
            if (dropdown == null) return;
            var item = new AccessibleItem(label, ItemRole.Button, () =>
            {
                try
                {
                    // Open the popup list programmatically.
                    var toggle = dropdown.GetType().GetMethod("OnClickToggle",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (toggle != null) { toggle.Invoke(dropdown, null); return; }
                }
                catch { }
                PlagueIncAccess.Plugin.NguiClick.Click(dropdown);
            })
            {
                // The spoken value is the text of the dropdown's titleLabel field, read each time.
                // Any missing link in that chain gives an empty string.
                ValueProvider = () =>
                {
                    try
                    {
                        var titleField = dropdown.GetType().GetField("titleLabel",
                            BindingFlags.Public | BindingFlags.Instance);
                        var lbl = titleField != null ? titleField.GetValue(dropdown) as Component : null;
                        if (lbl == null) return "";
                        return lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            };
            // Called before AddItem, so the item is passed to StepDropdownRow while it is not yet
            // in the list.
            OptionsBinder.StepDropdownRow(_screen, item, dropdown);
            _screen.AddItem(item);
        }

        /// <summary>
        /// Walks only the direct children of the table's transform and adds one item per active
        /// child. It returns how many it added. Example: three active rows, one with no usable
        /// label and an empty name, give two items and a return of 2.
        /// </summary>
        private int EnumerateRows()
        {
            FieldInfo f = _gameScreen.GetType().GetField("customScenarioTable",
                BindingFlags.Public | BindingFlags.Instance);
            var table = f != null ? f.GetValue(_gameScreen) as Component : null;
            if (table == null) return 0;
            int n = 0;
            foreach (Transform child in table.transform)
            {
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                // Uses the first usable label text inside the row and falls back to the object's
                // name; a row with neither is skipped.
                string label = FindFirstActiveLabel(child) ?? child.name;
                if (string.IsNullOrEmpty(label)) continue;
                Transform captured = child;
                // Activation clicks the row's UICustomScenarioTableElement component, or its
                // UIButton when the row has no such component.
                _screen.AddItem(new AccessibleItem(label, ItemRole.ListItem, () =>
                    PlagueIncAccess.Plugin.NguiClick.Click(
                        captured.GetComponent("UICustomScenarioTableElement") ?? captured.GetComponent("UIButton"))));
                n++;
            }
            return n;
        }

        /// <summary>
        /// Checks only that the field exists. The label object and its text are read each time the
        /// item is spoken, so page numbers that change between rebuilds are still current.
        /// </summary>
        private void AddLabelItem(string display, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            if (f == null) return;
            _screen.AddItem(new AccessibleItem(display, ItemRole.StaticText)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var lbl = f.GetValue(_gameScreen) as Component;
                        return lbl?.GetType().GetProperty("text")?.GetValue(lbl, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            });
        }

        /// <summary>
        /// Adds the button only when it is active. When rebuild is true the list is refilled right
        /// after the click, which is how controls revealed by that click get onto the list.
        /// </summary>
        private void AddButtonItem(string label, string fieldName, bool rebuild = false)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            var btn = f != null ? f.GetValue(_gameScreen) as Component : null;
            if (btn == null || !btn.gameObject.activeInHierarchy) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button,
                () => { PlagueIncAccess.Plugin.NguiClick.Click(btn); if (rebuild) Rebuild(); }));
        }

        /// <summary>
        /// Searches depth-first with an explicit stack. Children are pushed in index order, so
        /// later siblings are visited before earlier ones. An inactive node is dropped together
        /// with its whole subtree, because its children are never pushed.
        /// </summary>
        private static string FindFirstActiveLabel(Transform root)
        {
            if (root == null) return null;
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.GetComponents<Component>())
                {
                    // Matches by type name, so any component whose class is named UILabel counts.
                    if (c == null || c.GetType().Name != "UILabel") continue;
                    try
                    {
                        string s = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                        // Needs at least two characters after trimming. Example: " 5 " trims to
                        // "5", length 1, and is skipped; " Ab " returns "Ab".
                        if (!string.IsNullOrEmpty(s) && s.Trim().Length > 1) return s.Trim();
                    }
                    catch { }
                }
                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            return null;
        }
    }
}
