// Stand-in for the Unity engine (UnityEngine): Input (keyboard and mouse button state per frame) and KeyCode; keys are pressed by the program or tests.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyboard state for the current frame. Nothing reads a real keyboard: the program and tests
    /// queue key events with PressKey, HoldKey and ReleaseKey, and each EngineLoop.Step applies them
    /// at the start of the frame, in order. A key changes at most once per frame, so later events
    /// for it wait for later frames.
    /// </summary>
    public static class Input
    {
        enum Kind { Tap, Hold, Release }

        static readonly List<(KeyCode key, Kind kind)> s_Queue = new List<(KeyCode, Kind)>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Tapped = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static bool s_Reset;

        /// <summary>Presses the key for exactly one frame: GetKeyDown and GetKey are true during the next
        /// frame, GetKeyUp during the frame after. Keys pressed before the same Step go down together.</summary>
        public static void PressKey(KeyCode key) => s_Queue.Add((key, Kind.Tap));

        /// <summary>Puts the key down at the next frame and keeps it down until ReleaseKey.</summary>
        public static void HoldKey(KeyCode key) => s_Queue.Add((key, Kind.Hold));

        /// <summary>Lets a held key go at the next frame (GetKeyUp true then).</summary>
        public static void ReleaseKey(KeyCode key) => s_Queue.Add((key, Kind.Release));

        public static bool GetKey(KeyCode key) => !s_Reset && s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => !s_Reset && s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Reset && s_Up.Contains(key);

        /// <summary>Mouse buttons 0, 1, 2 are the keys KeyCode.Mouse0, Mouse1, Mouse2 (press them with PressKey).</summary>
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>Pointer position in pixels; nothing moves it but the program or tests.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>There are no axes (no mouse motion or joystick): always 0.</summary>
        public static float GetAxis(string axisName) => 0f;

        public static bool anyKey => !s_Reset && s_Held.Count > 0;
        public static bool anyKeyDown => !s_Reset && s_Down.Count > 0;

        /// <summary>Every key reads as not pressed for the rest of this frame.</summary>
        public static void ResetInputAxes() => s_Reset = true;

        internal static void BeginFrame()
        {
            s_Reset = false;
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in s_Tapped)
                if (s_Held.Remove(k)) s_Up.Add(k);
            s_Tapped.Clear();

            var waiting = new HashSet<KeyCode>();
            for (int i = 0; i < s_Queue.Count;)
            {
                (KeyCode key, Kind kind) = s_Queue[i];
                if (waiting.Contains(key) || s_Down.Contains(key) || s_Up.Contains(key))
                {
                    waiting.Add(key);
                    i++;
                    continue;
                }
                s_Queue.RemoveAt(i);
                if (kind == Kind.Release)
                {
                    if (s_Held.Remove(key)) s_Up.Add(key);
                }
                else if (s_Held.Add(key))
                {
                    s_Down.Add(key);
                    if (kind == Kind.Tap) s_Tapped.Add(key);
                }
            }
        }

        internal static void Reset()
        {
            s_Queue.Clear();
            s_Held.Clear();
            s_Tapped.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Reset = false;
            mousePosition = Vector3.zero;
        }
    }

    // Unity's numeric values: printable keys use their ASCII code (letters lowercase).
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
        Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }
}
