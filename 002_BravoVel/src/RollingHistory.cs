using System.Collections.Generic;

/// <summary>
/// A value's recent history at two resolutions: the last recentLength samples exactly, and a
/// longer record of up to longLength entries, each the mean of interval samples.
/// </summary>
public class RollingHistory
{
    readonly int recentLength;
    readonly int longLength;
    readonly int interval;

    readonly List<float> recent = new List<float>();
    readonly List<float> history = new List<float>();
    float pendingSum;
    int pendingCount;

    public RollingHistory(int recentLength, int longLength, int interval)
    {
        this.recentLength = recentLength;
        this.longLength = longLength;
        this.interval = interval < 1 ? 1 : interval;
    }

    /// <summary>The most recent samples, oldest first.</summary>
    public IList<float> Recent { get { return recent; } }

    /// <summary>The long record, oldest first.</summary>
    public IList<float> History { get { return history; } }

    public int Count { get { return recent.Count; } }

    /// <summary>The latest sample, or 0 before the first.</summary>
    public float Latest { get { return recent.Count > 0 ? recent[recent.Count - 1] : 0f; } }

    public void Add(float value)
    {
        recent.Add(value);
        if (recent.Count > recentLength)
        {
            recent.RemoveAt(0);
        }

        pendingSum += value;
        pendingCount++;
        if (pendingCount >= interval)
        {
            history.Add(pendingSum / pendingCount);
            if (history.Count > longLength)
            {
                history.RemoveAt(0);
            }
            pendingSum = 0f;
            pendingCount = 0;
        }
    }

    /// <summary>Mean of the recent samples, or 0 when there are none.</summary>
    public float Average()
    {
        if (recent.Count == 0)
        {
            return 0f;
        }
        float sum = 0f;
        foreach (float value in recent)
        {
            sum += value;
        }
        return sum / recent.Count;
    }

    public void Clear()
    {
        recent.Clear();
        history.Clear();
        pendingSum = 0f;
        pendingCount = 0;
    }
}
