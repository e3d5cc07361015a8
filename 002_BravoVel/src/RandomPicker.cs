using System.Collections.Generic;

/// <summary>
/// Weighted random choice among integer identities. Each possibility is an identity with a
/// weight; Pick returns an identity with a chance proportional to its weight. Index-based members
/// address the possibilities in the order they were added.
/// </summary>
public class RandomPicker
{
	private readonly IRand rand;
	private readonly List<int> identities = new List<int>();
	private readonly List<float> weights = new List<float>();
	private float totalWeight;
	private bool dirty;

	public RandomPicker() : this(CRand.Instance)
	{
	}

	public RandomPicker(IRand rand)
	{
		this.rand = rand ?? CRand.Instance;
	}

	public int Count()
	{
		return identities.Count;
	}

	public void AddPossibility(int identity, float weight)
	{
		identities.Add(identity);
		weights.Add(weight);
		dirty = true;
	}

	/// <summary>Changes the weight of an identity; an unknown identity is ignored.</summary>
	public void UpdatePossibility(int identity, float weight)
	{
		int index = identities.IndexOf(identity);
		if (index >= 0)
		{
			weights[index] = weight;
			dirty = true;
		}
	}

	public void AddOrUpdatePossibility(int identity, float weight)
	{
		int index = identities.IndexOf(identity);
		if (index >= 0)
		{
			weights[index] = weight;
			dirty = true;
		}
		else
		{
			AddPossibility(identity, weight);
		}
	}

	/// <summary>Sets the weight at an index; the total is brought up to date by RecomputeWeights.</summary>
	public void UpdatePossibilityByIndex(int index, float weight)
	{
		weights[index] = weight;
		dirty = true;
	}

	public void RemovePossibility(int identity)
	{
		int index = identities.IndexOf(identity);
		if (index >= 0)
		{
			identities.RemoveAt(index);
			weights.RemoveAt(index);
			dirty = true;
		}
	}

	public void RemoveAllPossibilities()
	{
		identities.Clear();
		weights.Clear();
		totalWeight = 0f;
		dirty = false;
	}

	/// <summary>Weight of an identity, 0 when it is not a possibility.</summary>
	public float GetWeight(int identity)
	{
		int index = identities.IndexOf(identity);
		return index >= 0 ? weights[index] : 0f;
	}

	public float GetWeightByIndex(int index)
	{
		return weights[index];
	}

	public int GetIdentity(int index)
	{
		return identities[index];
	}

	public void RecomputeWeights()
	{
		totalWeight = 0f;
		for (int i = 0; i < weights.Count; i++)
		{
			if (weights[i] > 0f)
			{
				totalWeight += weights[i];
			}
		}
		dirty = false;
	}

	/// <summary>
	/// A weighted identity, or -1 when there is none. Weights of 0 or less are never picked while a
	/// positive one exists; if none is positive every possibility is equally likely.
	/// </summary>
	public int Pick()
	{
		int index = PickIndex();
		return index < 0 ? -1 : identities[index];
	}

	/// <summary>Picks like Pick and removes the picked possibility.</summary>
	public int Pop()
	{
		int index = PickIndex();
		if (index < 0)
		{
			return -1;
		}
		int identity = identities[index];
		identities.RemoveAt(index);
		weights.RemoveAt(index);
		dirty = true;
		return identity;
	}

	private int PickIndex()
	{
		if (identities.Count == 0)
		{
			return -1;
		}
		if (dirty)
		{
			RecomputeWeights();
		}
		if (totalWeight <= 0f)
		{
			return rand.RandomInt(0, identities.Count);
		}
		float roll = rand.RandomFloat() * totalWeight;
		int last = -1;
		for (int i = 0; i < weights.Count; i++)
		{
			if (weights[i] <= 0f)
			{
				continue;
			}
			last = i;
			if (roll < weights[i])
			{
				return i;
			}
			roll -= weights[i];
		}
		// Rounding can leave the roll just past the end.
		return last;
	}
}
