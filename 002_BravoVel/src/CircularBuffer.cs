/*
 * Keeps a fixed number of the most recent float samples in a ring, overwriting the oldest once
 * full. Push advances a shared write index, and every reader turns an age into a slot through
 * WrapIndex using the current count. Serialize and Deserialize carry the whole state as
 * colon-separated text.
 */
using UnityEngine;
using System.Text;

public class CircularBuffer {
    /// <summary>
    /// Starts at -1 so the first Push writes slot 0; Newest and Get need at least one Push before
    /// they are called.
    /// </summary>
    private int index = -1;
    private int count;
    private int size;
    private float[] values;

    private CircularBuffer() {}
    public CircularBuffer(int size) {
        this.size = size;
        values = new float[size];
    }

    public void Push(float val) {
        index = (index + 1) % size;
        values[index] = val;
        if (count < size) {
            count++;
        }
    }

    public float Newest() {
        return values[index];
    }

    public float Oldest() {
        // While still filling, index+1 equals count and wraps to slot 0; once full it is the slot
        // the next Push will overwrite.
        return values[WrapIndex(index + 1)];
    }

    private int WrapIndex(int i) {
        if (i<0) {
            return (count + i) % count;
        } else {
            return i % count;
        }
    }

    public int Count() {
        return count;
    }

    public int Size() {
        return size;
    }

    /// <summary>
    /// Offset 0 is the newest value. With size 3 after pushing 5, 7, 9, 11, values are [11, 7, 9]
    /// and index is 0, so Get(1) wraps -1 to slot 2 and returns 9.
    /// </summary>
    public float Get(int offset) {
        return values[WrapIndex(index-offset)];
    }

    public float Difference() {
        if (count > 0) {
            return Newest() - Oldest();
        } else {
            return 0;
        }
    }

    public float DifferenceClamped() {
        return Mathf.Max(0f, Difference());
    }

    public string Serialize() {
        StringBuilder sb = new StringBuilder();
        sb.Append(count).Append(":");
        sb.Append(index).Append(":");
        sb.Append(size).Append(":");

        for (int i = 0; i < values.Length; i++)
        {
            sb.Append(values[i]);
            if (i < values.Length-1) {
                sb.Append(":");
            }
        }

        return ((object)sb).ToString();
    }

    public static CircularBuffer Deserialize(string str) {
        string[] chunks = str.Split(':');
        int count = int.Parse(chunks[0]);
        int index = int.Parse(chunks[1]);
        int size = int.Parse(chunks[2]);
        float[] values = new float[size];
        for (int i = 3; i < chunks.Length; i++)
        {
            values[i-3] = float.Parse(chunks[i]);
        }
        return new CircularBuffer {
            size=size,
            count=count,
            index=index,
            values=values
        };
    }
}
