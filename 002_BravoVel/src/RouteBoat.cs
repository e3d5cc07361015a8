/*
 * Describes a boat route between two named countries as ordered waypoint objects and answers where
 * along it a boat is. Start registers the route with the interface manager and fetches its Spline
 * component when both names are set; otherwise it deactivates the route. Factor methods take 0–1
 * and ask the Spline, with bReverse mirroring the factor. Distance methods walk cached segment
 * lengths and lerp between waypoints, starting from the last waypoint in reverse.
 */
using UnityEngine;

public class RouteBoat : MonoBehaviour
{
    [HideInInspector]
    public GameObject[] mpWaypoints;
    /// <summary>
    /// One length per pair of consecutive waypoints; entry i is the distance from waypoint i to
    /// i+1.
    /// </summary>
    private float[] mpDistances;
    private float mfDistanceTotal;
    /// <summary>
    /// Reciprocal of the total length, which converts a distance into a 0–1 factor.
    /// </summary>
    private float mfDistanceFactor;

    /// <summary>
    /// Both names must be non-empty or the route deactivates itself in Start.
    /// </summary>
    public string Source = "";
    public string Destination = "";

    private Spline mpSpline;

    public float Distance
    {
        get { return mfDistanceTotal; }
    }

    public float DistanceFactor
    {
        get { return mfDistanceFactor; }
    }

