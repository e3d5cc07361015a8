// Stand-in for the Spline asset (the curve component that boat routes and trails follow): a Catmull-Rom curve through its nodes, parameterised 0..1.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Catmull-Rom curve passing through every node in order (the end nodes are repeated as their
/// own outer control points, and two nodes give a straight line). The parameter t runs 0..1 over
/// the whole curve; each segment gets a share of t proportional to the straight distance between
/// its two nodes, so t is roughly proportional to distance travelled.
/// The nodes are nodeList when it is not empty, otherwise the SplineNode components on this
/// object and its children, in hierarchy order.
/// </summary>
public class Spline : MonoBehaviour
{
    const int LengthSamples = 16;       // per segment, for Length
    const int ClosestSamples = 10;      // per segment, for the coarse pass of GetClosestPointParam

    public List<SplineNode> nodeList = new List<SplineNode>();

    public SplineNode[] SplineNodes
    {
        get
        {
            if (nodeList != null && nodeList.Count > 0) return nodeList.ToArray();
            return GetComponentsInChildren<SplineNode>(true);
        }
    }

    /// <summary>The nodes the segments run between; every node is one here.</summary>
    public SplineNode[] SegmentNodes => SplineNodes;

    /// <summary>The length along the curve (sampled).</summary>
    public float Length
    {
        get
        {
            Vector3[] p = Points();
            double total = 0.0;
            for (int s = 0; s + 1 < p.Length; s++)
            {
                Vector3 prev = p[s];
                for (int k = 1; k <= LengthSamples; k++)
                {
                    Vector3 cur = Evaluate(p, s, (float)k / LengthSamples);
                    total += Vector3.Distance(prev, cur);
                    prev = cur;
                }
            }
            return (float)total;
        }
    }

    public Vector3 GetPositionOnSpline(float t)
    {
        Vector3[] p = Points();
        if (p.Length == 0) return transform.position;
        if (p.Length == 1) return p[0];
        Locate(p, t, out int s, out float u);
        return Evaluate(p, s, u);
    }

    /// <summary>The unit direction of travel at t (zero when there are fewer than two distinct nodes).</summary>
    public Vector3 GetTangentToSpline(float t)
    {
        Vector3[] p = Points();
        if (p.Length < 2) return Vector3.zero;
        Locate(p, t, out int s, out float u);
        Vector3 d = Derivative(p, s, u);
        if (d.magnitude < 1e-6f) d = p[s + 1] - p[s];
        float m = d.magnitude;
        return m < 1e-6f ? Vector3.zero : d / m;
    }

    /// <summary>Facing along the tangent, with -Z (toward a camera looking down +Z at the map) as up.</summary>
    public Quaternion GetOrientationOnSpline(float t)
    {
        Vector3 tangent = GetTangentToSpline(t);
        if (tangent.magnitude < 1e-6f) return Quaternion.identity;
        return Quaternion.LookRotation(tangent, new Vector3(0f, 0f, -1f));
    }

    /// <summary>The segment containing t; null when there are no nodes.</summary>
    public SplineSegment GetSplineSegment(float t)
    {
        SplineNode[] nodes = SplineNodes;
        if (nodes.Length == 0) return null;
        if (nodes.Length == 1) return new SplineSegment(this, nodes[0], nodes[0]);
        Locate(Points(nodes), t, out int s, out _);
        return new SplineSegment(this, nodes[s], nodes[s + 1]);
    }

    /// <summary>
    /// The t (0..1) of the curve point nearest to point: a coarse pass over evenly spaced t, then
    /// iterations rounds, each halving the step around the best t so far.
    /// </summary>
    public float GetClosestPointParam(Vector3 point, int iterations)
    {
        Vector3[] p = Points();
        if (p.Length < 2) return 0f;
        int samples = ClosestSamples * (p.Length - 1);
        float best = 0f;
        float bestDist = float.MaxValue;
        for (int k = 0; k <= samples; k++)
        {
            float t = (float)k / samples;
            float d = SqrDistance(p, t, point);
            if (d < bestDist) { bestDist = d; best = t; }
        }
        float step = 1f / samples;
        for (int i = 0; i < iterations; i++)
        {
            step *= 0.5f;
            foreach (float t in new[] { Math.Max(0f, best - step), Math.Min(1f, best + step) })
            {
                float d = SqrDistance(p, t, point);
                if (d < bestDist) { bestDist = d; best = t; }
            }
        }
        return best;
    }

    float SqrDistance(Vector3[] p, float t, Vector3 point)
    {
        Locate(p, t, out int s, out float u);
        Vector3 d = Evaluate(p, s, u) - point;
        return d.x * d.x + d.y * d.y + d.z * d.z;
    }

    Vector3[] Points() => Points(SplineNodes);

    static Vector3[] Points(SplineNode[] nodes)
    {
        var p = new Vector3[nodes.Length];
        for (int i = 0; i < nodes.Length; i++) p[i] = nodes[i].Position;
        return p;
    }

    // Maps t (clamped to 0..1) to segment s (0..count-2) and u (0..1) within it; needs two or more points.
    static void Locate(Vector3[] p, float t, out int s, out float u)
    {
        int segs = p.Length - 1;
        t = Math.Clamp(t, 0f, 1f);
        var lengths = new float[segs];
        float total = 0f;
        for (int i = 0; i < segs; i++) { lengths[i] = Vector3.Distance(p[i], p[i + 1]); total += lengths[i]; }
        if (total <= 0f)
        {
            // All nodes in one place: share t evenly.
            for (int i = 0; i < segs; i++) lengths[i] = 1f;
            total = segs;
        }
        float target = t * total;
        for (s = 0; s < segs - 1; s++)
        {
            if (target < lengths[s]) break;
            target -= lengths[s];
        }
        u = lengths[s] > 0f ? Math.Clamp(target / lengths[s], 0f, 1f) : 0f;
    }

    static void Controls(Vector3[] p, int s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        p1 = p[s];
        p2 = p[s + 1];
        p0 = s > 0 ? p[s - 1] : p1;
        p3 = s + 2 < p.Length ? p[s + 2] : p2;
    }

    static Vector3 Evaluate(Vector3[] p, int s, float u)
    {
        Controls(p, s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
        float u2 = u * u, u3 = u2 * u;
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
    }

    static Vector3 Derivative(Vector3[] p, int s, float u)
    {
        Controls(p, s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
        return 0.5f * ((p2 - p0) + 2f * u * (2f * p0 - 5f * p1 + 4f * p2 - p3) + 3f * u * u * (3f * p1 - p0 - 3f * p2 + p3));
    }
}

/// <summary>A point the spline passes through; its position is its transform's world position.</summary>
public class SplineNode : MonoBehaviour
{
    public Vector3 Position
    {
        get => transform.position;
        set => transform.position = value;
    }
}

/// <summary>The stretch of a spline between two consecutive nodes.</summary>
public class SplineSegment
{
    public SplineSegment(Spline parentSpline, SplineNode startNode, SplineNode endNode)
    {
        ParentSpline = parentSpline;
        StartNode = startNode;
        EndNode = endNode;
    }

    public Spline ParentSpline { get; }
    public SplineNode StartNode { get; }
    public SplineNode EndNode { get; }
}
