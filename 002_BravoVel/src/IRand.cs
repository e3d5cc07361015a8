using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Source of random numbers for the game model; CRand draws from the engine's generator and
/// FixedSeedRand repeats the same sequence for the same seed.
/// </summary>
public interface IRand
{
	/// <summary>min inclusive, max exclusive; an empty range gives min.</summary>
	int RandomInt(int min, int max);

	int RandomIntInclusive(int min, int max);

	long RandomLong();

	float RandomFloat(float min, float max);

	/// <summary>Between 0 and 1.</summary>
	float RandomFloat();

	T RandomItem<T>(IList<T> items);

	Vector2 RandomVector2();

	void Shuffle<T>(List<T> list);
}
