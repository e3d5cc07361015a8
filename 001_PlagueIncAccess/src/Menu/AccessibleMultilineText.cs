namespace PlagueIncAccess.Menu
{
    using System.Collections.Generic;

    // Special item that breaks multiline game text into addressable lines,
    // where line-by-line read-through is more useful than dumping the whole
    // blob as one flat speech run.
    public class AccessibleMultilineText : AccessibleItem
    {
        private readonly List<string> _lines;
        private int _curLine;

        public AccessibleMultilineText(string label, IList<string> lines)
        {
            Label = label;
            Role = ItemRole.StaticText;
            // Copies the lines, so later changes to the caller's list are not seen.
            _lines = lines == null ? new List<string>() : new List<string>(lines);
        }

        public override string ToSpeech() => ToSpeech(verbose: false);

        /// <summary>
        /// Speaks the label and the first line only, whatever the current line is. Verbose is
        /// ignored.
        /// </summary>
        public override string ToSpeech(bool verbose)
        {
            var first = _lines.Count > 0 ? _lines[0] : "";
            if (string.IsNullOrEmpty(Label)) return first;
            return string.IsNullOrEmpty(first) ? Label : Label + ": " + first;
        }

        /// <summary>
        /// Single-line navigation: returns the new line, or null if we're
        /// already on the last line. The screen is responsible for deciding
        /// whether null means "navigation refused, stay".
        /// </summary>
        public string ReadNextLine()
        {
            _curLine++;
            if (_curLine >= _lines.Count)
            {
                // With no lines this sets -1. ReadCurrentLine then returns "", and the next
                // ReadNextLine returns null again.
                _curLine = _lines.Count - 1;
                return null;
            }
            return _lines[_curLine];
        }

        public string ReadPrevLine()
        {
            // Already at the first line (or -1 with no lines): reset to 0, return null.
            if (_curLine <= 0)
            {
                _curLine = 0;
                return null;
            }
            _curLine--;
            return _lines[_curLine];
        }

        public string ReadCurrentLine() =>
            _curLine >= 0 && _curLine < _lines.Count ? _lines[_curLine] : "";

        /// <summary>
        /// Example: ["A", "B"] is read as "A. B".
        /// </summary>
        public string ReadAllLines() => string.Join(". ", _lines.ToArray());

        public void Reset() => _curLine = 0;

        public int LineCount => _lines.Count;
    }
}
