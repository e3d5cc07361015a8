// Stand-in for SpringPanelSize (the game's spring helper that resizes a clipped panel): moves a held size value toward the target and calls onFinished.
using System;
using UnityEngine;

/// <summary>
/// Each frame while enabled, value moves toward target by the fraction 1 - e^(-strength * deltaTime);
/// once within 0.01 on every component it snaps to target, disables itself and calls onFinished.
/// The panel's own clip region is not touched.
/// </summary>
public class SpringPanelSize : MonoBehaviour
{
    public Vector4 target;
    public Vector4 value;
    public float strength = 10f;
    public Action onFinished;

    bool m_HasValue;

    /// <summary>
    /// Starts (or restarts) the spring on go, adding the component if needed. A previous
    /// onFinished is cleared, so set it after calling Begin. The first spring on an object has no
    /// earlier size to move from and reaches the target on its first update.
    /// </summary>
    public static SpringPanelSize Begin(GameObject go, Vector4 target, float strength)
    {
        SpringPanelSize sp = go.GetComponent<SpringPanelSize>();
        if (sp == null) sp = go.AddComponent<SpringPanelSize>();
        if (!sp.m_HasValue)
        {
            sp.value = target;
            sp.m_HasValue = true;
        }
        sp.target = target;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        float f = 1f - (float)Math.Exp(-strength * Time.deltaTime);
        value = new Vector4(
            value.x + (target.x - value.x) * f,
            value.y + (target.y - value.y) * f,
            value.z + (target.z - value.z) * f,
            value.w + (target.w - value.w) * f);
        if (Math.Abs(target.x - value.x) < 0.01f && Math.Abs(target.y - value.y) < 0.01f &&
            Math.Abs(target.z - value.z) < 0.01f && Math.Abs(target.w - value.w) < 0.01f)
        {
            value = target;
            enabled = false;
            Action done = onFinished;
            onFinished = null;
            done?.Invoke();
        }
    }
}
