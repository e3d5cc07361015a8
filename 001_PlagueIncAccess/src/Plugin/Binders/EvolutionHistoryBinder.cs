/*
 * Lists the entries of an evolution history popup whose game type is given at construction.
 * BuildItems picks, by reflection, the instance field holding the largest non-empty IList and
 * turns each element into a line with day, evolved or devolved, name and DNA cost. Without such a
 * list, it lists the text of every active UILabel beneath the popup. Bind then activates the
 * screen and speaks the item count. Items are built once per bind.
 */
using System;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for the evolution-history popup. The popup's largest populated list field is read as
    /// the history entries; when no list is populated, every visible UILabel on the popup is listed
    /// instead so the player is never left on an empty screen.
    /// </summary>
    public sealed class EvolutionHistoryBinder : IScreenBinder
    {
        private readonly string _typeName;

        /// <summary>
        /// The type name comes from the caller, so one binder class can be registered for more than
        /// one popup type.
        /// </summary>
        public EvolutionHistoryBinder(string typeName) { _typeName = typeName; }

        public string TargetTypeName { get { return _typeName; } }

        private AccessibleScreen _screen;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _screen = new AccessibleScreen("Evolution history", core.Speech, core.Input);
            Plugin.Binders.DefaultKeyMap.Apply(_screen, gameScreen);
            _screen.BackAction = Plugin.Binders.BackButtonHelper.ResolveClickBack(gameScreen);

            BuildItems(gameScreen);

            core.SetActiveScreen(_screen);
            // The spoken count is ItemCount after BuildItems, so it includes any fallback label or
            // placeholder line.
            core.Output("Evolution history. " + _screen.ItemCount + " entries.",
                       SpeechPriority.UI);
        }

        public void Refresh() { }

        public void Unbind() { _screen = null; }

        void BuildItems(MonoBehaviour gameScreen)
        {
            System.Collections.IList fights = null;
            string fieldName = null;
            try
            {
                // Every instance field of any visibility is considered, including arrays, since
                // arrays implement IList. Fields whose read throws are skipped.
                var fields = gameScreen.GetType().GetFields(System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.NonPublic);
                foreach (var fi in fields)
                {
                    object raw;
                    try { raw = fi.GetValue(gameScreen); } catch { continue; }
                    var lst = raw as System.Collections.IList;
                    if (lst == null) continue;
                    if (lst.Count == 0) continue;
                    // Only a strictly larger count replaces the current pick, so on a tie the
                    // first field in reflection order wins. Lists of 3, 5 and 5 pick the first
                    // list of 5.
                    if (fights == null || lst.Count > fights.Count)
                    {
                        fights = lst;
                        fieldName = fi.Name;
                    }
                }
            }
            catch { }

            // A populated list was found. Each element is one recorded entry.
            if (fights != null && fights.Count > 0)
            {
                // lastDay is passed by reference, and ExtractTechLabel sets it to each entry's
                // positive day.
                int lastDay = 0;
                foreach (var entry in fights)
                {
                    // Null elements are skipped, so the item count can be lower than the list's
                    // Count.
                    if (entry == null) continue;
                    string label = ExtractTechLabel(entry, ref lastDay);
                    _screen.AddItem(new AccessibleItem(label, ItemRole.ListItem));
                }
                return;
            }

            // Fallback — no populated list. Walk the popup's descendant UILabels and add each
            // one as a ListItem so the player still hears every visible row.
            var labels = new System.Collections.Generic.List<string>();
            // Only active objects are walked, depth-first; see CollectLabelText for the resulting
            // order.
            CollectLabelText(gameScreen.transform, labels);
            foreach (var s in labels)
            {
                if (string.IsNullOrEmpty(s)) continue;
                _screen.AddItem(new AccessibleItem(s, ItemRole.ListItem));
            }
            // The placeholder appears only when no label had any text.
            if (_screen.ItemCount == 0)
            {
                _screen.AddItem(new AccessibleItem("No evolutions recorded yet. Spend DNA on the Disease screen to fill this list.", ItemRole.StaticText));
            }
        }

        static string ExtractTechLabel(object entry, ref int lastDay)
        {
            // Every field read tolerates absence: a missing or unreadable field keeps its default,
            // so any object still yields a label.
            var t = entry.GetType();
            string name = null;
            int day = 0;
            int cost = 0;
            bool devolved = false;

            try { name = t.GetField("name", System.Reflection.BindingFlags.Instance |
                                            System.Reflection.BindingFlags.Public |
                                            System.Reflection.BindingFlags.NonPublic)
                          ?.GetValue(entry) as string; }
            catch { }
            // When the entry has no usable name, the first field, in reflection order, whose
            // object has a non-empty string name field supplies it.
            if (string.IsNullOrEmpty(name))
            {
                // try to fetch from a nested object's name field
                foreach (var fi in t.GetFields(System.Reflection.BindingFlags.Instance |
                                              System.Reflection.BindingFlags.Public |
                                              System.Reflection.BindingFlags.NonPublic))
                {
                    object nested;
                    try { nested = fi.GetValue(entry); } catch { continue; }
                    if (nested == null) continue;
                    var nt = nested.GetType();
                    var nf = nt.GetField("name", System.Reflection.BindingFlags.Instance |
                                                 System.Reflection.BindingFlags.Public |
                                                 System.Reflection.BindingFlags.NonPublic);
                    if (nf != null)
                    {
                        var s = nf.GetValue(nested) as string;
                        if (!string.IsNullOrEmpty(s)) { name = s; break; }
                    }
                }
            }
            // A missing field gives null, which ?? turns into 0. Convert.ToInt32 takes any numeric
            // type; a non-numeric value throws, is caught, and leaves 0. The same holds for cost
            // below.
            try { day = Convert.ToInt32(t.GetField("day", System.Reflection.BindingFlags.Instance |
                                                          System.Reflection.BindingFlags.Public |
                                                          System.Reflection.BindingFlags.NonPublic)
                                           ?.GetValue(entry) ?? 0); }
            catch { }
            try { cost = Convert.ToInt32(t.GetField("cost", System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.NonPublic)
                                             ?.GetValue(entry) ?? 0); }
            catch { }
            try
            {
                // The flag may be named devolved or devolve. Only a bool value is used; anything
                // else leaves the entry as Evolved.
                var devolvedRaw = t.GetField("devolved", System.Reflection.BindingFlags.Instance |
                                                          System.Reflection.BindingFlags.Public |
                                                          System.Reflection.BindingFlags.NonPublic)
                                           ?.GetValue(entry)
                                 ?? t.GetField("devolve", System.Reflection.BindingFlags.Instance |
                                                           System.Reflection.BindingFlags.Public |
                                                           System.Reflection.BindingFlags.NonPublic)
                                           ?.GetValue(entry);
                if (devolvedRaw is bool) { devolved = (bool)devolvedRaw; }
            }
            catch { }

            // Falls back to the element's ToString when neither the entry nor a nested object
            // provides a name.
            if (string.IsNullOrEmpty(name)) name = entry.ToString();
            if (day > 0) lastDay = day;

            string evoLabel = devolved ? "Devolved" : "Evolved";
            // Day 12, cost 5 and name X give Day 12: Evolved X for 5 DNA. Cost 0 gives Day 12:
            // Evolved X. Day 0 drops both day and cost, giving Evolved X.
            if (day > 0 && cost > 0)
                return string.Format("Day {0}: {1} {2} for {3} DNA", day, evoLabel, name, cost);
            if (day > 0)
                return string.Format("Day {0}: {1} {2}", day, evoLabel, name);
            return evoLabel + " " + name;
        }

        static void CollectLabelText(Transform root, System.Collections.Generic.List<string> result)
        {
            if (root == null) return;
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var tr = stack.Pop();
                // An inactive object is skipped before its children are pushed, so its whole
                // subtree is never visited.
                if (!tr.gameObject.activeInHierarchy) continue;
                // The component is looked up by its type name string, so no compile-time reference
                // to UILabel is needed.
                var lbl = tr.GetComponent("UILabel");
                if (lbl != null)
                {
                    var txt = lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string;
                    if (!string.IsNullOrEmpty(txt)) result.Add(txt);
                }
                // Children are pushed in index order and popped in reverse, so later siblings come
                // first: with children A then B, B's subtree is listed before A's.
                for (int i = 0; i < tr.childCount; i++) stack.Push(tr.GetChild(i));
            }
        }
    }
}
