/*
 * Describes one loadout choice: a name, a country that defaults to "unknown", and loadout types
 * generated from a seed and a budget.
 */
using System.Collections.Generic;

public class LoadoutOption
{
	public string name;
	public BasicCountry country; //country
	public List<LoadoutType> loadoutTypes;

	private int loadoutTypeMax = 5;
	
	public LoadoutOption ()
	{
		country = new BasicCountry("unknown");
	}
	
	public void GenerateLoadoutOption(int seed) {
		GenerateLoadoutOption (seed, this.loadoutTypeMax);
	}
	
	public void GenerateLoadoutOption(int seed, int budget)
	{
		loadoutTypes = LoadoutType.GetLoadoutTypes(new FixedSeedRand(seed), budget);
	}
}
