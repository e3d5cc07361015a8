// Stand-in for the NGUI UI toolkit: tweens (UITweener, TweenAlpha, TweenScale), which jump to their end value at once.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tween between `from` and `to`. Nothing animates over time: PlayForward applies `to`, PlayReverse
/// applies `from`, and each then runs onFinished with UITweener.current set. duration and delay are held.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    /// <summary>The tween whose onFinished list is running (null otherwise).</summary>
    public static UITweener current;

    public float duration = 1f;
    public float delay;

    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;

    /// <summary>0 = at `from`, 1 = at `to`; setting it applies the value in between.</summary>
    public float tweenFactor
    {
        get => mFactor;
        set { mFactor = Mathf.Clamp01(value); OnUpdate(mFactor); }
    }

    public void PlayForward() => Play(true);

    public void PlayReverse() => Play(false);

    public void Play(bool forward)
    {
        tweenFactor = forward ? 1f : 0f;
        UITweener previous = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = previous; }
    }

    /// <summary>Rewinds to the start (factor 0); applies the `from` value now when applyNow.</summary>
    public void Reset(bool applyNow = false)
    {
        if (applyNow) tweenFactor = 0f;
        else mFactor = 0f;
    }

    /// <summary>Applies the value for this factor to the target.</summary>
    protected abstract void OnUpdate(float factor);

    /// <summary>The object's tween of this type (added when missing), rewound, with this duration.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>() ?? go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.enabled = true;
        return comp;
    }
}

/// <summary>Tweens the alpha of the UIRect (widget or panel) on its object, or its own value when there is none.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float mAlpha = 1f;

    public float value
    {
        get
        {
            UIRect r = GetComponent<UIRect>();
            return r != null ? r.alpha : mAlpha;
        }
        set
        {
            mAlpha = value;
            UIRect r = GetComponent<UIRect>();
            if (r != null) r.alpha = value;
        }
    }

    public float alpha
    {
        get => value;
        set => this.value = value;
    }

    protected override void OnUpdate(float factor) => value = from + (to - from) * factor;

    /// <summary>Tweens the object's alpha from its current value to this one (applied at once).</summary>
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        comp.PlayForward();
        return comp;
    }
}

/// <summary>Tweens the object's transform.localScale.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get => transform.localScale;
        set => transform.localScale = value;
    }

    protected override void OnUpdate(float factor) => value = from + (to - from) * factor;

    /// <summary>Tweens the object's scale from its current value to this one (applied at once).</summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        comp.PlayForward();
        return comp;
    }
}
