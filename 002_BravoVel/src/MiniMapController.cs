using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The small map in the world screen. Each country gets a value from 0 to 1 for the trait being
/// shown (infection by default), for whose disease the view state says: 1 the local player's,
/// 2 the other player's, 3 both. The values are what the minimap colours by; nothing is drawn here.
/// </summary>
public class MiniMapController : MonoBehaviour
{
	/// <summary>A figure the cure world screen can colour the minimap by.</summary>
	public enum Trait
	{
		InfectedPop,
		DeadPop,
		LostAuthority,
		NonCompliance,
		VaccineDev
	}

	public static MiniMapController instance;

	/// <summary>Seconds a selected country flashes.</summary>
	public float flashTime = 1f;

	/// <summary>Pixels around a country's centre that still count as pointing at it.</summary>
	public float pickRadius = 24f;

	/// <summary>The value per country for the current view.</summary>
	public Dictionary<Country, float> countryValues = new Dictionary<Country, float>();

	private readonly HashSet<Trait> mTraits = new HashSet<Trait>();
	private int mViewState = 1;
	private Country mFlashCountry;
	private float mFlashTimer;

	/// <summary>True while the apes are shown instead of the people.</summary>
	public bool apeMode
	{
		get { return CInterfaceManager.instance != null && CInterfaceManager.instance.TabMode == EHudTabMode.APES; }
	}

	/// <summary>The country flashing after being selected, or null.</summary>
	public Country flashCountry
	{
		get { return mFlashTimer > 0f ? mFlashCountry : null; }
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		if (mFlashTimer > 0f)
		{
			mFlashTimer -= Time.unscaledDeltaTime;
		}
	}

	/// <summary>A new world: the view goes back to the local disease with no trait filter.</summary>
	public void Initialise()
	{
		mTraits.Clear();
		mViewState = 1;
		mFlashCountry = null;
		mFlashTimer = 0f;
		RefreshFilters();
	}

	/// <summary>Shows (or stops showing) a trait; the last trait switched on wins.</summary>
	public void SetTraitFilter(Trait trait, bool shown)
	{
		if (shown)
		{
			mTraits.Clear();
			mTraits.Add(trait);
		}
		else
		{
			mTraits.Remove(trait);
		}
		RefreshFilters();
	}

	public void SetViewState(int state)
	{
		mViewState = state;
		RefreshFilters();
	}

	public void FlashSelectedCountry(Country country)
	{
		mFlashCountry = country;
		mFlashTimer = flashTime;
	}

	/// <summary>Works out every country's value for the current trait and view.</summary>
	public void RefreshFilters()
	{
		countryValues.Clear();
		World world = World.instance;
		if (world == null)
		{
			return;
		}
		List<Disease> diseases = new List<Disease>();
		Disease local = CInterfaceManager.instance != null ? CInterfaceManager.instance.localPlayerDisease : null;
		foreach (Disease disease in world.diseases)
		{
			bool mine = disease == local || local == null;
			if (mViewState == 3 || (mViewState == 2 ? !mine : mine))
			{
				diseases.Add(disease);
			}
		}
		float maxResearch = 0f;
		foreach (Country country in world.countries)
		{
			float value = 0f;
			foreach (Disease disease in diseases)
			{
				value += TraitValue(country, country.GetLocalDisease(disease));
			}
			countryValues[country] = value;
			maxResearch = Mathf.Max(maxResearch, value);
		}
		// Research is an amount, not a share: it is shown relative to the busiest country.
		if (mTraits.Contains(Trait.VaccineDev) && maxResearch > 0f)
		{
			foreach (Country country in world.countries)
			{
				countryValues[country] /= maxResearch;
			}
		}
		else
		{
			foreach (Country country in world.countries)
			{
				countryValues[country] = Mathf.Clamp01(countryValues[country]);
			}
		}
	}

	private float TraitValue(Country country, LocalDisease local)
	{
		if (local == null)
		{
			return 0f;
		}
		if (apeMode)
		{
			long apes = local.apeHealthyPopulation + local.apeInfectedPopulation + local.apeDeadPopulation;
			return apes > 0 ? (float)local.apeInfectedPopulation / apes : 0f;
		}
		if (mTraits.Contains(Trait.DeadPop))
		{
			return country.deadPercent;
		}
		if (mTraits.Contains(Trait.LostAuthority))
		{
			return 1f - local.authority;
		}
		if (mTraits.Contains(Trait.NonCompliance))
		{
			return 1f - local.compliance;
		}
		if (mTraits.Contains(Trait.VaccineDev))
		{
			return local.localCureResearch;
		}
		return local.infectedPercent;
	}

	/// <summary>
	/// The country whose view lies nearest the point (in this minimap camera's pixels), within
	/// pickRadius.
	/// </summary>
	public bool CountryUnderPoint(Vector3 point, out Country country)
	{
		country = null;
		Camera view = camera;
		if (view == null || World.instance == null || CInterfaceManager.instance == null)
		{
			return false;
		}
		float best = pickRadius * pickRadius;
		foreach (Country candidate in World.instance.countries)
		{
			CountryView countryView = CInterfaceManager.instance.GetCountryView(candidate.id);
			if (countryView == null)
			{
				continue;
			}
			Vector3 screen = view.WorldToScreenPoint(countryView.transform.position);
			float dx = screen.x - point.x;
			float dy = screen.y - point.y;
			float distance = dx * dx + dy * dy;
			if (distance <= best)
			{
				best = distance;
				country = candidate;
			}
		}
		return country != null;
	}
}
