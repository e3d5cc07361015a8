/*
 * Each frame, moves this object to the point on the spline closest to a target, shifted by an
 * offset in the spline's 0 to 1 parameter, and takes the spline's orientation there. The
 * iterations value is passed to the closest-point search.
 */
using UnityEngine;

/// <summary>
/// A spline animator that uses an external moving target to match its position
/// </summary>

[AddComponentMenu("SuperSplines/Animation/Closest Point Animator")]
public class SplineAnimatorClosestPoint : MonoBehaviour
{
    public Spline spline;
    public Transform target;
    public float offset = 0;
    public WrapMode wMode = WrapMode.Clamp;
    public int iterations = 5;
    public float diff = 0.5f;
    void Update()
    {
        if (target == null || spline == null) return;
        // The offset is added before wrapping. With Loop, parameter 0.9 plus offset 0.2 gives 1.1,
        // which wraps to 0.1; with Clamp the result stays at 1.
        float param = WrapValue(spline.GetClosestPointParam(target.position, iterations) + offset, 0F, 1F, wMode);
        transform.position = spline.GetPositionOnSpline(param);
        transform.rotation = spline.GetOrientationOnSpline(param);
    }

    float WrapValue(float v, float start, float end, WrapMode wMode)
    {
        switch (wMode)
        {
            case WrapMode.ClampForever:
            case WrapMode.Clamp: return Mathf.Clamp(v, start, end);
            case WrapMode.Loop:
            // Default is handled like Loop; any mode not listed leaves the value unwrapped.
            case WrapMode.Default: return Mathf.Repeat(v, end - start) + start;
            case WrapMode.PingPong: return Mathf.PingPong(v, end - start) + start;
            default: return v;
        }
    }
}
