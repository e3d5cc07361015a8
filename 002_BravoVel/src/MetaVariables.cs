/*
 * Keeps per-identifier level counts for genes and loadouts in two dictionaries, and its lookups
 * return defaults instead of failing on unknown identifiers.
 */
using System.Collections.Generic;

public class MetaVariables
{
    public class LevelData
	{
        public int count;
    }

	public Dictionary<string, LevelData> geneLevels = new Dictionary<string, LevelData>();
	public Dictionary<string, LevelData> loadoutLevels = new Dictionary<string, LevelData>();

	public int GetGeneLevel(string ident)
	{
		return GetLevel(geneLevels, ident);
	}

	public int GetLoadoutLevel(string ident)
	{
		return GetLevel(loadoutLevels, ident);
	}

	public LevelData GetGeneData(string ident)
	{
		LevelData gene = null;

		// An unknown gene yields a fresh LevelData with count 0 that is not stored, so changing it
		// leaves geneLevels unchanged.
		if (geneLevels.TryGetValue(ident, out gene) == false)
		{
			gene = new LevelData();
		}

		return gene;
	}

	int GetLevel(Dictionary<string, LevelData> collection, string ident)
	{
		LevelData gene = null;

		if (collection.TryGetValue(ident, out gene) == false)
		{
			return 0;
		}

		return gene.count;
	}
}
