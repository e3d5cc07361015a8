// Stand-in for the Steam client API (Steamworks): Steam Input handles and the per-action data it reports.
using System;

namespace Steamworks
{
    // Each handle is a plain number; the zero value means "none".
    public struct InputHandle_t : IEquatable<InputHandle_t>
    {
        public static readonly InputHandle_t Invalid = default(InputHandle_t);

        public ulong m_InputHandle;

        public InputHandle_t(ulong value)
        {
            m_InputHandle = value;
        }

        public bool Equals(InputHandle_t other) => m_InputHandle == other.m_InputHandle;
        public override bool Equals(object obj) => obj is InputHandle_t other && Equals(other);
        public override int GetHashCode() => m_InputHandle.GetHashCode();
        public override string ToString() => m_InputHandle.ToString();
        public static bool operator ==(InputHandle_t a, InputHandle_t b) => a.m_InputHandle == b.m_InputHandle;
        public static bool operator !=(InputHandle_t a, InputHandle_t b) => a.m_InputHandle != b.m_InputHandle;
    }

    public struct InputActionSetHandle_t : IEquatable<InputActionSetHandle_t>
    {
        public static readonly InputActionSetHandle_t Invalid = default(InputActionSetHandle_t);

        public ulong m_InputActionSetHandle;

        public InputActionSetHandle_t(ulong value)
        {
            m_InputActionSetHandle = value;
        }

        public bool Equals(InputActionSetHandle_t other) => m_InputActionSetHandle == other.m_InputActionSetHandle;
        public override bool Equals(object obj) => obj is InputActionSetHandle_t other && Equals(other);
        public override int GetHashCode() => m_InputActionSetHandle.GetHashCode();
        public override string ToString() => m_InputActionSetHandle.ToString();
        public static bool operator ==(InputActionSetHandle_t a, InputActionSetHandle_t b) => a.m_InputActionSetHandle == b.m_InputActionSetHandle;
        public static bool operator !=(InputActionSetHandle_t a, InputActionSetHandle_t b) => a.m_InputActionSetHandle != b.m_InputActionSetHandle;
    }

    public struct InputDigitalActionHandle_t : IEquatable<InputDigitalActionHandle_t>
    {
        public static readonly InputDigitalActionHandle_t Invalid = default(InputDigitalActionHandle_t);

        public ulong m_InputDigitalActionHandle;

        public InputDigitalActionHandle_t(ulong value)
        {
            m_InputDigitalActionHandle = value;
        }

        public bool Equals(InputDigitalActionHandle_t other) => m_InputDigitalActionHandle == other.m_InputDigitalActionHandle;
        public override bool Equals(object obj) => obj is InputDigitalActionHandle_t other && Equals(other);
        public override int GetHashCode() => m_InputDigitalActionHandle.GetHashCode();
        public override string ToString() => m_InputDigitalActionHandle.ToString();
        public static bool operator ==(InputDigitalActionHandle_t a, InputDigitalActionHandle_t b) => a.m_InputDigitalActionHandle == b.m_InputDigitalActionHandle;
        public static bool operator !=(InputDigitalActionHandle_t a, InputDigitalActionHandle_t b) => a.m_InputDigitalActionHandle != b.m_InputDigitalActionHandle;
    }

    public struct InputAnalogActionHandle_t : IEquatable<InputAnalogActionHandle_t>
    {
        public static readonly InputAnalogActionHandle_t Invalid = default(InputAnalogActionHandle_t);

        public ulong m_InputAnalogActionHandle;

        public InputAnalogActionHandle_t(ulong value)
        {
            m_InputAnalogActionHandle = value;
        }

        public bool Equals(InputAnalogActionHandle_t other) => m_InputAnalogActionHandle == other.m_InputAnalogActionHandle;
        public override bool Equals(object obj) => obj is InputAnalogActionHandle_t other && Equals(other);
        public override int GetHashCode() => m_InputAnalogActionHandle.GetHashCode();
        public override string ToString() => m_InputAnalogActionHandle.ToString();
        public static bool operator ==(InputAnalogActionHandle_t a, InputAnalogActionHandle_t b) => a.m_InputAnalogActionHandle == b.m_InputAnalogActionHandle;
        public static bool operator !=(InputAnalogActionHandle_t a, InputAnalogActionHandle_t b) => a.m_InputAnalogActionHandle != b.m_InputAnalogActionHandle;
    }

    /// <summary>State of a button-like action; the fields are non-zero for true.</summary>
    public struct InputDigitalActionData_t
    {
        public byte bState;
        public byte bActive;
    }

    /// <summary>State of a stick, pad or trigger action; <c>bActive</c> is non-zero for true.</summary>
    public struct InputAnalogActionData_t
    {
        /// <summary>
        /// Steamworks puts an eMode field (the input source mode) ahead of x in this struct. This
        /// stub leaves it out, so its layout differs from the real one.
        /// </summary>
        public float x;
        public float y;
        public byte bActive;
    }
}
