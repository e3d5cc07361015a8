/*
 * Pools vampire objects in a static recycle list. Create reuses the oldest pooled entry or
 * constructs a new one, and every Create takes a new id from the shared counter, which
 * ResetCounter and GetCounter expose. A move runs TravelTo, which leaves the current country and
 * raises the destination's inbound count. AddToCountry then turns that inbound into an arrival and
 * marks the local disease as having a team.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vampire
{
	public enum VampireType
    {
        VT_VAMPIRE = 0,
        /// <summary>
        /// VT_REGULAR is an alias for VT_VAMPIRE, so both are 0; VT_TEAM is 1 and VT_XENOLITH_TEAM
        /// is 2.
        /// </summary>
        VT_REGULAR = VT_VAMPIRE,
		VT_TEAM,
		VT_XENOLITH_TEAM
    }

	// we want a pool of these, with an id embedded in the object

	public int id;
	
	private static int idCounter = 0;		// incrementor for generating unique ids

	public static List<Vampire> recycle = new List<Vampire>();

	private Vampire()
	{
		id = ++idCounter;
	}
	

    public Disease actingDisease;
	public Vector3? currentPosition;

	public float vampireHealth        = 10.0f;
	public float vampireHealthMax       = 100.0f;

	public Country currentCountry;
	public VampireType vampireType;
	public int waitTurnsTime = 10;
	public int waitTurnsTimer;

	public static void ResetCounter(int to = 0)
	{
		idCounter = to;
	}

	public static int GetCounter()
	{
		return idCounter;
	}

	public static Vampire Create()
	{
		Vampire v = null;
		if (recycle.Count > 0)
		{
			v = recycle[0];
			recycle.RemoveAt(0);
			v.actingDisease = null;
			v.currentPosition = null;
			v.currentCountry = null;
			v.vampireHealth = 10f;
			v.vampireHealthMax = 100f;
			v.vampireType = VampireType.VT_VAMPIRE;
			v.id = ++idCounter;
		}
		else
		{
			v = new Vampire();
		}
		
		return v;
	}

	public void Destroy()
	{
		recycle.Add(this);
	}

	/// <summary>
	/// Armour is applied first, so with gcomTeamArmour 0.25 a hit of 8 becomes 6. That still passes
	/// the above-5 check, which clears waitTurnsTime when medivac_transports is evolved.
	/// </summary>
	public void TakeDamage(float damage)
	{			
		World world = World.instance;
		var disease = actingDisease ?? world.diseases[0];

		if (disease.isXenolithType)
        {
			damage *= 1f - disease.gcomTeamArmour;
        }

		vampireHealth -= damage;

		if (damage > 5.0f) {
			if (disease.IsTechEvolved("medivac_transports")) {
				waitTurnsTime = 0;
			}
		}
	}

	public void AddToCountry(Country country, Vector3? position, bool isSpawn)
	{
		if (currentCountry != null)
		{
			Debug.LogError("Adding vampire to " + country?.id + " but already in " + currentCountry?.id + ", do we need to call RemoveFromCountry first?");
		}
		currentCountry = country;
		currentPosition = position;
		var localDisease = country.GetLocalDisease(actingDisease);

		if (localDisease != null) {
			localDisease.hasTeam = true;
		}
		
		currentCountry.numVampiresArrived++;
		if (!isSpawn)
		{
			country.numVampiresInbound--;
		}
	}

	/// <summary>
	/// hasTeam is cleared only when the count reaches 0, so it stays set while other vampires
	/// remain in the country.
	/// </summary>
	public void RemoveFromCountry()
	{
		if (currentCountry != null)
		{

			currentCountry.numVampiresArrived--;
			if (currentCountry.numVampiresArrived == 0)
			{
				var localDisease = currentCountry.GetLocalDisease(actingDisease);
				if (localDisease != null)
					localDisease.hasTeam = false;
			}
		}
		currentCountry = null;
	}

	public void TravelTo(Country destination)
	{
		RemoveFromCountry();
		destination.numVampiresInbound++;
	}
}
