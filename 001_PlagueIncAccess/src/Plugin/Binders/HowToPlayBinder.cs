/*
 * Builds a read-only line-by-line navigator over the How to Play page of the game's pedia screen.
 * Bind maps section and end keys, then calls Rebuild. Rebuild gathers visible label lines from the
 * content root, turns lines that also appear as button captions into section headings, and groups
 * the following lines under them. Bind then speaks a summary from the line and section counts
 * Rebuild stored. ContentRoot and SectionTitles reach into the game screen by reflection and fall
 * back to a default on failure, and Refresh does nothing, so the page is read once per bind.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Reads the pedia's CMainHowToPlaySubScreen. The screen stacks a
    // UIDraggablePanel of UILabels with a heading line per section
    // ("Actions", "General commands", ...) and the body lines below
    // it. Reading the panel gives Up/Down line-by-line reading and
    // H to jump sections.
    public sealed class HowToPlayBinder : IScreenBinder
    {
        private AccessibilityCore _core;
        private MonoBehaviour _gameScreen;
        private AccessibleScreen _screen;
        /// <summary>
        /// Both counts are set by Rebuild and spoken by Bind, so Rebuild must run before the
        /// announcement.
        /// </summary>
        private int _lineCount;
        private int _sectionCount;

        public string TargetTypeName
        {
            get { return "CMainHowToPlaySubScreen"; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("How to play", core.Speech, core.Input);
            // The default map is used without dropdown or timeout keys; the text-reading keys are
            // added below.
            DefaultKeyMap.Apply(_screen, gameScreen, hasDropdowns: false, hasTimeouts: false);
            // This is a text screen, not a world map: arrows read
            // line by line, H jumps between sections, Home/End reach
            // the ends.
            _screen.Context.Bind(
                KeyCode.H, LogicalAction.NextGroup);
            _screen.Context.BindShift(
                KeyCode.H, LogicalAction.PrevGroup);
            _screen.Context.Bind(
                KeyCode.Home, LogicalAction.MoveFirst);
            _screen.Context.Bind(
                KeyCode.End, LogicalAction.MoveLast);
            // Must come before the announcement, which reads the counts stored here.
            Rebuild();
            core.SetActiveScreen(_screen);
            _core.Output(
                "How to play, " + _lineCount + " lines in "
                    + _sectionCount + " sections. Up and Down read it "
                    + "line by line. H moves to the next section, "
                    + "Shift H the previous. Home and End jump to the "
                    + "start and end. Escape leaves.",
                SpeechPriority.UI, null, interrupt: true);
        }

        private void Rebuild()
        {
            // Does nothing when unbound, leaving the counts as they were.
            if (_screen == null || _gameScreen == null) return;
            _screen.ClearItems();
            HashSet<string> sectionTitles = SectionTitles();

            // Lines come from the content root only; button captions come separately from
            // SectionTitles.
            List<string> lines = CollectVisibleLines(ContentRoot());
            _lineCount = lines.Count;
            _sectionCount = 0;
            if (lines.Count == 0)
            {
                _screen.AddItem(new AccessibleItem(
                    "The guide text could not be read on this screen.",
                    ItemRole.StaticText, null));
                return;
            }
            // A heading is a label the game lists as a section
            // title. If none match, no line is made a heading.
            int matched = 0;
            // Headings are used only when some lines match but not all. For example, 3 matches in
            // 40 lines turns headings on, while 0 or 40 matches leaves every line as plain text.
            foreach (string line in lines) if (sectionTitles.Contains(line)) matched++;
            bool byButtons = matched > 0 && matched < lines.Count;
            // Lines before the first heading are grouped under "How to play".
            string section = "How to play";
            foreach (string line in lines)
            {
                if (byButtons && sectionTitles.Contains(line))
                {
                    section = line;
                    _sectionCount++;
                    _screen.AddItem(new AccessibleItem(
                        line, ItemRole.GroupHeader, null)
                    { Group = section });
                }
                else
                {
                    _screen.AddItem(new AccessibleItem(
                        line, ItemRole.StaticText, null)
                    { Group = section });
                }
            }
            // If no recognizable structure, show a flat read-only list.
            if (!_screen.HasFocusableItem())
            {
                // Falls back to a flat list without groups, and resets the section count, so the
                // announcement reports 0 sections.
                _screen.ClearItems();
                foreach (string line in lines)
                    _screen.AddItem(new AccessibleItem(
                        line, ItemRole.StaticText, null));
                _sectionCount = 0;
            }
        }

        // The section titles: each button's own captions.
        private HashSet<string> SectionTitles()
        {
            // Case-insensitive, so a caption that differs from a line only in case still counts as
            // a heading.
            var titles = new HashSet<string>(
                System.StringComparer.OrdinalIgnoreCase);
            try
            {
                System.Reflection.FieldInfo f =
                    _gameScreen.GetType().GetField(
                        "buttons",
                        BindingFlags.Public | BindingFlags.Instance);
                // The buttons field must be a public instance field holding an IList. Every entry
                // that is a Component contributes the visible label lines under its transform.
                IList buttons = f != null
                    ? f.GetValue(_gameScreen) as IList : null;
                if (buttons == null) return titles;
                foreach (object button in buttons)
                {
                    Component buttonComponent = button as Component;
                    if (buttonComponent == null) continue;
                    foreach (string caption in CollectVisibleLines(
                        buttonComponent.transform))
                        titles.Add(caption);
                }
            }
            catch
            {
            }
            // A missing field or a swallowed failure leaves this empty, which turns headings off
            // in Rebuild.
            return titles;
        }

        public void Refresh()
        {
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        // The pedia's draggable panel holds the page as one label
        // per line. Root: the dragPanel field, else a GameObject
        // carrying UIDraggablePanel, else everything under the
        // screen.
        private Transform ContentRoot()
        {
            try
            {
                // First choice is a public dragPanel field holding a Component. A failure here is
                // logged and the search below runs.
                System.Reflection.FieldInfo f =
                    _gameScreen.GetType().GetField(
                        "dragPanel",
                        BindingFlags.Public | BindingFlags.Instance);
                Component panel = f != null
                    ? f.GetValue(_gameScreen) as Component : null;
                if (panel != null) return panel.transform;
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
            try
            {
                // A depth-first walk in child order. The first transform carrying a component
                // whose type is named UIDraggablePanel becomes the root.
                var stack = new Stack<Transform>();
                stack.Push(_gameScreen.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    foreach (Component c
                        in t.GetComponents<Component>())
                    {
                        if (c == null) continue;
                        if (c.GetType().Name == "UIDraggablePanel")
                            return t;
                    }
                    for (int i = t.childCount - 1; i >= 0; i--)
                        stack.Push(t.GetChild(i));
                }
            }
            catch (System.Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
            // Without a panel, the whole screen is read.
            return _gameScreen.transform;
        }

        // Labels in scene-graph order. The root is always read;
        // below it, inactive GameObjects and their subtrees are
        // skipped.
        private static List<string> CollectVisibleLines(Transform root)
        {
            var lines = new List<string>();
            if (root == null) return lines;
            var stack = new Stack<Transform>();
            stack.Push(root);
            bool atRoot = true;
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                // Checks activeSelf rather than activeInHierarchy. An inactive object's children
                // are never pushed, so its whole subtree drops out.
                if (!atRoot && !t.gameObject.activeSelf) continue;
                atRoot = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c == null) continue;
                    // Labels are matched by type name, so any component type named UILabel
                    // qualifies.
                    if (c.GetType().Name != "UILabel") continue;
                    try
                    {
                        object value = c.GetType().GetProperty("text")
                            ?.GetValue(c, null);
                        string text = value as string;
                        if (string.IsNullOrEmpty(text)) continue;
                        // A multi-line label becomes several trimmed lines. For example, "a" is
                        // dropped while "OK" is kept.
                        foreach (string raw
                            in text.Split('\n'))
                        {
                            string line = raw.Trim();
                            // Skip empty and single-character lines.
                            if (line.Length < 2) continue;
                            lines.Add(line);
                        }
                    }
                    catch
                    {
                    }
                }
                // Children are pushed last to first, so they pop in scene order.
                for (int j = t.childCount - 1; j >= 0; j--)
                    stack.Push(t.GetChild(j));
            }
            return lines;
        }
    }
}
