namespace PlagueIncAccess.Menu
{
    using System;
    using System.Collections.Generic;
    using PlagueIncAccess.Input;
    using PlagueIncAccess.Speech;

    /// <summary>
    /// A flat list of AccessibleItems read through the speech queue. The screen's own Context maps
    /// keys to logical actions, and HandleAction moves the focus, activates, reads and goes back.
    /// Nothing is focused until the first move (Current is null).
    /// </summary>
    public class AccessibleScreen
    {
        private readonly List<AccessibleItem> _items = new List<AccessibleItem>();
        private int _cursor = -1;

        public AccessibleScreen(string name, SpeechMgr speech, InputMgr input)
        {
            Name = name;
            Speech = speech;
            Input = input;
            Context = new InputContext(name);
        }

        public string Name { get; }
        public SpeechMgr Speech { get; }
        public InputMgr Input { get; }
        public InputContext Context { get; }
        public Action BackAction { get; set; }

        /// <summary>An overlay still takes keys while the input gate is closed.</summary>
        public bool IsOverlay { get; set; }

        public int ItemCount => _items.Count;

        // The cursor survives ClearItems, so a rebuilt list keeps its focus position; one left past a
        // shorter list's end counts as nothing focused.
        public AccessibleItem Current => _cursor >= 0 && _cursor < _items.Count ? _items[_cursor] : null;

        public void AddItem(AccessibleItem item)
        {
            if (item != null) _items.Add(item);
        }

        public void ClearItems() { _items.Clear(); }

        public AccessibleItem GetItemAt(int index) => index >= 0 && index < _items.Count ? _items[index] : null;

        /// <summary>True when some item is more than static text, so arrows have somewhere to land.</summary>
        public bool HasFocusableItem() => _items.Exists(i => i.Role != ItemRole.StaticText);

        /// <summary>Moves the focus to the first item with this label, silently.</summary>
        public bool TryFocusLabel(string label)
        {
            int i = _items.FindIndex(it => it.Label == label);
            if (i < 0) return false;
            _cursor = i;
            return true;
        }

        public virtual void HandleAction(LogicalAction action)
        {
            if (Input != null && Input.IsBlocked && !IsOverlay) return;
            if (_cursor >= _items.Count) _cursor = -1;
            AccessibleItem cur = Current;
            switch (action)
            {
                case LogicalAction.MoveNext: Focus(_cursor < 0 ? 0 : _cursor + 1); break;
                case LogicalAction.MovePrev: Focus(_cursor < 0 ? 0 : _cursor - 1); break;
                case LogicalAction.MoveFirst: Focus(0); break;
                case LogicalAction.MoveLast: Focus(_items.Count - 1); break;
                case LogicalAction.NextItemWrap: if (_items.Count > 0) Focus((_cursor + 1) % _items.Count); break;
                case LogicalAction.PrevItemWrap: if (_items.Count > 0) Focus((_cursor - 1 + _items.Count) % _items.Count); break;
                case LogicalAction.NextGroup: Focus(FindGroupStart(1)); break;
                case LogicalAction.PrevGroup: Focus(FindGroupStart(-1)); break;
                case LogicalAction.Activate:
                    if (cur == null) Say(Name + ". " + _items.Count + " items.");
                    else if (cur.IsDisabled) Say(cur.Label + ", disabled.");
                    else Run(cur.OnActivate);
                    break;
                case LogicalAction.Back: Run(BackAction); break;
                case LogicalAction.NudgeLeft: Run(cur?.OnLeft); break;
                case LogicalAction.NudgeRight: Run(cur?.OnRight); break;
                case LogicalAction.ReadCurrent:
                    if (cur == null) Say(Name + ". Nothing focused.");
                    else Say(Join(cur.ToSpeech(verbose: true), cur.CurrentDescription));
                    break;
                case LogicalAction.ReadContext:
                    Say(Name + ", " + (cur == null ? _items.Count + " items" : cur.Label + ", " + (_cursor + 1) + " of " + _items.Count) + ".");
                    break;
                case LogicalAction.ToggleHelp:
                    Say("Arrows move, Enter activates, Space reads the position, Shift+Space reads the item, Backspace goes back, Tab switches group or tab, Control silences speech.");
                    break;
                case LogicalAction.SilenceSpeech: Speech?.FlushAll(); break;
            }
        }

        /// <summary>Type-ahead: a letter jumps to the next item starting with it, wrapping.</summary>
        public virtual void HandleText(char ch)
        {
            if (Input != null && Input.IsBlocked && !IsOverlay) return;
            char target = char.ToLowerInvariant(ch);
            for (int step = 1; step <= _items.Count; step++)
            {
                int i = (_cursor + step) % _items.Count;
                if (_items[i].TypeAheadChar == target) { Focus(i); return; }
            }
        }

        // Movement stops at both ends: an index outside the list leaves the focus and says nothing.
        private void Focus(int index)
        {
            if (index < 0 || index >= _items.Count) return;
            _cursor = index;
            AccessibleItem it = _items[index];
            Speech?.Speak(it.ToSpeech() + ", " + (index + 1) + " of " + _items.Count, SpeechPriority.UI, "focus", true);
            Run(it.OnFocus);
        }

        private int FindGroupStart(int dir)
        {
            if (_items.Count == 0) return -1;
            int i = Math.Max(_cursor, 0);
            string group = _items[i].Group;
            for (i += dir; i >= 0 && i < _items.Count; i += dir)
            {
                if (_items[i].Group == group) continue;
                // Going back lands on the first item of the previous group.
                group = _items[i].Group;
                while (dir < 0 && i > 0 && _items[i - 1].Group == group) i--;
                return i;
            }
            return -1;
        }

        private void Run(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        private void Say(string text) { Speech?.Speak(text, SpeechPriority.UI, null, true); }

        private static string Join(string a, string b) => string.IsNullOrEmpty(b) ? a : a + ". " + b;
    }
}
