using System;
using System.Collections.Generic;
using Accessibility;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// One row of a windowless screen: a label that is spoken when the row is reached, a detail that is
    /// spoken on demand, and an action that runs when the row is committed.
    /// </summary>
    public sealed class ModelRow
    {
        public string Label;
        public Func<string> Detail;
        public Action Commit;
        public string Group;
        public object Tag;
    }

    /// <summary>
    /// Common behaviour for the windowless screens: a list of rows built from the game's own state,
    /// moved through row by row, committed one row at a time and read through the speech output.
    /// </summary>
    public abstract class WindowlessScreen
    {
        protected AccessibilityCore Core;

        private readonly List<ModelRow> _rows = new List<ModelRow>();
        private int _cursor = -1;

        public abstract string Title { get; }

        protected abstract void BuildRows(List<ModelRow> rows);

        public int Count { get { return _rows.Count; } }
        public int Cursor { get { return _cursor; } }
        public ModelRow Current { get { return (_cursor >= 0 && _cursor < _rows.Count) ? _rows[_cursor] : null; } }
        public IList<ModelRow> Rows { get { return _rows; } }

        public void Attach(AccessibilityCore core)
        {
            Core = core;
        }

        /// <summary>
        /// Rebuild the rows from the game's own state. The cursor follows the same row when it still
        /// exists, so a refresh while the screen is open does not jump the player to the top.
        /// </summary>
        public void Refresh()
        {
            // The anchor is matched by reference, so a row is followed only if BuildRows reuses
            // the same tag object.
            object anchor = Current != null ? Current.Tag : null;

            _rows.Clear();
            try
            {
                // If BuildRows throws, the rows added before the exception stay, and the screen
                // shows that partial list.
                BuildRows(_rows);
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
            }

            // Without a matching anchor, the cursor goes to the first row, or to -1 when there are
            // no rows.
            _cursor = _rows.Count > 0 ? 0 : -1;
            if (anchor != null)
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    if (_rows[i].Tag == anchor) { _cursor = i; break; }
                }
            }
        }

        public bool Move(int delta)
        {
            if (_rows.Count == 0) return false;
            // Movement stops at both ends and does not wrap. It returns false when the cursor
            // stays put.
            int next = _cursor + delta;
            if (next < 0 || next >= _rows.Count) return false;
            _cursor = next;
            return true;
        }

        public bool MoveTo(int index)
        {
            if (index < 0 || index >= _rows.Count) return false;
            _cursor = index;
            return true;
        }

        public bool JumpToLetter(char c)
        {
            if (_rows.Count == 0) return false;
            char target = char.ToUpperInvariant(c);

            // The search starts after the cursor and wraps, ending on the cursor's own row. With 5
            // rows and the cursor at 3, it checks 4, 0, 1, 2, 3. A cursor of -1 starts at row 0.
            for (int step = 1; step <= _rows.Count; step++)
            {
                int i = (_cursor + step) % _rows.Count;
                string label = _rows[i].Label;
                if (!string.IsNullOrEmpty(label) && char.ToUpperInvariant(label[0]) == target)
                {
                    _cursor = i;
                    return true;
                }
            }
            return false;
        }

        public void SpeakCurrent(bool interrupt = true)
        {
            ModelRow row = Current;
            if (row == null)
            {
                Say(Title + " is empty.", interrupt);
                return;
            }
            // The position is spoken 1-based, for example "…, 2 of 7".
            Say(row.Label + ", " + (_cursor + 1) + " of " + _rows.Count, interrupt);
        }

        public void SpeakDetail()
        {
            ModelRow row = Current;
            if (row == null || row.Detail == null) return;

            string text = null;
            try { text = row.Detail(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            if (!string.IsNullOrEmpty(text)) Say(text, true);
        }

        /// <summary>
        /// Commit the current row. Rows are rebuilt afterwards, because the commit normally changes
        /// what the screen should show.
        /// </summary>
        public void Activate()
        {
            ModelRow row = Current;
            if (row == null || row.Commit == null) return;
            // The exception is logged and Refresh still runs, so the list reflects whatever the
            // commit changed.
            try { row.Commit(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            Refresh();
        }

        protected void Say(string text, bool interrupt = false)
        {
            // Nothing is spoken before Attach. Speech errors are swallowed so they cannot break
            // navigation.
            try { Core?.Output(text, Speech.SpeechPriority.UI, null, interrupt); }
            catch { }
        }
    }
}
