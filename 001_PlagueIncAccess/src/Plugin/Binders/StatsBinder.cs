/*
 * Exposes the statistics sub-screen as a rebuilt list: four filter toggle buttons followed by one
 * item per active stats row. Bind creates the AccessibleScreen and calls Rebuild, and Refresh and
 * every toggle press call Rebuild again. Each Rebuild clears the list and re-reads everything
 * through reflection on public fields of the game screen. Toggle state is read live through a
 * value provider, while row text is copied into each item at rebuild time.
 */
using System;
using System.Reflection;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binds CMainStatsSubScreen (the Statistics screen). The screen has
    /// four filter toggles (SP / VS / Coop / Global) and a stats table that
    /// gets repopulated when a filter fires. Refresh() rebuilds the items so
    /// the spoken list reflects the current filter.
    /// </summary>
    public sealed class StatsBinder : IScreenBinder
    {
        private AccessibilityCore _core;
        private MonoBehaviour _gameScreen;
        private AccessibleScreen _screen;

        public string TargetTypeName
        {
            get { return "CMainStatsSubScreen"; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;

            _screen = new AccessibleScreen("Stats", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, false, false);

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
            _core = null;
        }

        private void Rebuild()
        {
            // Skips work after Unbind has nulled the fields, including when a captured toggle
            // delegate fires late.
            if (_screen == null || _gameScreen == null) return;

            _screen.ClearItems();

            // Filter toggles come first — picking which stats to view.
            _screen.AddItem(new AccessibleItem("Filter", ItemRole.GroupHeader));
            AddToggleItem("Single Player", "toggleSP");
            AddToggleItem("Versus",        "toggleVS");
            AddToggleItem("Coop",          "toggleCoop");
            AddToggleItem("Global",        "toggleGlobal");

            // Stats table. The statsTable object holds CStatsObject rows,
            // each with two label fields, stat and value. We walk all active
            // children, dig the CStatsObject component, and read both labels
            // via reflection.
            _screen.AddItem(new AccessibleItem("Statistics", ItemRole.GroupHeader));

            FieldInfo tableField = _gameScreen.GetType().GetField("statsTable",
                BindingFlags.Public | BindingFlags.Instance);
            Component table = (tableField != null) ? tableField.GetValue(_gameScreen) as Component : null;
            // Without a statsTable component only the Statistics header is listed, not even the
            // "No stats available." placeholder.
            if (table != null)
            {
                int added = 0;
                foreach (Transform child in table.transform)
                {
                    // Only direct children that are active and carry a component named
                    // CStatsObject become rows.
                    if (child == null || !child.gameObject.activeInHierarchy) continue;
                    Component obj = child.GetComponent("CStatsObject");
                    if (obj == null) continue;

                    string label = ReadLabel(obj, "stat");
                    string value = ReadLabel(obj, "value");
                    // A row is dropped only when both texts are null or empty. A null stat with
                    // value "42" becomes an item titled "Stat" with value 42, while an
                    // empty-string stat stays empty, because ?? replaces only null.
                    if (string.IsNullOrEmpty(label) && string.IsNullOrEmpty(value)) continue;

                    AccessibleItem item = new AccessibleItem(
                        label ?? "Stat",
                        ItemRole.StaticText);
                    // The value is copied now, so a changed table needs another Rebuild before it
                    // is heard.
                    item.Value = value;
                    _screen.AddItem(item);
                    added++;
                }
                if (added == 0)
                    _screen.AddItem(new AccessibleItem("No stats available.", ItemRole.StaticText));
            }
        }

        private void AddToggleItem(string label, string fieldName)
        {
            FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            Component toggle = (f != null) ? f.GetValue(_gameScreen) as Component : null;
            // A missing or null toggle field means no item for that filter.
            if (toggle == null) return;

            AccessibleItem item = new AccessibleItem(
                label,
                ItemRole.Button,
                delegate
                {
                    // Select the toggle by setting its value to true.
                    try
                    {
                        // Set through reflection, with any error swallowed so the Rebuild below
                        // still runs.
                        PropertyInfo vp = toggle.GetType().GetProperty("value");
                        if (vp != null) vp.SetValue(toggle, true, null);
                    }
                    catch { }
                    // Rebuilds immediately after setting the toggle, re-reading the toggles and
                    // the table from the game screen.
                    Rebuild();
                });
            item.ValueProvider = delegate
            {
                try
                {
                    PropertyInfo vp = toggle.GetType().GetProperty("value");
                    object v = (vp != null) ? vp.GetValue(toggle, null) : null;
                    bool b = false;
                    if (v is bool) b = (bool)v;
                    // Returns "selected" only for a boolean true. False, a non-bool value, a
                    // missing property or an error all give null, not an empty string.
                    return b ? "selected" : null;
                }
                catch { return null; }
            };
            _screen.AddItem(item);
        }

        /// <summary>
        /// Also searches non-public fields. Any missing link or exception gives null, which Rebuild
        /// treats like empty text.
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
