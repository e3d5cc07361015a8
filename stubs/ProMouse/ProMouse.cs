// Stand-in for ProMouse (the asset that moves the OS cursor for controller play): SetCursorPosition only records the position.
using UnityEngine;

public class ProMouse : MonoBehaviour
{
    static ProMouse s_Instance;

    /// <summary>The ProMouse in the scene; one is created on a new GameObject when none exists.</summary>
    public static ProMouse Instance
    {
        get
        {
            if (s_Instance == null)
            {
                var go = new GameObject("ProMouse");
                s_Instance = go.AddComponent<ProMouse>();
            }
            return s_Instance;
        }
    }

    /// <summary>Never busy: SetCursorPosition takes effect at once.</summary>
    public bool MouseBusy => false;

    /// <summary>The last position given to SetCursorPosition, in screen pixels.</summary>
    public int CursorX { get; private set; }
    public int CursorY { get; private set; }
    public int SetCount { get; private set; }

    void Awake()
    {
        if (s_Instance == null) s_Instance = this;
    }

    public void SetCursorPosition(int x, int y)
    {
        CursorX = x;
        CursorY = y;
        SetCount++;
    }
}
