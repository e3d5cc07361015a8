/*
 * Builds random names from word lists read from a game text file. The constructor parses the file
 * into one list per word type. Generate either returns a whole word or joins a start piece to an
 * end piece, retrying until the result fits the length limit. It stores each result for GetRecent.
 */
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
		// A whole word is used only when the roll falls below wholeWordOdds (0.015, set at load)
		// and that list has entries.
		if (rng.RandomFloat() < this.wholeWordOdds && this.words[NameGenerator.EWordType.WholeWord].Count > 0)
		{
			return rng.RandomItem<string>(this.words[NameGenerator.EWordType.WholeWord]);
		}
		int triesLeft = 100;
		// Both pool sizes are clamped to at least 1 so the weight divisions below stay finite when
		// every list is empty.
		float startPoolSize = Mathf.Max(1f, (float)this.words[NameGenerator.EWordType.StartWord].Count + (float)this.words[NameGenerator.EWordType.Prefix].Count + (float)this.words[NameGenerator.EWordType.BothWord].Count);
		float endPoolSize = Mathf.Max(1f, (float)this.words[NameGenerator.EWordType.EndWord].Count + (float)this.words[NameGenerator.EWordType.Suffix].Count + (float)this.words[NameGenerator.EWordType.BothWord].Count);
		// Each type is weighted by its share of the pool, and empty lists get zero weight. For
		// example, 10 prefixes, 30 start words and no both-words give weights 0.25, 0.75 and 0.
		// Both types are chosen once here, so retries redraw words only within these types.
		NameGenerator.EWordType firstType = this.PickOne(rng, NameGenerator.EWordType.Prefix, NameGenerator.EWordType.StartWord, NameGenerator.EWordType.BothWord, (float)this.words[NameGenerator.EWordType.Prefix].Count / startPoolSize * (float)((this.words[NameGenerator.EWordType.Prefix].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.StartWord].Count / startPoolSize * (float)((this.words[NameGenerator.EWordType.StartWord].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.BothWord].Count / startPoolSize * (float)((this.words[NameGenerator.EWordType.BothWord].Count == 0) ? 0 : 1));
		NameGenerator.EWordType secondType = this.PickOne(rng, NameGenerator.EWordType.Suffix, NameGenerator.EWordType.EndWord, NameGenerator.EWordType.BothWord, (float)this.words[NameGenerator.EWordType.Suffix].Count / endPoolSize * (float)((this.words[NameGenerator.EWordType.Suffix].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.EndWord].Count / endPoolSize * (float)((this.words[NameGenerator.EWordType.EndWord].Count == 0) ? 0 : 1), (float)this.words[NameGenerator.EWordType.BothWord].Count / endPoolSize * (float)((this.words[NameGenerator.EWordType.BothWord].Count == 0) ? 0 : 1));
		do
		{
			string candidate = null;
			string firstPart = rng.RandomItem<string>(this.words[firstType]);
			string secondPart = rng.RandomItem<string>(this.words[secondType]);
			// Two whole words are joined with a space. Drawing the same word twice leaves the
			// candidate null, which forces another try.
			if (this.IsWord(firstType) && this.IsWord(secondType))
			{
				if (firstPart != secondPart)
				{
					candidate = firstPart + " " + secondPart;
				}
			}
			else
			{
				// When either part is an affix, the parts are joined with no space and the second
				// part's first letter is lowercased, so "Neo" + "Gen" gives "Neogen".
				char[] secondPartChars = secondPart.ToCharArray();
				secondPartChars[0] = char.ToLower(secondPartChars[0]);
				secondPart = new string(secondPartChars);
				candidate = firstPart + secondPart;
			}
			if (!string.IsNullOrEmpty(candidate) && candidate.Length <= maxCharacters)
			{
				this.recentGenerated = candidate;
				return candidate;
			}
		}
		while (--triesLeft > 0);
		// After 100 rejected candidates, the recent name is cleared and a fixed fallback name is
		// returned.
		this.recentGenerated = "";
		return "Plague Inc.";
	}

	public string GetRecent()
	{
		return this.recentGenerated;
	}

	private NameGenerator.EWordType PickOne(IRand rng, NameGenerator.EWordType a, NameGenerator.EWordType b, NameGenerator.EWordType c, float u, float v, float w)
	{
		// The roll is checked against cumulative thresholds: below u picks a, below u+v picks b,
		// and anything else picks c.
		float totalWeight = u + v + w;
		float roll = rng.RandomFloat(0f, totalWeight);
		if (roll < u)
		{
			return a;
		}
		if (roll < v + u)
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
		// All line endings are normalised to '\n' before splitting, so files saved with CRLF or CR
		// parse the same way.
		string[] lines = CGameManager.LoadGameText(filename).Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[]
		{
			'\n'
		});
		// Every enum value, including COUNT, gets an empty list, so later lookups by type never
		// miss a key.
		foreach (object obj in Enum.GetValues(typeof(NameGenerator.EWordType)))
		{
			NameGenerator.EWordType key = (NameGenerator.EWordType)obj;
			this.words[key] = new List<string>();
		}
		// COUNT marks "no valid section". Indented lines are entries for the current section, and
		// lines with a colon are headers. An unknown header name drops the entries that follow it.
		NameGenerator.EWordType currentSection = NameGenerator.EWordType.COUNT;
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i].Length > 0)
			{
				if (lines[i].StartsWith(" "))
				{
					if (currentSection != NameGenerator.EWordType.COUNT)
					{
						this.words[currentSection].Add(lines[i].Trim());
					}
				}
				else if (lines[i].Contains(":"))
				{
					NameGenerator.EWordType parsedSection;
					if (Enum.TryParse<NameGenerator.EWordType>(lines[i].Substring(0, lines[i].IndexOf(":")), out parsedSection))
					{
						currentSection = parsedSection;
					}
					else
					{
						currentSection = NameGenerator.EWordType.COUNT;
					}
				}
			}
		}
		this.wholeWordOdds = 0.015f;
	}

	public Dictionary<NameGenerator.EWordType, List<string>> words = new Dictionary<NameGenerator.EWordType, List<string>>();

	/// <summary>
	/// This is null until Generate first runs.
	/// </summary>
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
