/*
 * Turns a game sub-screen into a screen-reader page of text lines followed by buttons. Bind first
 * works out a title from a header label, or from the GameObject name if none is found. It then
 * sets a reflected Back method as the back action, rebuilds the items, activates the screen and
 * announces how many lines it has. Rebuild walks the NGUI transform tree twice: once for labelled
 * buttons, and once for label text that sits outside buttons. Bind must run before Refresh,
 * because Unbind nulls the references that Rebuild checks. The file also holds LoadGameBinder,
 * which turns a shared static save-menu model into list items.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin.Binders {
    public sealed class LicensesBinder : IScreenBinder {
        /// <summary>
        /// Type name this binder attaches to. It is fixed at construction and defaults to
        /// "CMainSubScreen".
        /// </summary>
        private readonly string _targetTypeName;

        private AccessibilityCore _core;
        private UnityEngine.MonoBehaviour _gameScreen;
        private AccessibleScreen _screen;
        /// <summary>
        /// Number of static text lines added by the last Rebuild, not counting the skipped title or
        /// the buttons. Bind speaks it in its announcement.
        /// </summary>
        private int _lineCount;
        /// <summary>
        /// Used only until Bind replaces it with ResolveTitle's result.
        /// </summary>
        private string _title = "Licences";

        public LicensesBinder(string targetTypeName = "CMainSubScreen") {
            _targetTypeName = targetTypeName;
        }

        public string TargetTypeName { get { return _targetTypeName; } }

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen) {
            _core = core;
            _gameScreen = gameScreen;
            // Resolved before the screen is created, because AccessibleScreen takes the title as
            // its name and Rebuild compares lines against it.
            _title = ResolveTitle(gameScreen);
            _screen = new AccessibleScreen(_title, core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            // BackAction is set only when the game screen has a public parameterless Back method;
            // otherwise it is not assigned here.
            var back = ResolveBackInvoke(gameScreen);
            if (back != null) _screen.BackAction = back;
            // Rebuild runs before Output so that _lineCount is current. For example, with title
            // "Licences" and 12 lines, the speech starts "Licences, 12 lines.".
            Rebuild();
            core.SetActiveScreen(_screen);
            core.Output(_title + ", " + _lineCount
                + " lines. Up and Down read it line by line. Home and End jump to the start and end. Backspace goes back.",
                SpeechPriority.UI, interrupt: true);
        }

        public void Unbind() {
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        public void Refresh() {
            if (_screen == null) return;
            Rebuild();
        }

        private void Rebuild() {
            // Both references are nulled by Unbind, so a Refresh after Unbind does nothing.
            if (_screen == null || _gameScreen == null) return;
            _screen.ClearItems();
            _lineCount = 0;

            List<KeyValuePair<string, UnityEngine.Component>> buttons
                = new List<KeyValuePair<string, UnityEngine.Component>>();
            List<string> lines = new List<string>();
            // One try covers both walks. If CollectButtons throws, CollectLines never runs, lines
            // stays empty, and the fallback message below is used.
            try {
                CollectButtons(_gameScreen.transform, true, buttons);
                CollectLines(_gameScreen.transform, true, lines);
            } catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
            }

            // The header label usually also shows up among the collected lines. Only its first
            // case-insensitive match is dropped, so a later repeat of the title is still read.
            bool titleSkipped = false;
            foreach (string ln in lines) {
                if (!titleSkipped && string.Equals(ln, _title, StringComparison.OrdinalIgnoreCase)) {
                    titleSkipped = true;
                    continue;
                }
                _screen.AddItem(new AccessibleItem(ln, ItemRole.StaticText));
                _lineCount++;
            }

            foreach (KeyValuePair<string, UnityEngine.Component> b in buttons) {
                UnityEngine.Component cap = b.Value;
                _screen.AddItem(new AccessibleItem(b.Key, ItemRole.Button,
                    () => NguiClick.Click(cap)));
            }
            // If no text line was added, or nothing on the screen is focusable, the page is
            // rebuilt as one explanatory line followed by the same buttons again, since ClearItems
            // removed them.
            if (_lineCount == 0 || !_screen.HasFocusableItem()) {
                PIALog.Warn("LicensesBinder: no readable text under " + _gameScreen.gameObject.name);
                _screen.ClearItems();
                _screen.AddItem(new AccessibleItem(
                    _title + ". The text on this page could not be read. Press Backspace to go back, and please report it.",
                    ItemRole.StaticText));
                foreach (KeyValuePair<string, UnityEngine.Component> b in buttons) {
                    UnityEngine.Component cap = b.Value;
                    _screen.AddItem(new AccessibleItem(b.Key, ItemRole.Button,
                        () => NguiClick.Click(cap)));
                }
            }
        }

        /// <summary>
        /// Depth-first walk in reading order. The root is always read, even if inactive. Non-root
        /// inactive nodes and any node carrying a button component are pruned with their whole
        /// subtree, so button captions never appear as text. Each UILabel text is split on
        /// newlines, trimmed, and pieces shorter than 2 characters are dropped. For example, "MIT
        /// Licence\n \nX\nBSD" yields "MIT Licence" and "BSD".
        /// </summary>
        private static void CollectLines(UnityEngine.Transform t, bool isRoot, List<string> outp) {
            if (t == null) return;
            if (!isRoot && !t.gameObject.activeSelf) return;
            if (!isRoot && FindButton(t) != null) return;
            foreach (UnityEngine.Component c in t.GetComponents<UnityEngine.Component>()) {
                if (c == null || c.GetType().Name != "UILabel") continue;
                try {
                    string text = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                    if (string.IsNullOrEmpty(text)) continue;
                    foreach (string ln in text.Split('\n')) {
                        string v = ln.Trim();
                        if (v.Length < 2) continue;
                        outp.Add(v);
                    }
                } catch { }
            }
            foreach (UnityEngine.Transform child in ChildrenInReadingOrder(t))
                CollectLines(child, false, outp);
        }

        /// <summary>
        /// Stops descending at the first node with a button, so buttons nested inside another
        /// button are not collected. Each button is named by the first non-empty label text in its
        /// subtree. Buttons whose text is empty are skipped.
        /// </summary>
        private static void CollectButtons(UnityEngine.Transform t, bool isRoot,
                                           List<KeyValuePair<string, UnityEngine.Component>> outp) {
            if (t == null) return;
            if (!isRoot && !t.gameObject.activeSelf) return;
            UnityEngine.Component btn = isRoot ? null : FindButton(t);
            if (btn != null) {
                string name = FirstLabelText(t);
                if (!string.IsNullOrEmpty(name))
                    outp.Add(new KeyValuePair<string, UnityEngine.Component>(name.Trim(), btn));
            } else {
                foreach (UnityEngine.Transform child in ChildrenInReadingOrder(t))
                    CollectButtons(child, false, outp);
            }
        }

        /// <summary>
        /// Children are kept in hierarchy order unless the node has a UITable whose public "sorted"
        /// field is true. In that case they are ordered by ordinal name comparison, so "10" comes
        /// before "2". If an exception occurs, the partly filled list is returned.
        /// </summary>
        private static List<UnityEngine.Transform> ChildrenInReadingOrder(UnityEngine.Transform t) {
            List<UnityEngine.Transform> list = new List<UnityEngine.Transform>();
            try {
                for (int i = 0; i < t.childCount; i++) list.Add(t.GetChild(i));
                UnityEngine.Component ut = FindComponentNamed(t, "UITable");
                if (ut != null) {
                    FieldInfo f = ut.GetType().GetField("sorted",
                        BindingFlags.Public | BindingFlags.Instance);
                    object v = f != null ? f.GetValue(ut) : null;
                    if (v is bool && (bool)v)
                        list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                }
            } catch { }
            return list;
        }

        /// <summary>
        /// Matches on the short type name only. It returns the first match, or null if there is
        /// none or the lookup throws.
        /// </summary>
        private static UnityEngine.Component FindComponentNamed(UnityEngine.Transform t, string typeName) {
            try {
                foreach (UnityEngine.Component c in t.GetComponents<UnityEngine.Component>())
                    if (c != null && c.GetType().Name == typeName) return c;
            } catch { }
            return null;
        }

        /// <summary>
        /// Returns the first component whose type is one of the three NGUI button names, or null.
        /// </summary>
        private static UnityEngine.Component FindButton(UnityEngine.Transform t) {
            try {
                foreach (UnityEngine.Component c in t.GetComponents<UnityEngine.Component>()) {
                    if (c == null) continue;
                    string tn = c.GetType().Name;
                    if (tn == "UIButton" || tn == "UIImageButton" || tn == "UIButtonMessage") return c;
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// Pre-order search using an explicit stack. Children are pushed in reverse so the first
        /// child is popped first. Active state is not checked, so labels on inactive nodes count.
        /// The raw text is returned with any newlines intact.
        /// </summary>
        private static string FirstLabelText(UnityEngine.Transform root) {
            try {
                Stack<UnityEngine.Transform> stack = new Stack<UnityEngine.Transform>();
                stack.Push(root);
                while (stack.Count > 0) {
                    UnityEngine.Transform t = stack.Pop();
                    foreach (UnityEngine.Component c in t.GetComponents<UnityEngine.Component>()) {
                        if (c == null || c.GetType().Name != "UILabel") continue;
                        string text = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                    for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// The fallback is computed before the search, so a null screen or a throwing search still
        /// yields a name. A null screen gives "Information".
        /// </summary>
        private static string ResolveTitle(UnityEngine.MonoBehaviour screen) {
            string fallback = Humanise(screen != null ? screen.gameObject.name : null);
            try {
                string fromLabel = FindHeaderLabel(screen.transform, true);
                if (!string.IsNullOrEmpty(fromLabel)) return fromLabel;
            } catch { }
            return fallback;
        }

        /// <summary>
        /// Depth-first search for a node whose name contains "Title" or "Header". Below the root,
        /// inactive, UITable and button subtrees are skipped. The matching node's first label has
        /// its newlines flattened, and all-caps text becomes sentence case: "OPEN SOURCE LICENCES"
        /// becomes "Open source licences". A result of one character or less is ignored and the
        /// search continues into the children.
        /// </summary>
        private static string FindHeaderLabel(UnityEngine.Transform t, bool isRoot) {
            if (t == null) return null;
            if (!isRoot && !t.gameObject.activeSelf) return null;
            if (!isRoot && FindComponentNamed(t, "UITable") != null) return null;
            if (!isRoot && FindButton(t) != null) return null;
            string n = t.gameObject.name ?? string.Empty;
            bool titled = n.IndexOf("Title", StringComparison.OrdinalIgnoreCase) >= 0
                || n.IndexOf("Header", StringComparison.OrdinalIgnoreCase) >= 0;
            if (titled) {
                string text = FirstLabelText(t);
                if (!string.IsNullOrEmpty(text)) {
                    text = text.Replace("\n", " ").Trim();
                    if (text.Length > 1 && text == text.ToUpperInvariant())
                        text = text.Substring(0, 1) + text.Substring(1).ToLowerInvariant();
                    if (text.Length > 1) return text;
                }
            }
            for (int i = 0; i < t.childCount; i++) {
                string c = FindHeaderLabel(t.GetChild(i), false);
                if (!string.IsNullOrEmpty(c)) return c;
            }
            return null;
        }

        /// <summary>
        /// Strips at most one prefix. Longer prefixes come first, so "Menu_Sub_" wins over "Menu_".
        /// Underscores then become spaces: "Menu_Sub_Credits_Page" becomes "Credits Page". Null,
        /// empty, or nothing left after stripping gives "Information".
        /// </summary>
        private static string Humanise(string goName) {
            if (string.IsNullOrEmpty(goName)) return "Information";
            string s = goName;
            string[] prefixes = { "Menu_Sub_", "Main_Sub_", "Menu_", "Main_" };
            foreach (string p in prefixes) {
                if (s.StartsWith(p, StringComparison.OrdinalIgnoreCase)) {
                    s = s.Substring(p.Length);
                    break;
                }
            }
            s = s.Replace('_', ' ').Trim();
            return s.Length == 0 ? "Information" : s;
        }

        /// <summary>
        /// Looks up a public instance Back method with no parameters. The returned action logs any
        /// exception from the call instead of letting it escape into input handling. It returns
        /// null when the method is absent or the lookup fails.
        /// </summary>
        private static Action ResolveBackInvoke(UnityEngine.MonoBehaviour screen) {
            if (screen == null) return null;
            try {
                MethodInfo m = screen.GetType().GetMethod("Back",
                    BindingFlags.Public | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                if (m == null) return null;
                UnityEngine.MonoBehaviour captured = screen;
                return () => {
                    try { m.Invoke(captured, null); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                };
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            return null;
        }
    }

    /// <summary>
    /// Save-slot list driven by one static WindowlessSaveMenuScreen model. Each bind attaches the
    /// core to the model and clears any pending confirmation before building items.
    /// </summary>
    public sealed class LoadGameBinder : IScreenBinder {
        /// <summary>
        /// Static, so model state outlives each binder instance; this is why Bind and Unbind both
        /// call ClearConfirm.
        /// </summary>
        private static readonly
            PlagueIncAccess.Windowless.WindowlessSaveMenuScreen Model
            = new PlagueIncAccess.Windowless.WindowlessSaveMenuScreen();

        private AccessibleScreen _screen;
        private AccessibilityCore _core;
        private int _slotCount;

        public string TargetTypeName { get { return "CMainLoadSubScreen"; } }

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen) {
            _core = core;
            _screen = new AccessibleScreen("Load Game", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            _screen.BackAction = BackButtonHelper.ResolveClickBack(gameScreen);
            Model.Attach(core);
            Model.ClearConfirm();
            BuildItems();
            core.SetActiveScreen(_screen);
            // Singular and plural wording: 1 gives "1 slot", 3 gives "3 slots".
            int slots = _slotCount;
            core.Output(slots == 0
                    ? "Load game. No saved games found."
                    : "Load game. " + slots + " slot" + (slots == 1 ? "" : "s")
                      + ". Up and Down arrows move, Space reads details, Enter loads.",
                SpeechPriority.UI);
        }

        /// <summary>
        /// Refreshes the model, then turns each row into a list item. Activating an item runs the
        /// row's Commit, if any, then rebuilds from a fresh model.
        /// </summary>
        private void BuildItems() {
            if (_screen == null) return;
            Model.Refresh();
            _screen.ClearItems();
            foreach (PlagueIncAccess.Windowless.ModelRow row in Model.Rows) {
                PlagueIncAccess.Windowless.ModelRow captured = row;
                _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.ListItem)
                {
                    DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                    OnActivate = () => {
                        if (captured.Commit != null) captured.Commit();
                        BuildItems();
                    },
                });
            }
            // Counted before the placeholder is added, so an empty model announces "No saved games
            // found." while the list still holds one static line.
            _slotCount = _screen.ItemCount;
            if (_screen.ItemCount == 0) {
                _screen.AddItem(new AccessibleItem(
                    "No saved games. Start a game from the main menu first.", ItemRole.StaticText));
            }
        }

        public void Refresh() {
            BuildItems();
        }

        public void Unbind() {
            // Errors from ClearConfirm are swallowed so the references are always released.
            try { Model.ClearConfirm(); } catch { }
            _screen = null;
            _core = null;
        }
    }
}