    /// <summary>
    /// A null array destroys the route object; this method does not recompute distances.
    /// </summary>
    public void SetWaypoints(GameObject[] pWaypoints)
    {
        mpWaypoints = pWaypoints;
        if (mpWaypoints == null)
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Needs at least two waypoints for a nonzero total. For example, waypoints (0,0), (3,0) and
    /// (3,4) give lengths 3 and 4, a total of 7 and a factor of 1/7.
    /// </summary>
    public void CalculateDistances()
    {
        int iLenDist = mpWaypoints.Length - 1;
        mpDistances = new float[iLenDist];
        mfDistanceTotal = 0f;
        for (int i = 0; i < iLenDist; ++i)
        {
            float fDist = Vector3.Distance(mpWaypoints[i].transform.position, mpWaypoints[i + 1].transform.position);
            mpDistances[i] = fDist;
            mfDistanceTotal += fDist;
        }

        mfDistanceFactor = 1 / mfDistanceTotal;
    }

    /// <summary>
    /// True once the distance reaches the total, including exactly equal; the negated comparison
    /// also returns true for NaN.
    /// </summary>
    public bool HasFinishedRoute(float fDistance)
    {
        return !(fDistance < mfDistanceTotal);
    }

    /// <summary>
    /// Reversing maps factor 0.2 to 0.8, so the same spline serves both directions.
    /// </summary>
    public int GetCurrentSegment(float factor, bool bReverse)
    {
        return GetCurrentSegment(bReverse ? 1f - factor : factor);
    }

    /// <summary>
    /// Returns the instance ID of the segment's start node rather than an index, which lets callers
    /// detect a change of segment between calls.
    /// </summary>
    public int GetCurrentSegment(float factor)
    {
        return mpSpline.GetSplineSegment(factor).StartNode.GetInstanceID();
    }

    public Vector3 GetPositionFromSpline(float factor, bool bReverse)
    {
        return GetPositionFromSpline(bReverse ? 1f - factor : factor);
    }

    public Vector3 GetPositionFromSpline(float factor)
    {
        return mpSpline.GetPositionOnSpline(factor);
    }

    /// <summary>
    /// Catmull-Rom position by distance. With lengths 3 and 4 and factor 0.5, the distance is 3.5,
    /// which falls in segment 1 with t = 0.5/4 = 0.125, using waypoints 0–3 as control points.
    /// </summary>
    private Vector3 GetPositionFromSplineInternal(float factor)
    {
        float currentDist = factor * mfDistanceTotal;
        if (currentDist <= 0)
        {
            return mpWaypoints[0].transform.position;
        }
        else if (currentDist >= mfDistanceTotal)
        {
            return mpWaypoints[mpWaypoints.Length - 1].transform.position;
        }

        float runningDist = 0;
        float prevDist = 0f;
        int iLen = mpDistances.Length;
        for (int i = 0; i < iLen; ++i)
        {
            runningDist += mpDistances[i];
            if (currentDist < runningDist)
            {
                float t = (currentDist - prevDist) / (runningDist - prevDist);

                Vector3 p0 = GetWaypointPos(i - 1);
                Vector3 p1 = GetWaypointPos(i);
                Vector3 p2 = GetWaypointPos(i + 1);
                Vector3 p3 = GetWaypointPos(i + 2);

                return PointOnCurve(p0, p1, p2, p3, t);
            }
            prevDist += mpDistances[i];
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Indices outside the array extrapolate by mirroring the end segment: with waypoints at (0,0)
    /// and (3,0), any negative index gives (-3,0). Needs at least two waypoints.
    /// </summary>
    private Vector3 GetWaypointPos(int idx)
    {
        if (idx < 0)
        {
            Vector3 pA = mpWaypoints[0].transform.position;
            Vector3 pB = mpWaypoints[1].transform.position;
            Vector3 dir = pA - pB;
            return pA + dir;
        }
        else if (idx > mpWaypoints.Length - 1)
        {
            Vector3 pA = mpWaypoints[mpWaypoints.Length - 1].transform.position;
            Vector3 pB = mpWaypoints[mpWaypoints.Length - 2].transform.position;
            Vector3 dir = pA - pB;
            return pA + dir;
        }
        return mpWaypoints[idx].transform.position;
    }

    /// <summary>
    /// Faces along the spline tangent, negated in reverse, with Vector3.back as up, so the model's
    /// up axis points toward negative z.
    /// </summary>
    public Quaternion GetOrientationFromSpline(float factor, bool bReverse)
    {
        if (bReverse)
        {
            return Quaternion.LookRotation(-mpSpline.GetTangentToSpline(1f - factor), Vector3.back);
        }
        else
        {
            return Quaternion.LookRotation(mpSpline.GetTangentToSpline(factor), Vector3.back);
        }
    }

    private Quaternion GetOrientationFromSpline(float factor)
    {
        return mpSpline.GetOrientationOnSpline(factor);
    }

    /// <summary>
    /// Samples a lookahead point at factor times 1.1, so the step shrinks near the start; at factor
    /// 0 both samples coincide and the identity rotation is returned.
    /// </summary>
    private Quaternion GetOrientationFromSplineInternal(float factor, bool bReverse)
    {
        factor = bReverse ? 1f - factor : factor;

        // Determine target point
        Vector3 currentPos = GetPositionFromSpline(factor);
        // Determine a position some small distance along the route
        Vector3 fwdPos = GetPositionFromSpline(factor * 1.1f);
        // Get forward vector (subtracting the two positions looks "backwards")
        Vector3 fwdVector = (fwdPos - currentPos).normalized;
        // In the event that fwdVector is zero we need to return an identity quaternion or target is reached
        if (fwdVector == Vector3.zero)
        {
            return Quaternion.identity;
        }

        if (bReverse)
        {
            //NPC is going the wrong way
            return Quaternion.LookRotation(-fwdVector, Vector3.back);
        }
        else
        {
            return Quaternion.LookRotation(fwdVector, Vector3.back);
        }
    }

    /// <summary>
    /// Given a distance, returns point along path paramiterized by distance
    /// </summary>
    public Vector3 GetPosition(float fDistance, bool bReverse)
    {
        if (!bReverse)
            return GetPosition(fDistance);
        else
            return GetPositionReverse(fDistance);
    }

    /// <summary>
    /// With lengths 3 and 4, distance 5 lands in segment 1 at (5-3)/4 = 0.5, the midpoint between
    /// waypoints 1 and 2.
    /// </summary>
    private Vector3 GetPosition(float fDistance)
    {
        if (fDistance <= 0)
        {
            return mpWaypoints[0].transform.position;
        }
        else if (fDistance >= mfDistanceTotal)
        {
            return mpWaypoints[mpWaypoints.Length - 1].transform.position;
        }

        float fTotalPrev = 0f;
        float fPrev = 0f;
        int iLen = mpDistances.Length;
        for (int i = 0; i < iLen; ++i)
        {
            fTotalPrev += mpDistances[i];
            if (fDistance < fTotalPrev)
            {
                float fFactor = (fDistance - fPrev) / (fTotalPrev - fPrev);
                return Vector3.Lerp(mpWaypoints[i].transform.position, mpWaypoints[i + 1].transform.position, fFactor);
            }
            fPrev += mpDistances[i];
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Accumulates segments from the last one. With lengths 3 and 4, distance 2 lands halfway along
    /// the last segment, going from waypoint 2 toward waypoint 1.
    /// </summary>
    private Vector3 GetPositionReverse(float fDistance)
    {
        if (fDistance <= 0)
        {
            return mpWaypoints[mpWaypoints.Length - 1].transform.position;
        }
        else if (fDistance >= mfDistanceTotal)
        {
            return mpWaypoints[0].transform.position;
        }

        float fTotalPrev = 0f;
        float fPrev = 0f;
        int iLen = mpDistances.Length - 1;
        for (int i = iLen; i >= 0; --i)
        {
            fTotalPrev += mpDistances[i];
            if (fDistance < fTotalPrev)
            {
                float fFactor = (fDistance - fPrev) / (fTotalPrev - fPrev);
                return Vector3.Lerp(mpWaypoints[i + 1].transform.position, mpWaypoints[i].transform.position, fFactor);
            }
            fPrev += mpDistances[i];
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Returns a normal direction at a point along path parametrized by distance
    /// </summary>
    public Vector3 GetDirection(float fDistance, bool bReverse)
    {
        if (!bReverse)
            return GetDirection(fDistance);
        else
            return GetDirectionReverse(fDistance);
    }

    /// <summary>
    /// The direction is constant within a segment and jumps at each waypoint; out-of-range
    /// distances use the first or last segment.
    /// </summary>
    private Vector3 GetDirection(float fDistance)
    {
        if (fDistance <= 0)
        {
            return Vector3.Normalize(mpWaypoints[1].transform.position - mpWaypoints[0].transform.position);
        }
        else if (fDistance >= mfDistanceTotal)
        {
            return Vector3.Normalize(mpWaypoints[mpWaypoints.Length - 1].transform.position - mpWaypoints[mpWaypoints.Length - 2].transform.position);
        }
        float fTotalPrev = 0f;
        float fPrev = 0f;
        int iLen = mpDistances.Length;
        for (int i = 0; i < iLen; i++)
        {
            fTotalPrev += mpDistances[i];
            if (fDistance < fTotalPrev)
            {
                return Vector3.Normalize(mpWaypoints[i + 1].transform.position - mpWaypoints[i].transform.position);
            }
            fPrev += mpDistances[i];
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Same as the forward lookup, but counts segments from the end and points each one back toward
    /// the start.
    /// </summary>
    private Vector3 GetDirectionReverse(float fDistance)
    {
        if (fDistance <= 0)
        {
            return Vector3.Normalize(mpWaypoints[mpWaypoints.Length - 2].transform.position - mpWaypoints[mpWaypoints.Length - 1].transform.position);
        }
        else if (fDistance >= mfDistanceTotal)
        {
            return Vector3.Normalize(mpWaypoints[0].transform.position - mpWaypoints[1].transform.position);
        }
        float fTotalPrev = 0f;
        float fPrev = 0f;
        int iLen = mpDistances.Length;
        for (int i = iLen - 1; i >= 0; --i)
        {
            fTotalPrev += mpDistances[i];
            if (fDistance < fTotalPrev)
            {
                return Vector3.Normalize(mpWaypoints[i].transform.position - mpWaypoints[i + 1].transform.position);
            }
            fPrev += mpDistances[i];
        }
        return Vector3.zero;
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(Source) && !string.IsNullOrEmpty(Destination))
        {
            // Lengths are computed before the route is registered, so the registered route is
            // already measured.
            CalculateDistances();
            CInterfaceManager.instance.AddRoute(Source, Destination, this);
            mpSpline = GetComponent<Spline>();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Gets point on defined curve at value t.
    /// </summary>
    private Vector3 PointOnCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // Returns p1 at t = 0 and p2 at t = 1; p0 and p3 only shape the curve's tangents in
        // between.
        Vector3 pos = new Vector3();
        float t2 = t * t;
        float t3 = t2 * t;

        // Catmull-Rom spline formula.
        pos.x = 0.5f * ((2.0f * p1.x) + (-p0.x + p2.x) * t + (2.0f * p0.x - 5.0f * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * t3);
        pos.y = 0.5f * ((2.0f * p1.y) + (-p0.y + p2.y) * t + (2.0f * p0.y - 5.0f * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * t3);
        pos.z = 0.5f * ((2.0f * p1.z) + (-p0.z + p2.z) * t + (2.0f * p0.z - 5.0f * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * t3);

        return pos;
    }
}
