/*
 * Immutable shortcut value whose equality, hash and operators all compare the key code together
 * with all three modifier flags, so chords built from an int or from a Unity key code can be
 * compared interchangeably.
 */
namespace PlagueIncAccess.Input;

// A keyboard shortcut: a key plus optional modifiers.

public readonly struct KeyChord : System.IEquatable<KeyChord>
{
    public readonly int KeyCode;
    public readonly bool Shift;
    public readonly bool Ctrl;
    public readonly bool Alt;

    public KeyChord(int keyCode, bool shift = false, bool ctrl = false, bool alt = false)
    {
        KeyCode = keyCode;
        Shift = shift;
        Ctrl = ctrl;
        Alt = alt;
    }

    /// <summary>
    /// Casts the Unity key code to its int value and forwards, so this overload and the int one
    /// yield equal chords for the same key.
    /// </summary>
    public KeyChord(UnityEngine.KeyCode keyCode, bool shift = false, bool control = false, bool alt = false)
        : this((int)keyCode, shift, control, alt) { }

    public bool Equals(KeyChord o) => KeyCode == o.KeyCode && Shift == o.Shift && Ctrl == o.Ctrl && Alt == o.Alt;
    public override bool Equals(object obj) => obj is KeyChord c && Equals(c);
    /// <summary>
    /// Modifier flags go into bits 24 to 26 above the key code: key 97 with Ctrl hashes to 97 |
    /// 33554432 = 33554529.
    /// </summary>
    public override int GetHashCode() => KeyCode | (Shift ? 1 << 24 : 0) | (Ctrl ? 1 << 25 : 0) | (Alt ? 1 << 26 : 0);
    public static bool operator ==(KeyChord a, KeyChord b) => a.Equals(b);
    public static bool operator !=(KeyChord a, KeyChord b) => !a.Equals(b);
}
