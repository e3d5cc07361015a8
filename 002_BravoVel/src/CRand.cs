/*
 * Builds integer ranges, 64-bit values, scaled floats, list picks and in-place shuffles on top of
 * ModelUtils draws, behind a lazily created shared instance.
 */
using UnityEngine;

public class CRand : IRand
{
	private static IRand _instance;

	public static IRand Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CRand();
			}

			return _instance;
		}
	}

	public virtual int RandomInt(int min, int max)
	{
		// An empty or inverted range returns min without drawing, e.g. RandomInt(5, 5) gives 5.
		if (min >= max)
		{
			return min;
		}

		return ModelUtils.IntRand(min, max - 1);
	}

	public virtual int RandomIntInclusive(int min, int max)
	{
		return RandomInt(min, max + 1);
	}

	public virtual long RandomLong()
	{
		var rand = ModelUtils.IntRand(System.Int32.MinValue, System.Int32.MaxValue);
		var rand2 = ModelUtils.IntRand(System.Int32.MinValue, System.Int32.MaxValue);

		// Casting the low half through uint stops a negative rand2 from sign-extending ones over
		// the high 32 bits.
		return ((long)rand << 32) | (long)(uint)rand2;
	}

	public virtual float RandomFloat(float min, float max)
	{
		// Scales the unit draw linearly, e.g. 0.25 between 2 and 10 gives 4.
		return min + (RandomFloat() * (max - min));
	}

	public virtual float RandomFloat()
	{
		return ModelUtils.FloatRand(0, 1);
	}

	public virtual T RandomItem<T>(System.Collections.Generic.IList<T> items)
	{
		if (items.Count == 0)
		{
			throw new System.ArgumentException("Cannot get random item from empty list");
		}
		
		return items[RandomInt(0, items.Count)];
	}

	public virtual Vector2 RandomVector2()
	{
		return new Vector2(RandomFloat(), RandomFloat());
	}

	public void Shuffle<T>(System.Collections.Generic.List<T> list)
	{
		// Walks backward, swapping each slot with one picked from itself or an earlier slot.
		for (int i = list.Count - 1; i > 0; --i)
        {
			var value = list[i];
			int j = RandomInt(0, i + 1);
			list[i] = list[j];
			list[j] = value;
		}
	}
}
