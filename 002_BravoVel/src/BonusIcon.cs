using UnityEngine;

/// <summary>
/// A bubble the player can pop on the map: its kind, the country it appears in and the disease it
/// belongs to. Ids count up from 1 in each game.
/// </summary>
public class BonusIcon
{
	public enum EBonusIconType
	{
		DNA,
		CURE,
		INFECT,
		DEATH,
		MEDICAL_SYSTEMS_OVERWHELMED,
		DISEASE_ORIGIN_COUNTRY,
		DEADBUBBLE_FOR_CURE,
		NEURAX,
		NEXUS_DNA,
		NEXUS_FOUND,
		NUKE,
		APE_COLONY,
		CASTLE,
		CRYSTAL,
		COUNTRY_SELECT,
		COUNTRY_SELECT_P2_INTENTION,
		COUNTRY_SELECT_P2_SELECTED
	}

	private static int idCounter;

	public int id;
	public EBonusIconType type;
	public Country country;
	public Disease disease;

	/// <summary>Set for bubbles that stay until clicked.</summary>
	public bool disableAutoHide;
	public int bornTurn;

	/// <summary>Turns to wait before the bubble shows.</summary>
	public int delay;

	/// <summary>Where the bubble was placed on the map.</summary>
	public Vector3 spawnPosition;

	public BonusIcon()
	{
		id = ++idCounter;
	}

	public BonusIcon(Disease disease, Country country, EBonusIconType type) : this()
	{
		this.disease = disease;
		this.country = country;
		this.type = type;
	}

	public static void ResetCounter(int to = 0)
	{
		idCounter = to;
	}

	public static int GetCounter()
	{
		return idCounter;
	}
}
