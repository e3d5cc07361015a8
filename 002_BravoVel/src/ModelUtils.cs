/*
 * Shared helpers for the game model. They include flags that mark whether a game or event turn is
 * running, draws from Unity's global random generator, and math routines that route doubles
 * through float-based Mathf.
 */
using System;
using UnityEngine;

public class ModelUtils
{
	public static bool WithinGameTurn;

	public static bool WithinEventTurn;

	public static void PrintCounter(string tag = "")
	{
	}

	public static void ClearCounter()
	{
	}

	/// <summary>
	/// Delegates to the first disease in the world. It logs an error and returns 0 when there is no
	/// world or no disease.
	/// </summary>
	public static int GeneBonusValueFunction(float val, int seed)
	{
		if (World.instance != null && World.instance.diseases.Count > 0)
		{
			return World.instance.diseases[0].GetOutbreakGeneBonusValue(val, seed);
		}
		Debug.LogError("Tried to call GeneBonusValueFunction with missing world or disease.");
		return 0;
	}

	/// <summary>
	/// Unity's integer Range excludes its upper bound, so max is raised by 1 to make it inclusive;
	/// IntRand(1, 6) yields 1 to 6.
	/// </summary>
	public static int IntRand(int min, int max)
	{
		int seed = UnityEngine.Random.seed;
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// <summary>
	/// Maps Random.value in [0, 1] linearly onto the range; for min 2, max 4 and value 0.25 the
	/// result is 2.5.
	/// </summary>
	public static float FloatRand(float min, float max)
	{
		int seed = UnityEngine.Random.seed;
		float num = UnityEngine.Random.value;
		float result = min + num * (max - min);
		int seed2 = UnityEngine.Random.seed;
		return result;
	}

	/// <summary>
	/// These log and round helpers cast to float, so the results carry only float precision.
	/// </summary>
	public static double Log(double f, double p)
	{
		return Mathf.Log((float)f, (float)p);
	}

	public static double Log(double f)
	{
		return Mathf.Log((float)f);
	}

	public static double Log10(double f)
	{
		return Mathf.Log10((float)f);
	}

	public static double Round(double d)
	{
		return (double)Mathf.Round((float)d);
	}

	/// <summary>
	/// Truncates toward zero, then rounds halves away from zero: 2.5 gives 3, -2.5 gives -3, 2.4
	/// gives 2.
	/// </summary>
	public static long RoundToLong(double d)
	{
		long num = (long)d;
		if (d > 0.0 && d >= (double)num + 0.5)
		{
			return num + 1L;
		}
		if (d < 0.0 && d <= (double)num - 0.5)
		{
			return num - 1L;
		}
		return num;
	}

	public static int RoundToInt(double d)
	{
		return Mathf.RoundToInt((float)d);
	}

	public static int FloorToInt(double d)
	{
		return Mathf.FloorToInt((float)d);
	}

	public static int CeilToInt(double d)
	{
		return Mathf.CeilToInt((float)d);
	}

	public static double Max(double a, double b)
	{
		if (a > b)
		{
			return a;
		}
		return b;
	}

	public static int Max(int a, int b)
	{
		if (a <= b)
		{
			return b;
		}
		return a;
	}

	public static double Min(double a, double b)
	{
		if (a > b)
		{
			return b;
		}
		return a;
	}

	public static int Min(int a, int b)
	{
		if (a <= b)
		{
			return a;
		}
		return b;
	}

	/// <summary>
	/// Min is tested first, so when min exceeds max, a low value returns min.
	/// </summary>
	public static double Clamp(double val, double min, double max)
	{
		if (val < min)
		{
			return min;
		}
		if (val > max)
		{
			return max;
		}
		return val;
	}

	public static int Clamp(int val, int min, int max)
	{
		if (val < min)
		{
			return min;
		}
		if (val > max)
		{
			return max;
		}
		return val;
	}

	/// <summary>
	/// Progress is clamped to [0, 1]; start 10, end 20 and progress 0.3 give 13.
	/// </summary>
	public static double Lerp(double start, double end, double progress)
	{
		if (progress > 1.0)
		{
			return end;
		}
		if (progress < 0.0)
		{
			return start;
		}
		return start + progress * (end - start);
	}

	public static double DoubleRand(double min, double max)
	{
		return min + (double)UnityEngine.Random.value * (max - min);
	}
}
