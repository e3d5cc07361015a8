/*
 * Keeps the last DAYS floats in a ring buffer and updates their average incrementally on each push
 * instead of re-summing. Reads such as Get and Oldest count back from the newest slot. Serialize
 * and Deserialize round-trip the whole state as colon-separated text.
 */
using System;
using System.Text;
using UnityEngine;

public class MovingAverage
{
	private float[] entries;

	private int index;

	/// <summary>
	/// Number of filled slots, which grows to DAYS and then stays there.
	/// </summary>
	private int count;

	private float value;

	private int DAYS;

	/// <summary>
	/// Maps any offset into 0..DAYS-1: with DAYS 5, -7 becomes (5 + -2) % 5 = 3.
	/// </summary>
	private int WrapIndex(int index)
	{
		if (count == 0)
		{
			return 0;
		}
		if (index < 0)
		{
			// Handles negative offsets, counting back from the end of the buffer.
			return (DAYS + index % DAYS) % DAYS;
		}
		return index % DAYS;
	}

	public MovingAverage(int days, float initial)
	{
		this.DAYS = days;
		// Average reports this initial value only until the first Push, because with count 0 the
		// first Push computes the sum as just the new value.
		this.value = initial;
		this.entries = new float[days];
	}

	public void Clear()
	{
		int i = 0;
		int num = this.entries.Length;
		while (i < num)
		{
			this.entries[i] = 0f;
			i++;
		}
		this.value = 0f;
		this.index = 0;
		this.count = 0;
	}

	/// <summary>
	/// The index advances before the write, so the slot replaced holds the oldest entry, or 0 while
	/// the buffer fills. With DAYS 3, pushing 3, 6 and 9 averages 6; pushing 12 evicts 3, giving
	/// (6*3 - 3 + 12)/3 = 9.
	/// </summary>
	public void Push(float num)
	{
		this.index = (this.index + 1) % this.DAYS;
		float num2 = this.entries[this.index];
		float num3 = this.value * (float)this.count - num2 + num;
		this.entries[this.index] = num;
		if (this.count < this.DAYS)
		{
			this.count++;
		}
		this.value = num3 / (float)this.count;
	}

	public int Count()
	{
		return this.count;
	}

	public float Average()
	{
		return this.value;
	}

	public float Newest()
	{
		return this.entries[this.index];
	}

	public float Oldest()
	{
		if (this.count == 0)
		{
			return 0f;
		}
		// The first push lands in slot 1, so stepping back count - 1 slots from the newest finds
		// the oldest entry while filling and once full.
		return this.entries[this.WrapIndex(this.index - this.count + 1)];
	}

	public float Sum()
	{
		return this.value * (float)this.count;
	}

	/// <summary>
	/// Offset 0 is the newest entry and 1 the one before it; before the buffer is full, larger
	/// offsets read unfilled slots that hold 0.
	/// </summary>
	public float Get(int offset)
	{
		if (this.count == 0)
		{
			return 0f;
		}
		int index = this.WrapIndex(this.index - offset);
		return this.entries[index];
	}

	/// <summary>
	/// Percentage by which the newest entry differs from the average; an average of 9 and a newest
	/// entry of 12 give about 33.3. The zero-sum guard avoids dividing by a zero average.
	/// </summary>
	public double AverageChangePercentage()
	{
		if (this.Sum() != 0f)
		{
			return (double)(this.Newest() - this.value) / (double)this.value * 100.0;
		}
		return 0.0;
	}

	/// <summary>
	/// The format is DAYS:average:count:index followed by the entries in slot order, not age order,
	/// so the saved index restores the exact ring.
	/// </summary>
	public string Serialize()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(this.DAYS).Append(":");
		stringBuilder.Append(this.value).Append(":");
		stringBuilder.Append(this.count).Append(":");
		stringBuilder.Append(this.index).Append(":");
		int i = 0;
		int num = this.entries.Length;
		while (i < num)
		{
			stringBuilder.Append(this.entries[i]);
			if (i < this.entries.Length - 1)
			{
				stringBuilder.Append(":");
			}
			i++;
		}
		return stringBuilder.ToString();
	}

	public static MovingAverage Deserialize(string str)
	{
		string[] array = str.Split(new char[]
		{
			':'
		});
		int num = int.Parse(array[0]);
		float initial = float.Parse(array[1]);
		int count = int.Parse(array[2]);
		int index = int.Parse(array[3]);
		float[] array2 = new float[num];
		for (int i = 4; i < array.Length; i++)
		{
			array2[i - 4] = float.Parse(array[i]);
		}
		// The saved average goes in as the initial value, and the remaining fields are then
		// overwritten with the parsed state.
		return new MovingAverage(num, initial)
		{
			count = count,
			index = index,
			entries = array2
		};
	}
}
