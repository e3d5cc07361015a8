using System;
using System.Collections.Generic;
using UnityEngine;

public class NameGenerator
{
	public NameGenerator(string filename)
	{
		this.InitWithFilename(filename);
	}

	public string Generate()
	{
		return this.Generate(CRand.Instance, 12);
	}

	public string Generate(IRand rng, int maxCharacters)
	{
		if (rng.RandomFloat() < this.wholeWordOdds && this.words[NameGenerator.EWordType.WholeWord].Count > 0)
		{
			return rng.RandomItem<string>(this.words[NameGenerator.EWordType.WholeWord]);
		}
		int num = 100;
		float num2 = Mathf.Max(1f, (float)this.words[NameGenerator.EWordType.StartWord].Count + (float)this.words[NameGenerator.EWordType.Prefix].Count + (float)this.words[NameGenerator.EWordType.BothWord].Count);
		// Max with 1 keeps the divisor nonzero when every end-side list is empty.
		float num3 = Mathf.Max(1f, (float)this.words[NameGenerator.EWordType.EndWord].Count + (float)this.words[NameGenerator.EWordType.Suffix].Count + (float)this.words[NameGenerator.EWordType.BothWord].Count);
		// Weights are each list's share of the start pool; an empty list gets weight zero, so it
		// is picked only when all three are empty and the roll falls to BothWord.
		NameGenerator.EWordType eWordType = this.PickOne(rng, NameGenerator.EWordType.Prefix, NameGenerator.EWordType.StartWord, NameGenerator.EWordType.BothWord, (float)this.words[NameGenerator.EWordType.Prefix].Count / num2 * (float)((this.words[NameGenerator.EWordType.Prefix].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.StartWord].Count / num2 * (float)((this.words[NameGenerator.EWordType.StartWord].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.BothWord].Count / num2 * (float)((this.words[NameGenerator.EWordType.BothWord].Count == 0) ? 0 : 1));
		NameGenerator.EWordType eWordType2 = this.PickOne(rng, NameGenerator.EWordType.Suffix, NameGenerator.EWordType.EndWord, NameGenerator.EWordType.BothWord, (float)this.words[NameGenerator.EWordType.Suffix].Count / num3 * (float)((this.words[NameGenerator.EWordType.Suffix].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.EndWord].Count / num3 * (float)((this.words[NameGenerator.EWordType.EndWord].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.BothWord].Count / num3 * (float)((this.words[NameGenerator.EWordType.BothWord].Count == 0) ? 0 : 1));
		// Both part types are fixed before the loop; only the words are re-rolled, up to 100
		// tries, before the fallback name.
		do
		{
			string text = null;
			string text2 = rng.RandomItem<string>(this.words[eWordType]);
			string text3 = rng.RandomItem<string>(this.words[eWordType2]);
			if (this.IsWord(eWordType) && this.IsWord(eWordType2))
			{
				// Two identical whole words are rejected and the loop tries again.
				if (text2 != text3)
				{
					text = text2 + " " + text3;
				}
			}
			else
			{
				// Joined parts become one word, so the second part's first letter is lowered, e.g.
				// "Red" + "Wood" gives "Redwood". An empty entry here would throw.
				char[] array = text3.ToCharArray();
				array[0] = char.ToLower(array[0]);
				text3 = new string(array);
				text = text2 + text3;
			}
			if (!string.IsNullOrEmpty(text) && text.Length <= maxCharacters)
			{
				this.recentGenerated = text;
				return text;
			}
		}
		while (--num > 0);
		// Recent is cleared so the fallback name is never reported as generated.
		this.recentGenerated = "";
		return "Plague Inc.";
	}

	public string GetRecent()
	{
		return this.recentGenerated;
	}

	private NameGenerator.EWordType PickOne(IRand rng, NameGenerator.EWordType a, NameGenerator.EWordType b, NameGenerator.EWordType c, float u, float v, float w)
	{
		// If all weights are zero the roll is 0, which is not below 0, so c is returned.
		float num = u + v + w;
		float num2 = rng.RandomFloat(0f, num);
		if (num2 < u)
		{
			return a;
		}
		if (num2 < v + u)
		{
			return b;
		}
		return c;
	}

	private bool IsWord(NameGenerator.EWordType type)
	{
		return type == NameGenerator.EWordType.StartWord || type == NameGenerator.EWordType.EndWord || type == NameGenerator.EWordType.BothWord;
	}

	private void InitWithFilename(string filename)
	{
		// Line endings are normalised before splitting so files saved on any platform parse alike.
		string[] array = CGameManager.LoadGameText(filename).Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[]
		{
			'\n'
		});
		foreach (object obj in Enum.GetValues(typeof(NameGenerator.EWordType)))
		{
			NameGenerator.EWordType key = (NameGenerator.EWordType)obj;
			this.words[key] = new List<string>();
		}
		NameGenerator.EWordType eWordType = NameGenerator.EWordType.COUNT;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].Length > 0)
			{
				// A word line starts with a space and joins the current section; words before any
				// valid header are dropped.
				if (array[i].StartsWith(" "))
				{
					if (eWordType != NameGenerator.EWordType.COUNT)
					{
						this.words[eWordType].Add(array[i].Trim());
					}
				}
				else if (array[i].Contains(":"))
				{
					NameGenerator.EWordType eWordType2;
					// Text before the first colon must match an enum name exactly; an unknown
					// header makes the following words ignored until the next valid header.
					if (Enum.TryParse<NameGenerator.EWordType>(array[i].Substring(0, array[i].IndexOf(":")), out eWordType2))
					{
						eWordType = eWordType2;
					}
					else
					{
						eWordType = NameGenerator.EWordType.COUNT;
					}
				}
			}
		}
		this.wholeWordOdds = 0.015f;
	}

	public Dictionary<NameGenerator.EWordType, List<string>> words = new Dictionary<NameGenerator.EWordType, List<string>>();

	private string recentGenerated;

	private float wholeWordOdds;

	public enum EWordType
	{
		Prefix,
		StartWord,
		Suffix,
		BothWord,
		EndWord,
		WholeWord,
		COUNT
	}
}
