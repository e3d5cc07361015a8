/*
 * Exposes the leaderboard sub-screen as a list that is rebuilt from scratch. Bind stores the game
 * screen, creates the AccessibleScreen with dropdown support enabled in the key map, and calls
 * Rebuild; Refresh calls Rebuild again. Each Rebuild clears the list and re-reads the game screen
 * through reflection on public fields: filter dropdowns whose parents are active, active control
 * buttons, live status labels, and the rows of the first non-empty score table. Clicks and value
 * reads happen later through delegates that capture the components found at rebuild time. A
 * Refresh is therefore what picks up objects that appeared or disappeared.
 */
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binds CMainScoresSubScreen (Leaderboards). The screen has a handful
    /// of dropdowns (mode / plague / scenario / difficulty / ranking) and a
    /// paginated score table that gets regenerated when the user clicks a
    /// filter. We expose each dropdown as a clickable AccessibleItem (the
    /// user toggles it with Enter/Space) and render the score table as a
    /// list. Refresh() rebuilds the items so newly-loaded data shows up.
    /// </summary>
    public sealed class ScoresBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public string TargetTypeName
        {
            get { return "CMainScoresSubScreen"; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Leaderboards", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, false, false, hasDropdowns: true);

            Rebuild();

            core.SetActiveScreen(_screen);
        }

        public void Refresh()
        {
            Rebuild();
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        private void Rebuild()
        {
            // Guards calls after Unbind, which nulls both fields, so a late Refresh does nothing.
            if (_screen == null || _gameScreen == null) return;

            // Clearing first keeps repeated Refresh calls from duplicating entries.
            _screen.ClearItems();

            // Filters section.
            _screen.AddItem(new AccessibleItem("Filters", ItemRole.GroupHeader));
            // Each filter is listed only if its parent GameObject is active in the hierarchy, so
            // the set of filters can change between rebuilds. The Rank dropdown's parent field is
            // rankingParent.
            AddDropdownItem("Mode",        "modeList",       "modeParent");
            AddDropdownItem("Plague",      "plagueList",     "plagueParent");
            AddDropdownItem("Cure plague", "curePlagueList", "curePlagueParent");
            AddDropdownItem("Scenario",    "scenarioList",   "scenarioParent");
            AddDropdownItem("Difficulty",  "difficultyList", "difficultyParent");
            AddDropdownItem("Rank",        "rankList",       "rankingParent");

            // Controls section: refresh + page navigation, driven via
            // NguiClick.Click.
            AddButtonItem("Refresh",          "mpRefreshButton");
            AddButtonItem("Go to my rank",    "mpGoToRankButton");
            AddButtonItem("Previous page",    "mpPrevPageButton");
            AddButtonItem("Next page",        "mpNextPageButton");

            // Status labels. Each one is read live because they update as the
            // user navigates pages.
            AddLabelItem("My rank",    "mpRankLabel");
            AddLabelItem("Current page",  "mpCurrentPageLabel");
            AddLabelItem("Total pages",   "mpTotalPagesLabel");

            // Score-list section: try scoreParent, then cureScoreParent.
            _screen.AddItem(new AccessibleItem("Scores", ItemRole.GroupHeader));
            // Falls back to cureScoreParent only when scoreParent yields zero rows, which includes
            // a missing or inactive parent. The placeholder is added only when both yield zero.
            int scoreCount = TryRenderScoreTable("scoreParent");
            if (scoreCount == 0) scoreCount = TryRenderScoreTable("cureScoreParent");
            if (scoreCount == 0)
                _screen.AddItem(new AccessibleItem("No scores for this filter.", ItemRole.StaticText));
        }

        /// <summary>
        /// Both lookups are public-instance only, so a non-public field of that name counts as
        /// absent and no item is added.
        /// </summary>
        private void AddDropdownItem(string label, string dropdownField, string parentField)
        {
            FieldInfo pf = _gameScreen.GetType().GetField(parentField,
                BindingFlags.Public | BindingFlags.Instance);
            GameObject parent = (pf != null) ? pf.GetValue(_gameScreen) as GameObject : null;
            if (parent == null || !parent.activeInHierarchy) return;

            FieldInfo dd = _gameScreen.GetType().GetField(dropdownField,
                BindingFlags.Public | BindingFlags.Instance);
            Component dropdown = (dd != null) ? dd.GetValue(_gameScreen) as Component : null;
            if (dropdown == null) return;

            AccessibleItem item = new AccessibleItem(
                label,
                ItemRole.Button,
                delegate
                {
                    // Try OnClickToggle() first. Fall back to NguiClick on
                    // toggleButton, then on the dropdown itself.
                    try
                    {
                        // The chain stops at the first step that runs without throwing:
                        // OnClickToggle (public or not), then a public toggleButton field, then
                        // the dropdown itself. An exception from OnClickToggle is swallowed and
                        // moves on to the next step.
                        MethodInfo toggle = dropdown.GetType().GetMethod(
                            "OnClickToggle",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (toggle != null) { toggle.Invoke(dropdown, null); return; }
                    }
                    catch { }
                    try
                    {
                        FieldInfo tb = dropdown.GetType().GetField("toggleButton",
                            BindingFlags.Public | BindingFlags.Instance);
                        object btn = (tb != null) ? tb.GetValue(dropdown) : null;
                        if (btn != null) { NguiClick.Click(btn); return; }
                    }
                    catch { }
                    NguiClick.Click(dropdown);
                });

            // Show the current selection in the spoken line.
            item.ValueProvider = delegate
            {
                try
                {
                    // Re-reads the public titleLabel text on every call, so the spoken value
                    // follows the current selection. Any missing piece or error yields an empty
                    // string.
                    FieldInfo tl = dropdown.GetType().GetField("titleLabel",
                        BindingFlags.Public | BindingFlags.Instance);
                    Component t = (tl != null) ? tl.GetValue(dropdown) as Component : null;
                    if (t == null) return "";
                    PropertyInfo tp = t.GetType().GetProperty("text");
                    return (tp != null) ? (tp.GetValue(t, null) as string ?? "") : "";
                }
                catch { return ""; }
            };
            item.Description = "Left and Right arrows change this filter.";
            OptionsBinder.StepDropdownRow(_screen, item, dropdown);
            _screen.AddItem(item);
        }

        /// <summary>
        /// Walks the children of the given parent and adds one
        /// AccessibleItem per visible ScoreObject. Returns the count of
        /// entries actually rendered.
        /// </summary>
        private int TryRenderScoreTable(string parentField)
        {
            // Returns zero for a missing, non-Component or inactive parent, which is what lets
            // Rebuild try the next table.
            FieldInfo pf = _gameScreen.GetType().GetField(parentField,
                BindingFlags.Public | BindingFlags.Instance);
            Component parent = (pf != null) ? pf.GetValue(_gameScreen) as Component : null;
            if (parent == null) return 0;
            if (!parent.gameObject.activeInHierarchy) return 0;

            int count = 0;
            // Only direct children are visited, in transform order. Inactive children and those
            // without a component named ScoreObject are skipped.
            foreach (Transform child in parent.transform)
            {
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                Component score = child.GetComponent("ScoreObject");
                if (score == null) continue;

                // ScoreObject.mpRank / mpName / mpDate / mpScore are label
                // fields. Read their text via reflection.
                string rank  = ReadLabel(score, "mpRank");
                string name  = ReadLabel(score, "mpName");
                string date  = ReadLabel(score, "mpDate");
                string value = ReadLabel(score, "mpScore");

                // Parts are ordered rank, name, score, date. For example, rank "3", an empty name,
                // score "1200" and date "D" give "Rank 3, 1200 score, D". A row whose four labels
                // are all empty is skipped and not counted.
                List<string> bits = new List<string>(4);
                if (!string.IsNullOrEmpty(rank))  bits.Add("Rank " + rank);
                if (!string.IsNullOrEmpty(name))  bits.Add(name);
                if (!string.IsNullOrEmpty(value)) bits.Add(value + " score");
                if (!string.IsNullOrEmpty(date))  bits.Add(date);
                if (bits.Count == 0) continue;

                _screen.AddItem(new AccessibleItem(
                    string.Join(", ", bits.ToArray()),
                    ItemRole.ListItem));
                count++;
            }
            return count;
        }

        /// <summary>
        /// The component is captured when the list is built, so a button inactive at that moment is
        /// omitted until the next Rebuild.
        /// </summary>
        private void AddButtonItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            Component btn = (f != null) ? f.GetValue(_gameScreen) as Component : null;
            if (btn == null || !btn.gameObject.activeInHierarchy) return;

            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, delegate { NguiClick.Click(btn); }));
        }

        private void AddLabelItem(string display, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            // A missing field drops the item entirely, whereas a null field value or an inactive
            // label only gives an empty value.
            if (f == null) return;

            AccessibleItem item = new AccessibleItem(display, ItemRole.StaticText);
            item.ValueProvider = delegate
            {
                try
                {
                    // The field is re-read on every value request, so page and rank text reflect
                    // the latest state without a Rebuild.
                    Component label = f.GetValue(_gameScreen) as Component;
                    if (label == null) return "";
                    if (!label.gameObject.activeInHierarchy) return "";
                    PropertyInfo tp = label.GetType().GetProperty("text");
                    return (tp != null) ? (tp.GetValue(label, null) as string ?? "") : "";
                }
                catch { return ""; }
            };
            _screen.AddItem(item);
        }

        /// <summary>
        /// Unlike the screen-field lookups above, this also searches non-public fields. A null
        /// object, missing field, non-Component value, missing text property or any exception all
        /// yield null.
        /// </summary>
        private static string ReadLabel(object obj, string fieldName)
        {
            if (obj == null) return null;
            try
            {
                FieldInfo f = obj.GetType().GetField(fieldName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Component c = (f != null) ? f.GetValue(obj) as Component : null;
                if (c == null) return null;
                PropertyInfo tp = c.GetType().GetProperty("text");
                return (tp != null) ? tp.GetValue(c, null) as string : null;
            }
            catch { return null; }
        }
    }
}
