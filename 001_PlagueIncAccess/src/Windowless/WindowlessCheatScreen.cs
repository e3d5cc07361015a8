/*
 * Builds a spoken, windowless list of the game's cheats by reading the cheat overlay object
 * through reflection instead of its UI. BuildRows reads the overlay's toggles and selectedCheats
 * lists on each rebuild. Each cheat row's Detail and Commit delegates capture that row's link,
 * cheat value, display name and locked state. Toggle edits selectedCheats directly, mirrors the
 * change onto the link's toggle, invokes the overlay's cheatSelected delegate, then checks the
 * list again to announce the result. Accept invokes SaveSettings on the overlay. Missing or
 * throwing members read as null, false or zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using PlagueIncAccess.Plugin.Binders;

namespace PlagueIncAccess.Windowless {
    /// <summary>
    /// Windowless cheats list. The rows are read off the CheatPanelOverlay's toggles list, and
    /// the selection off its selectedCheats list. Toggling adds the cheat to that list or
    /// removes it, sets the link's toggle to match and fires the overlay's cheatSelected
    /// delegate. Accepting calls the overlay's SaveSettings. When any cheats are on, a warning
    /// row names how many.
    /// </summary>
    public sealed class WindowlessCheatScreen : WindowlessScreen {
        /// <summary>
        /// Instance members of any visibility, so private fields of the overlay and its links can
        /// be read; SF is the static counterpart used for CGameManager members.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>The CheatPanelOverlay instance.</summary>
        public object Overlay { get; set; }

        public override string Title { get { return "Cheats"; } }

        // One tag object per cheat type; the tags only need to be distinct from one another.
        private readonly Dictionary<string, object> _tags =
            new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// Hands back the same tag object for a given raw cheat name on every rebuild, so a cheat's
        /// row keeps its Tag by reference across rebuilds. A new object per build would make every
        /// row look new each time.
        /// </summary>
        private object TagFor(string name) {
            object tag;
            if (!_tags.TryGetValue(name, out tag)) {
                tag = new object();
                _tags[name] = tag;
            }
            return tag;
        }
        /// <summary>
        /// Fixed rows share static tags, so they too keep the same identity across rebuilds and
        /// instances.
        /// </summary>
        private static readonly object AcceptTag = new object();
        private static readonly object WarningTag = new object();
        private static readonly object EmptyTag = new object();

        protected override void BuildRows(List<ModelRow> rows) {
            object ov = Overlay;
            if (ov == null) return;

            // Both lists are read by member name; a missing member or a value that is not an IList
            // gives null.
            IList toggles = Get(ov, "toggles") as IList;
            IList selected = Get(ov, "selectedCheats") as IList;

            // With no toggles, only this placeholder row is built and it has no Commit, so not
            // even the accept row appears.
            if (toggles == null || toggles.Count == 0) {
                rows.Add(new ModelRow {
                    Label = "No cheats available",
                    Tag = EmptyTag,
                    Detail = () => "This build of the game lists no cheats on this screen."
                });
                return;
            }

            // A missing selection list counts as zero, so no warning row is added and the accept
            // row reads "no cheats".
            int selectedCount = selected != null ? selected.Count : 0;
            if (selectedCount > 0) {
                rows.Add(new ModelRow {
                    Label = selectedCount + (selectedCount == 1 ? " cheat is on" : " cheats are on") + ". " + CheatsActiveWarning(),
                    Group = "Warning",
                    Tag = WarningTag,
                    Detail = () => CheatsActiveWarning() + " Turn every cheat off to play for a score again."
                });
            }

            // Null links, links with no cheatType and the NONE value (matched ignoring case)
            // produce no row.
            foreach (object link in toggles) {
                if (link == null) continue;
                object cheat = Get(link, "cheatType");
                if (cheat == null) continue;
                string raw = cheat.ToString();
                if (string.Equals(raw, "NONE", StringComparison.OrdinalIgnoreCase)) continue;

                bool locked = Flag(link, "isLocked");
                // The on state comes from membership in selectedCheats, not from the toggle's own
                // value.
                bool on = selected != null && Contains(selected, cheat);
                string name = PrettyName(raw);

                // These locals are declared inside the loop body, so each row's lambdas keep their
                // own link, cheat, name and locked state rather than the loop's last values.
                object capturedCheat = cheat;
                object capturedLink = link;
                bool capturedLocked = locked;
                string capturedName = name;

                // Locked wins over on/off in the label, e.g. "No End Campaign, locked" even if the
                // cheat sits in the selection.
                rows.Add(new ModelRow {
                    Label = name + ", " + (locked ? "locked" : on ? "on" : "off"),
                    Group = locked ? "Locked" : "Cheats",
                    Tag = TagFor(raw),
                    Detail = () => Describe(capturedCheat, capturedName, capturedLocked),
                    Commit = () => Toggle(capturedLink, capturedCheat, capturedName, capturedLocked)
                });
            }

            // The accept row is always added last; with two cheats selected its label reads
            // "Accept and close, 2 cheats on".
            rows.Add(new ModelRow {
                Label = selectedCount > 0
                    ? "Accept and close, " + selectedCount + (selectedCount == 1 ? " cheat on" : " cheats on")
                    : "Accept and close, no cheats",
                Group = "Actions",
                Tag = AcceptTag,
                Detail = () => "Saves this selection to the game setup and closes the cheats panel, returning you to the difficulty screen.",
                Commit = Accept
            });
        }

        /// <summary>The description the game authors for the cheat, else a generic line.</summary>
        private static string Describe(object cheat, string name, bool locked) {
            // Example for a locked cheat with completion 3 and no authored text: "Name. The game
            // ships no description for this cheat. Locked. Progress towards unlocking it: 3.
            // Cheats unlock...".
            StringBuilder sb = new StringBuilder();
            sb.Append(name).Append(". ");
            string authored = AuthoredDescription(cheat);
            if (!string.IsNullOrEmpty(authored)) sb.Append(authored).Append(". ");
            else sb.Append("The game ships no description for this cheat. ");

            if (locked) {
                sb.Append("Locked. ");
                // A progress of zero, or one that could not be read, is left out of the text.
                int completion = CheatCompletion(cheat);
                if (completion > 0) sb.Append("Progress towards unlocking it: ").Append(completion).Append(". ");
                sb.Append("Cheats unlock by completing the game; this one is not available yet, so Enter will not turn it on.");
            } else {
                sb.Append("Press Enter to turn it on or off. ").Append(CheatsActiveWarning());
            }
            return sb.ToString();
        }

        /// <summary>CGameManager's authored CheatDescriptions entry for a cheat, if any.</summary>
        private static string AuthoredDescription(object cheat) {
            try {
                // CheatDescriptions is read as a static IDictionary keyed by the cheat value
                // itself. Any missing step or exception gives null, which Describe replaces with
                // its generic line.
                Type gm = TypeCache.Resolve("CGameManager");
                IDictionary table = gm?.GetField("CheatDescriptions", SF)?.GetValue(null) as IDictionary;
                if (table == null || !table.Contains(cheat)) return null;
                return table[cheat] as string;
            } catch { return null; }
        }

        /// <summary>The in-game warning string, from its own language table.</summary>
        private static string CheatsActiveWarning() {
            try {
                // A result equal to the key itself is taken as an untranslated lookup, so the
                // built-in English line is used instead.
                string s = Accessibility.AccessibilityMgr.LocaliseGameKey("IG_Cheats_Warning_Text");
                if (!string.IsNullOrEmpty(s) && !string.Equals(s, "IG_Cheats_Warning_Text", StringComparison.OrdinalIgnoreCase)) return s;
            }
            catch {
                // fall through
            }
            return "Cheats active: you will not get a score or earn XP.";
        }

        /// <summary>localPlayerInfo.GetCheatCompletion for the cheat, or 0.</summary>
        private static int CheatCompletion(object cheat) {
            try {
                object profile = StaticValue("CGameManager", "localPlayerInfo");
                if (profile == null) return 0;
                // The first instance method named GetCheatCompletion whose single parameter
                // accepts this cheat is invoked. A null result, no match or any exception
                // (including an int conversion overflow) gives 0.
                foreach (MethodInfo m in profile.GetType().GetMethods(BF)) {
                    if (m.Name != "GetCheatCompletion") continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    if (!ps[0].ParameterType.IsInstanceOfType(cheat)) continue;
                    object value = m.Invoke(profile, new object[] { cheat });
                    return value == null ? 0 : Convert.ToInt32(value);
                }
            }
            catch { /* fall through */ }
            return 0;
        }

        /// <summary>NO_END_CAMPAIGN → "No End Campaign".</summary>
        private static string PrettyName(string raw) {
            if (string.IsNullOrEmpty(raw)) return "Cheat";
            // Double underscores leave empty segments untouched, so "A__B" becomes "A  B" with two
            // spaces.
            string[] parts = raw.Split('_');
            for (int i = 0; i < parts.Length; i++) {
                if (parts[i].Length == 0) continue;
                parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", parts);
        }

        /// <summary>Turns the cheat on or off, the way clicking its toggle does.</summary>
        private void Toggle(object link, object cheat, string name, bool locked) {
            try {
                object ov = Overlay;
                if (ov == null) return;
                // The locked state is the one captured when the row was built; a locked cheat is
                // never added, and the player hears its progress instead.
                if (locked) {
                    int completion = CheatCompletion(cheat);
                    Say(name + " is locked and cannot be turned on." + (completion > 0 ? " Progress towards unlocking it: " + completion + "." : ""), true);
                    return;
                }
                // The selection is read again at commit time instead of using the list captured
                // when the row was built.
                IList selected = Get(ov, "selectedCheats") as IList;
                if (selected == null) {
                    Say("The cheat list could not be reached.", true);
                    return;
                }

                // The new state is the opposite of current membership. Turning off removes every
                // equal entry, so a duplicate cannot leave the cheat still listed.
                bool on = !Contains(selected, cheat);
                if (on) selected.Add(cheat); else RemoveAll(selected, cheat);

                // The list changes before the toggle and the delegate, so the delegate's copy
                // already holds the new selection.
                SetToggle(link, on);
                Notify(ov, selected);

                // Membership is checked again after the delegate runs, so if the delegate changes
                // the list back, the player hears that the change did not hold.
                bool now = Contains(selected, cheat);
                if (now == on) Say(name + " " + (now ? "on" : "off") + ".", true);
                else Say(name + " could not be changed. It is still " + (now ? "on" : "off") + ".", true);
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
                Say("Changing that cheat failed.", true);
            }
        }

        /// <summary>Saves the selection by calling the overlay's SaveSettings, as the accept button does.</summary>
        private void Accept() {
            try {
                object ov = Overlay;
                if (ov == null) return;
                // Only a parameterless SaveSettings of any visibility is looked up.
                MethodInfo save = ov.GetType().GetMethod("SaveSettings", BF, null, Type.EmptyTypes, null);
                if (save == null) {
                    Say("The accept button could not be reached.", true);
                    return;
                }
                IList selected = Get(ov, "selectedCheats") as IList;
                // The count is taken before SaveSettings runs, so the announcement reports the
                // selection that was saved.
                int count = selected != null ? selected.Count : 0;
                save.Invoke(ov, null);
                Say(count > 0 ? "Cheats saved, " + count + (count == 1 ? " cheat on." : " cheats on.") : "Closed with no cheats on.", true);
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
                Say("Saving the cheat selection failed.", true);
            }
        }

        /// <summary>Invokes the overlay's cheatSelected delegate with the selection copied to an array.</summary>
        private static void Notify(object ov, IList selected) {
            try {
                Delegate del = Get(ov, "cheatSelected") as Delegate;
                if (del == null) return;
                // The list's own parameterless ToArray is used (for a List<T> this yields a T[]),
                // so the delegate gets a typed array. A list type without ToArray means no
                // notification is sent.
                MethodInfo toArray = selected.GetType().GetMethod("ToArray", BF, null, Type.EmptyTypes, null);
                object copy = toArray?.Invoke(selected, null);
                if (copy == null) return;
                // Exceptions from the delegate are logged here and never reach Toggle, which then
                // checks the list again.
                del.DynamicInvoke(new object[] { copy });
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        /// <summary>Sets link.toggle.value.</summary>
        private static void SetToggle(object link, bool value) {
            try {
                object toggle = Get(link, "toggle");
                if (toggle == null) return;
                // A missing toggle or a read-only value property is skipped silently.
                PropertyInfo prop = toggle.GetType().GetProperty("value", BF);
                if (prop != null && prop.CanWrite) prop.SetValue(toggle, value, null);
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        // --- helpers ---

        private static bool Contains(IList list, object item) {
            // Any exception from the list counts as "not contained".
            try { return list.Contains(item); }
            catch { return false; }
        }

        private static void RemoveAll(IList list, object item) {
            try {
                // Walking backwards keeps RemoveAt from shifting the indices still to be visited;
                // null elements are skipped and matching uses the element's Equals.
                for (int i = list.Count - 1; i >= 0; i--) {
                    object element = list[i];
                    if (element != null && element.Equals(item)) list.RemoveAt(i);
                }
            }
            catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }
        }

        /// <summary>
        /// Fields are tried before properties; a property with no getter, or any exception, gives
        /// null.
        /// </summary>
        private static object Get(object o, string member) {
            if (o == null) return null;
            try {
                Type t = o.GetType();
                FieldInfo f = t.GetField(member, BF);
                if (f != null) return f.GetValue(o);
                PropertyInfo p = t.GetProperty(member, BF);
                return p != null && p.CanRead ? p.GetValue(o, null) : null;
            }
            catch { return null; }
        }

        private static bool Flag(object o, string member) {
            try {
                object value = Get(o, member);
                // Only a boxed true counts; a missing member or a non-bool value reads as false.
                return value is bool && (bool)value;
            }
            catch { return false; }
        }

        private static object StaticValue(string typeName, string member) {
            try {
                Type t = TypeCache.Resolve(typeName);
                if (t == null) return null;
                // A static field is tried first and a static property only if the field is missing
                // or null.
                object value = t.GetField(member, SF)?.GetValue(null);
                if (value == null) value = t.GetProperty(member, SF)?.GetValue(null, null);
                return value;
            }
            catch { return null; }
        }
    }
}
