// Stand-in for the NGUI UI toolkit: EventDelegate, the callback lists that buttons, toggles, inputs, sliders and tweens run.
using System.Collections.Generic;

/// <summary>
/// One callback in an NGUI event list (UIButton.onClick, UIToggle.onChange, UIInput.onSubmit...).
/// The static helpers edit and run such lists.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

    /// <summary>Removed from its list after it has run once (Add with oneShot).</summary>
    public bool oneShot;

    public EventDelegate(Callback call) { mCallback = call; }

    public Callback callback => mCallback;

    /// <summary>False when there is no callback or its target is a destroyed Unity object.</summary>
    public bool isValid => mCallback != null && !(mCallback.Target is UnityEngine.Object o && o == null);

    /// <summary>Runs the callback; returns false when it could not run.</summary>
    public bool Execute()
    {
        if (!isValid) return false;
        mCallback();
        return true;
    }

    /// <summary>Runs every entry in order (over a copy, so callbacks may edit the list); one-shot entries are then removed.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray())
        {
            if (d == null) continue;
            d.Execute();
            if (d.oneShot) list.Remove(d);
        }
    }

    /// <summary>Replaces the list's contents with this one callback.</summary>
    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        if (callback != null) list.Add(new EventDelegate(callback));
    }

    /// <summary>Appends the callback unless the list already holds it.</summary>
    public static void Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);

    public static void Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null || callback == null) return;
        foreach (EventDelegate d in list)
            if (d != null && d.mCallback == callback) { d.oneShot &= oneShot; return; }
        list.Add(new EventDelegate(callback) { oneShot = oneShot });
    }

    /// <summary>Removes the entry holding this callback; returns whether one was found.</summary>
    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].mCallback == callback) { list.RemoveAt(i); return true; }
        return false;
    }

    public override string ToString() => mCallback == null ? "(empty)" : mCallback.Method.DeclaringType?.Name + "." + mCallback.Method.Name;
}
