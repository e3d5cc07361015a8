// Stand-in for the Unity engine (UnityEngine): the keyboard, read as text (one key or chord a line) by the start program, which runs the frame loop with it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Plays keys from text into Input while EngineLoop runs. Each line is a key or chord held down for
    /// one frame — a KeyCode name ("Return", "Escape", "F2", "Tab", "Space", "UpArrow"), "Up", "Down",
    /// "Left", "Right", "Enter", "Esc", a letter or a digit, with modifiers joined by '+' ("shift+F1",
    /// "ctrl+Tab", "alt+x"); case does not matter — or "wait N", which lets N seconds of (unscaled) game
    /// time pass. Blank lines are skipped; a line that cannot be read is reported on the error writer
    /// and skipped. The next line is taken only once the caller's settled check says the last key has
    /// had its effect. After the last line the loop runs until settled again, then stops; it stops at
    /// once on Application.Quit.
    /// </summary>
    public static class KeyScript
    {
        /// <summary>Frames that pass after a key before the next line is taken (the key's down and up frames and a little more).</summary>
        public static int FramesAfterKey { get; set; } = 6;

        static readonly Dictionary<string, KeyCode> s_Aliases = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["Up"] = KeyCode.UpArrow, ["Down"] = KeyCode.DownArrow, ["Left"] = KeyCode.LeftArrow, ["Right"] = KeyCode.RightArrow,
            ["Enter"] = KeyCode.Return, ["Esc"] = KeyCode.Escape, ["PgUp"] = KeyCode.PageUp, ["PgDn"] = KeyCode.PageDown,
            ["Del"] = KeyCode.Delete, ["Ins"] = KeyCode.Insert,
            ["Shift"] = KeyCode.LeftShift, ["Ctrl"] = KeyCode.LeftControl, ["Control"] = KeyCode.LeftControl, ["Alt"] = KeyCode.LeftAlt,
            ["["] = KeyCode.LeftBracket, ["]"] = KeyCode.RightBracket, [","] = KeyCode.Comma, ["."] = KeyCode.Period, ["/"] = KeyCode.Slash,
        };

        /// <summary>The keys of one line ("shift+F1" gives LeftShift and F1); false when a part names no key.</summary>
        public static bool TryParseChord(string line, out KeyCode[] keys)
        {
            keys = null;
            if (string.IsNullOrWhiteSpace(line)) return false;
            string[] parts = line.Trim().Split('+');
            var list = new List<KeyCode>();
            foreach (string raw in parts)
            {
                string part = raw.Trim();
                if (!TryParseKey(part, out KeyCode key)) return false;
                list.Add(key);
            }
            keys = list.ToArray();
            return true;
        }

        static bool TryParseKey(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (name.Length == 0) return false;
            if (name.Length == 1)
            {
                char c = char.ToLowerInvariant(name[0]);
                if (c >= 'a' && c <= 'z') { key = KeyCode.A + (c - 'a'); return true; }
                if (c >= '0' && c <= '9') { key = KeyCode.Alpha0 + (c - '0'); return true; }
                return s_Aliases.TryGetValue(name, out key);
            }
            if (s_Aliases.TryGetValue(name, out key)) return true;
            // A KeyCode name; numbers are not names.
            return !char.IsDigit(name[0]) && name[0] != '-' && Enum.TryParse(name, true, out key) && key != KeyCode.None;
        }

        /// <summary>"wait N" with N seconds (a decimal number, not negative).</summary>
        public static bool TryParseWait(string line, out float seconds)
        {
            seconds = 0f;
            string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && parts[0].Equals("wait", StringComparison.OrdinalIgnoreCase)
                && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)
                && seconds >= 0f && !float.IsInfinity(seconds);
        }

        /// <summary>
        /// Runs the frame loop (EngineLoop.Run) with the lines of input as keys, until Application.Quit, or
        /// the end of input once settled returns true. input is read on a thread of its own, so frames
        /// go on while a person types. settled (checked before each frame once a key's frames have
        /// passed) says nothing the last key set off is still going on; null means always settled.
        /// </summary>
        public static void Run(TextReader input, Func<bool> settled = null, TextWriter errors = null)
        {
            errors = errors ?? Console.Error;
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                try
                {
                    for (string line; (line = input.ReadLine()) != null;) lines.Add(line);
                }
                catch (Exception e) { errors.WriteLine("Input could not be read: " + e.Message); }
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "KeyScript input" };
            reader.Start();

            int lineNumber = 0;
            int framesToGo = FramesAfterKey; // the first frames start the scene, like a key does
            var pending = new Queue<Action>(); // a chord's later steps, one a frame
            EngineLoop.Run(() =>
            {
                while (true)
                {
                    if (pending.Count > 0) { pending.Dequeue()(); return true; }
                    if (framesToGo > 0) { framesToGo--; return true; }
                    if (settled != null && !settled()) return true;
                    if (!lines.TryTake(out string line)) return !lines.IsCompleted;
                    lineNumber++;
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    if (TryParseWait(line, out float seconds))
                    {
                        framesToGo = (int)Math.Ceiling(seconds / EngineLoop.FrameDeltaTime - 1e-4);
                        continue;
                    }
                    if (!TryParseChord(line, out KeyCode[] keys))
                    {
                        errors.WriteLine("Line " + lineNumber + ": no key is called \"" + line.Trim() + "\"; skipped.");
                        continue;
                    }
                    // As on a real keyboard, modifiers go down a frame before the key and up after it,
                    // so a chord is never mistaken for a lone modifier tap.
                    for (int i = 0; i < keys.Length - 1; i++) Input.HoldKey(keys[i]);
                    pending.Enqueue(() => Input.PressKey(keys[keys.Length - 1]));
                    if (keys.Length > 1) pending.Enqueue(() => { for (int i = 0; i < keys.Length - 1; i++) Input.ReleaseKey(keys[i]); });
                    framesToGo = FramesAfterKey;
                    return true;
                }
            });
        }
    }
}
