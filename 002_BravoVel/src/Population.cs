/*
 * Builds head counts of a country, of the whole world or of one day's GameStats, grouped by the
 * demographics its Type shows. Each constructor fills totals once through Set, in display order.
 * The properties then derive chart shares, abbreviated counts and percentage strings from those
 * totals. Output dictionaries always hold every Demographic, with unused ones at zero, so callers
 * can index any key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The people of a country, of the world or of one day's statistics, split into the demographics
/// a bar, chart or tooltip shows for its kind of game (Type).
/// </summary>
public class Population
{
	/// <summary>
	/// Default, Standard and Necroa have no case of their own, so they take the default healthy,
	/// infected, zombie and dead split.
	/// </summary>
	public enum Type
	{
		Default,
		Standard,
		Necroa,
		Cure,
		Lockdown,
		Simian,
		Crystal,
		Multiplayer
	}

	/// <summary>One slice of a population; compared by reference, named for display.</summary>
	public class Demographic
	{
		/// <summary>
		/// The constructor is private, so these are the only instances, and dictionary lookups
		/// match them by reference.
		/// </summary>
		public static Demographic Healthy { get; } = new Demographic("Healthy");
		public static Demographic Infected { get; } = new Demographic("Infected");
		public static Demographic Zombie { get; } = new Demographic("Zombie");
		public static Demographic Dead { get; } = new Demographic("Dead");
		public static Demographic Shared { get; } = new Demographic("Shared");
		public static Demographic NoIntel { get; } = new Demographic("NoIntel");
		public static Demographic Lockdown { get; } = new Demographic("Lockdown");
		public static Demographic NoLockdown { get; } = new Demographic("NoLockdown");
		public static Demographic ApeWild { get; } = new Demographic("ApeWild");
		public static Demographic ApeIntelligent { get; } = new Demographic("ApeIntelligent");
		public static Demographic ApeDead { get; } = new Demographic("ApeDead");
		public static Demographic Crystalized { get; } = new Demographic("Crystalized");

		/// <summary>
		/// NewDictionary uses this order for the demographics that are not part of the type.
		/// </summary>
		public static readonly Demographic[] All =
		{
			Healthy, Infected, Zombie, Dead, Shared, NoIntel, Lockdown, NoLockdown, ApeWild, ApeIntelligent, ApeDead, Crystalized
		};

		private readonly string name;

		private Demographic(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>Smallest share a present demographic gets in Fudged, so it stays visible.</summary>
	private const float FUDGE_MINIMUM = 0.01f;

	public readonly Type type;

	/// <summary>The type's demographics in display order, with their head counts.</summary>
	private readonly List<KeyValuePair<Demographic, ulong>> totals = new List<KeyValuePair<Demographic, ulong>>();

	public Population(Country country, Type type)
	{
		this.type = type;
		Fill(new[] { country });
	}

	public Population(World world, Type type)
	{
		this.type = type;
		// A null world gives an empty array, so every total is zero.
		Fill(world != null ? world.countries.ToArray() : new Country[0]);
	}

	public Population(GameStats stats, Type type)
	{
		this.type = type;
		// Only the Lockdown case uses alive, the healthy plus infected count.
		long alive = stats.totalHealthy + stats.totalInfected;
		switch (type)
		{
			case Type.Cure:
				// Clamped at zero, so intel counts above the infected count never give a negative
				// hidden count.
				long hidden = System.Math.Max(0, stats.totalInfected - stats.totalInfectedIntel);
				Set(Demographic.Healthy, stats.totalHealthy - stats.totalHealthyRecoveredIntel);
				Set(Demographic.Infected, stats.totalInfectedIntel);
				Set(Demographic.Zombie, stats.totalHealthyRecoveredIntel);
				Set(Demographic.Dead, stats.totalDeadIntel);
				Set(Demographic.NoIntel, hidden);
				break;
			case Type.Lockdown:
				Set(Demographic.NoLockdown, alive - stats.lockdownPopulation);
				Set(Demographic.Lockdown, stats.lockdownPopulation);
				break;
			case Type.Simian:
				Set(Demographic.ApeWild, (long)stats.apeTotalHealthy);
				Set(Demographic.ApeIntelligent, (long)stats.apeTotalInfected);
				Set(Demographic.ApeDead, (long)stats.apeTotalDead);
				break;
			case Type.Crystal:
				// For example, 0.25 times 8,000,000 people gives 2,000,000 crystalized, leaving
				// 6,000,000 healthy.
				long crystal = (long)(stats.crystalTerrainWeightedAvg * stats.totalPopulation);
				Set(Demographic.Crystalized, crystal);
				Set(Demographic.Healthy, stats.totalPopulation - crystal);
				break;
			case Type.Multiplayer:
				MPGameStats mp = stats as MPGameStats;
				Set(Demographic.Healthy, stats.totalHealthy);
				// Without MPGameStats, Infected falls back to controlled infected, and Shared to
				// total infected minus controlled.
				Set(Demographic.Infected, mp != null ? (long)mp.totalSingleInfected : stats.totalControlledInfected);
				Set(Demographic.Shared, mp != null ? (long)mp.totalShared : stats.totalInfected - stats.totalControlledInfected);
				Set(Demographic.Dead, stats.totalDead);
				break;
			default:
				Set(Demographic.Healthy, stats.totalHealthy);
				Set(Demographic.Infected, stats.totalInfected);
				Set(Demographic.Zombie, stats.totalZombie);
				Set(Demographic.Dead, stats.totalDead);
				break;
		}
	}

	/// <summary>Head counts of the type's demographics, in display order.</summary>
	public IEnumerable<KeyValuePair<Demographic, ulong>> Totals
	{
		get { return totals; }
	}

	/// <summary>Percentages (0 to 100) for charts, every present demographic at least 1%.</summary>
	public Dictionary<Demographic, float> Fudged
	{
		get
		{
			Dictionary<Demographic, float> shares = FudgedPercentages(FUDGE_MINIMUM);
			// The keys are copied first because changing values while enumerating Keys would
			// throw.
			foreach (Demographic demographic in new List<Demographic>(shares.Keys))
			{
				shares[demographic] *= 100f;
			}
			return shares;
		}
	}

	/// <summary>Counts shortened for display, e.g. 1.2M.</summary>
	public Dictionary<Demographic, string> Abbreviated
	{
		get
		{
			Dictionary<Demographic, string> result = NewDictionary("0");
			foreach (KeyValuePair<Demographic, ulong> total in totals)
			{
				result[total.Key] = Abbreviate(total.Value);
			}
			return result;
		}
	}

	/// <summary>
	/// Shares as fractions of 1. A demographic that has people but a share below minimum is raised
	/// to minimum, and the others give up the difference in proportion. Every demographic is a key;
	/// the type's come first, in display order.
	/// </summary>
	public Dictionary<Demographic, float> FudgedPercentages(float minimum)
	{
		// With no people, every share stays 0 rather than dividing by zero.
		Dictionary<Demographic, float> result = NewDictionary(0f);
		ulong sum = Sum();
		if (sum == 0)
		{
			return result;
		}
		float raised = 0f;
		float rest = 0f;
		HashSet<Demographic> boosted = new HashSet<Demographic>();
		foreach (KeyValuePair<Demographic, ulong> total in totals)
		{
			// The division runs in double before narrowing, so very large counts keep their ratio.
			float share = (float)((double)total.Value / sum);
			if (total.Value > 0 && share < minimum)
			{
				raised += minimum - share;
				share = minimum;
				boosted.Add(total.Key);
			}
			else
			{
				rest += share;
			}
			result[total.Key] = share;
		}
		if (raised > 0f && rest > 0f)
		{
			// For example, counts 995, 5 and 0 give shares 0.995, 0.005 and 0. The 0.005 is raised
			// to 0.01, so raised is 0.005, and scale is 0.99 / 0.995. That brings 0.995 down to
			// 0.99, for a total of 1; the zero share stays 0. If raised exceeds rest, the others
			// drop to 0 and the total passes 1.
			float scale = Mathf.Max(0f, rest - raised) / rest;
			foreach (KeyValuePair<Demographic, ulong> total in totals)
			{
				if (!boosted.Contains(total.Key))
				{
					result[total.Key] *= scale;
				}
			}
		}
		return result;
	}

	/// <summary>Exact percentages (0 to 100) rounded to the given number of decimals, without a % sign.</summary>
	public Dictionary<Demographic, string> AbbreviatedPercentages(int decimals)
	{
		// Keys with no count show zero at the same number of decimals.
		Dictionary<Demographic, string> result = NewDictionary(0f.ToString("F" + decimals));
		ulong sum = Sum();
		foreach (KeyValuePair<Demographic, ulong> total in totals)
		{
			double percent = sum == 0 ? 0 : 100.0 * total.Value / sum;
			result[total.Key] = percent.ToString("F" + decimals);
		}
		return result;
	}

	private void Fill(Country[] countries)
	{
		long healthy = 0, infected = 0, zombie = 0, dead = 0, recovered = 0, hidden = 0;
		long controlled = 0, shared = 0, locked = 0, apeWild = 0, apeIntelligent = 0, apeDead = 0;
		double crystal = 0, original = 0;
		// With a local player, only that player's disease gives intel; without one, any local
		// disease with intel counts.
		Disease mine = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
		foreach (Country country in countries)
		{
			if (country == null)
			{
				continue;
			}
			long countryInfected = country.totalInfected;
			healthy += country.totalHealthy;
			infected += countryInfected;
			zombie += country.totalZombie;
			dead += country.totalDead;
			recovered += country.healthyRecoveredPopulation;
			// Crystal terrain is clamped to 0..1 and weighted by original population, so large
			// countries count more.
			crystal += Mathf.Clamp01(country.crystalTerrain) * (double)country.originalPopulation;
			original += country.originalPopulation;
			bool lockedDown = false;
			bool intel = false;
			foreach (LocalDisease localDisease in country.localDiseases)
			{
				controlled += localDisease.controlledInfected;
				shared += localDisease.uncontrolledInfected;
				apeWild += localDisease.apeHealthyPopulation;
				apeIntelligent += localDisease.apeInfectedPopulation;
				apeDead += localDisease.apeDeadPopulation;
				// One local disease in lockdown is enough to count the whole living population of
				// the country as locked.
				lockedDown |= localDisease.lockdownAAActive || localDisease.tempLockdownTimer > 0;
				intel |= localDisease.hasIntel && (mine == null || localDisease.disease == mine);
			}
			if (lockedDown)
			{
				locked += country.totalHealthy + countryInfected;
			}
			// The infected of a country without intel all go to the hidden count that Cure shows
			// as NoIntel.
			if (!intel)
			{
				hidden += countryInfected;
			}
		}

		switch (type)
		{
			case Type.Cure:
				Set(Demographic.Healthy, healthy - recovered);
				Set(Demographic.Infected, infected - hidden);
				Set(Demographic.Zombie, recovered);
				Set(Demographic.Dead, dead);
				Set(Demographic.NoIntel, hidden);
				break;
			case Type.Lockdown:
				Set(Demographic.NoLockdown, healthy + infected - locked);
				Set(Demographic.Lockdown, locked);
				break;
			case Type.Simian:
				Set(Demographic.ApeWild, apeWild);
				Set(Demographic.ApeIntelligent, apeIntelligent);
				Set(Demographic.ApeDead, apeDead);
				break;
			case Type.Crystal:
				Set(Demographic.Crystalized, (long)crystal);
				Set(Demographic.Healthy, (long)(original - crystal));
				break;
			case Type.Multiplayer:
				Set(Demographic.Healthy, healthy);
				// Shared infected are counted among the controlled of the other disease.
				Set(Demographic.Infected, controlled - shared);
				// Subtracting shared from controlled can go below zero; Set then records zero.
				Set(Demographic.Shared, shared);
				Set(Demographic.Dead, dead);
				break;
			default:
				Set(Demographic.Healthy, healthy);
				Set(Demographic.Infected, infected);
				Set(Demographic.Zombie, zombie);
				Set(Demographic.Dead, dead);
				break;
		}
	}

	private void Set(Demographic demographic, long count)
	{
		// Negative counts become 0 because the totals are unsigned.
		totals.Add(new KeyValuePair<Demographic, ulong>(demographic, count > 0 ? (ulong)count : 0UL));
	}

	private ulong Sum()
	{
		ulong sum = 0;
		foreach (KeyValuePair<Demographic, ulong> total in totals)
		{
			sum += total.Value;
		}
		return sum;
	}

	/// <summary>A dictionary holding the type's demographics first, then every other one.</summary>
	private Dictionary<Demographic, T> NewDictionary<T>(T value)
	{
		Dictionary<Demographic, T> result = new Dictionary<Demographic, T>();
		foreach (KeyValuePair<Demographic, ulong> total in totals)
		{
			result[total.Key] = value;
		}
		foreach (Demographic demographic in Demographic.All)
		{
			if (!result.ContainsKey(demographic))
			{
				result[demographic] = value;
			}
		}
		return result;
	}

	/// <summary>
	/// Counts below 10,000 stay whole; larger ones take one optional decimal. For example, 15,000
	/// gives 15K and 1,240,000 gives 1.2M.
	/// </summary>
	private static string Abbreviate(ulong value)
	{
		if (value >= 1000000000UL)
		{
			return (value / 1000000000.0).ToString("0.#") + "B";
		}
		if (value >= 1000000UL)
		{
			return (value / 1000000.0).ToString("0.#") + "M";
		}
		if (value >= 10000UL)
		{
			return (value / 1000.0).ToString("0.#") + "K";
		}
		return value.ToString();
	}
}
