using System;
using System.Collections.Generic;

namespace PlagueIncAccess
{
    /// <summary>
    /// Browsable history of spoken notifications: one bounded ring per BufferKind, plus the All
    /// ring that receives every message. One kind is the current view; Previous and Next step
    /// through it, and every call returns the text to speak, or null when there is nothing to say
    /// (stepping past either end).
    /// </summary>
    public sealed class NotificationBuffer
    {
        public const int Capacity = 100;

        static readonly BufferKind[] s_kinds = (BufferKind[])Enum.GetValues(typeof(BufferKind));

        readonly Dictionary<BufferKind, List<string>> _rings = new Dictionary<BufferKind, List<string>>();
        readonly Dictionary<BufferKind, int> _cursors = new Dictionary<BufferKind, int>();
        readonly object _lock = new object();
        int _kindIndex;

        public NotificationBuffer()
        {
            foreach (BufferKind k in s_kinds)
            {
                _rings[k] = new List<string>();
                // -1: nothing read yet in this view; Previous then starts at the newest entry.
                _cursors[k] = -1;
            }
        }

        public BufferKind CurrentKind => s_kinds[_kindIndex];

        public void Add(BufferKind kind, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            lock (_lock)
            {
                Append(kind, text);
                if (kind != BufferKind.All) Append(BufferKind.All, text);
            }
        }

        void Append(BufferKind kind, string text)
        {
            List<string> ring = _rings[kind];
            ring.Add(text);
            if (ring.Count <= Capacity) return;
            // The oldest entry falls out; a cursor keeps pointing at the same message.
            ring.RemoveAt(0);
            if (_cursors[kind] > 0) _cursors[kind]--;
        }

        /// <summary>Switches the view to the next or previous kind and names it with its size.</summary>
        public string CycleType(bool forward)
        {
            lock (_lock)
            {
                int n = s_kinds.Length;
                _kindIndex = (_kindIndex + (forward ? 1 : n - 1)) % n;
                BufferKind kind = CurrentKind;
                _cursors[kind] = -1;
                int count = _rings[kind].Count;
                return kind + ", " + (count == 0 ? "empty" : count + (count == 1 ? " message" : " messages"));
            }
        }

        public string Previous()
        {
            lock (_lock)
            {
                List<string> ring = _rings[CurrentKind];
                int c = _cursors[CurrentKind];
                int next = c < 0 ? ring.Count - 1 : c - 1;
                return MoveTo(ring, next);
            }
        }

        public string Next()
        {
            lock (_lock)
            {
                List<string> ring = _rings[CurrentKind];
                int c = _cursors[CurrentKind];
                return c < 0 ? null : MoveTo(ring, c + 1);
            }
        }

        public string JumpToOldest()
        {
            lock (_lock) return MoveTo(_rings[CurrentKind], 0);
        }

        public string JumpToNewest()
        {
            lock (_lock)
            {
                List<string> ring = _rings[CurrentKind];
                return MoveTo(ring, ring.Count - 1);
            }
        }

        string MoveTo(List<string> ring, int index)
        {
            if (index < 0 || index >= ring.Count) return null;
            _cursors[CurrentKind] = index;
            return ring[index];
        }
    }
}
