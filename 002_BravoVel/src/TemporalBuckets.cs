/*
 * Keeps a fixed ring of long counters addressed relative to a moving current slot. Add and Get
 * take how many steps back from now, AdvanceBucket moves now forward one slot and clears it, and
 * Sum totals the whole ring. Serialize and Deserialize round-trip the ring as colon-separated
 * text.
 */
using System;
using System.Text;

public class TemporalBuckets
{
    private long[] buckets;
    private int now;

    /// <summary>
    /// With a size of 4, an index of -1 maps to 3 and an index of 5 maps to 1.
    /// </summary>
    private int WrapIndex(int index)
    {
        //C# modulo can be negative so this fixes that
        int size = Size();
        if (index < 0)
        {
            return (size + index) % size;
        }
        else
        {
            return index % size;
        }
    }

    private TemporalBuckets()
    {
        //secret constructor for deserialization
    }

    public TemporalBuckets(int numBuckets)
    {
        this.buckets = new long[numBuckets];
    }

    public void Clear()
    {
        for (int i = 0; i < buckets.Length; i++)
        {
            buckets[i] = 0;
        }
        now = 0;
    }

    /// <summary>
    /// The slot entered is the oldest one, Get(Size() - 1) before the move. With 3 slots, now at 0
    /// and 5 added at index 0, advancing returns what slot 1 held, and the 5 then reads as Get(1).
    /// </summary>
    public long AdvanceBucket()
    {
        //advance one bucket and clear the old returning what was removed
        now = WrapIndex(now + 1);
        long ret = buckets[now];
        buckets[now] = 0;
        return ret;
    }

    public int Size()
    {
        return buckets.Length;
    }

    public long Sum()
    {
        long sum = 0;
        for (int i = 0; i < buckets.Length; i++)
        {
            sum += buckets[i];
        }
        return sum;
    }

    public long Get(int index)
    {
        //index goes from now back
        int offset = WrapIndex(now - index);
        return buckets[offset];
    }

    public void Add(int index, long val)
    {
        //index goes from now back
        int offset = WrapIndex(now - index);
        buckets[offset] += val;
    }

    /// <summary>
    /// Writes now, the length, then each bucket, so now 1 with buckets 4, 0, 7 becomes "1:3:4:0:7";
    /// Deserialize reads the same layout.
    /// </summary>
    public string Serialize()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(now).Append(":");
        sb.Append(buckets.Length).Append(":");
        for (int i = 0; i < buckets.Length; ++i)
        {
            sb.Append(buckets[i]);
            if (i < buckets.Length - 1)
                sb.Append(":");
        }
        return sb.ToString();
    }

    public static TemporalBuckets Deserialize(string str)
    {
        string[] split = str.Split(':');
        int now = int.Parse(split[0]);
        int len = int.Parse(split[1]);
        long[] buckets = new long[len];
        for (int i = 2; i < split.Length; ++i)
        {
            buckets[i - 2] = long.Parse(split[i]);
        }

        TemporalBuckets tb = new TemporalBuckets();
        tb.now = now;
        tb.buckets = buckets;
        return tb;
    }


}
