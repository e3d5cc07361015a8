/*
 * Fills the cure-mode HUD context panel with infected, dead, non-compliance and mortality figures,
 * either for one selected country or for the whole world. Setup binds the cure-specific text
 * object. Each refresh reads disease data, formats it with CUtils.FormatValueToDisplay and passes
 * the strings and raw weekly changes to SetHudContextValues, which also colours the change labels
 * by their sign. Where intel is lacking, figures become "???" and DisplayCountryImages swaps the
 * country render for a blocker.
 */
using UnityEngine;

public class CHUDCureContextSubScreen : CHUDContextSubScreen
{
	[Header("Cure specific references")]
	public GameObject TransportStatus;

	/// <summary>
	/// The three change-rate colours are chosen in SetHudContextValues by the sign of the rounded
	/// weekly change: increase, decrease, or zero.
	/// </summary>
	public Color changeRatePositiveColor;

	public Color changeRateNegativeColor;

	public Color changeRateNeutralColor;

	[SerializeField]
	private UITexture countryRenderTexture;

	[SerializeField]
	private GameObject noIntelCountryBlocker;

	/// <summary>
	/// Set once in Setup; both refresh methods log an error and return early if it is null.
	/// </summary>
	protected HudTextObjectCure currentHumanText_Cure;

	public UISprite barRecovered;

	public override void Setup()
	{
		// A humanText of another type makes this cast throw, so the null check below fires only
		// when humanText itself is null.
		currentHumanText_Cure = (HudTextObjectCure)(object)humanText;
		if (currentHumanText_Cure == null)
		{
			Debug.LogError((object)"ERROR: Coundn't cast currentHumanText to HudTextObjectCure");
		}
		currentHumanBar = humanBar;
		// allAbilities gets every EAbilityType value, and activeAbilities is emptied so nothing
		// carries over from a previous setup.
		allAbilities = (EAbilityType[])System.Enum.GetValues(typeof(EAbilityType));
		activeAbilities.Clear();
	}

	protected override void SetBar()
	{
		Population population = CreatePopulation(Population.Type.Cure);
		currentHumanBar.Population = population;
	}

	protected override void RefreshContextCountry()
	{
		if (currentHumanText_Cure == null)
		{
			Debug.LogError((object)"ERROR: CurrentHumanText_Cure was null");
			return;
		}
		// With intel, every figure comes from this country's local disease; without it,
		// placeholders are shown.
		if (mpLocalDisease.hasIntel)
		{
			TransportStatus.SetActive(true);
			float infectedCount = mpLocalDisease.infectedPopulation;
			float deadCount = mpLocalDisease.killedPopulation;
			// Non-compliance is the complement of compliance as a percentage: compliance 0.8 gives
			// (1 - 0.8) * 100 = 20; values outside 0..100 are clamped.
			float nonCompliancePercent = Mathf.Clamp((1f - mpLocalDisease.compliance) * 100f, 0f, 100f);
			// The estimated death rate is a fraction, so 0.035 becomes 3.5.
			float deathRatePercent = mpLocalDisease.localEstimatedDeathRate * 100f;
			float infectedWeeklyChange = mpLocalDisease.infectedWeekly;
			float deadWeeklyChange = mpLocalDisease.deadWeekly;
			// Totals are formatted without a thousands separator, weekly changes with one and with
			// a sign; the raw weekly floats are passed too so the colours follow the actual
			// direction of change.
			SetHudContextValues(CUtils.FormatValueToDisplay(infectedCount, thousandsSeparator: false), CUtils.FormatValueToDisplay(deadCount, thousandsSeparator: false), CUtils.FormatValueToDisplay(nonCompliancePercent, includeSign: true, thousandsSeparator: false), CUtils.FormatValueToDisplay(deathRatePercent, includeSign: true, thousandsSeparator: false), CUtils.FormatValueToDisplay(infectedWeeklyChange, includeSign: true, thousandsSeparator: true), CUtils.FormatValueToDisplay(deadWeeklyChange, includeSign: true, thousandsSeparator: true), infectedWeeklyChange, deadWeeklyChange);
			DisplayCountryImages(show: true);
			currentHumanBar.gameObject.SetActive(true);
			currentHumanText_Cure.DisplayChangeOfRate_Infected(show: true);
			currentHumanText_Cure.DisplayChangeOfRate_Dead(show: true);
		}
		else
		{
			// The change-rate labels are hidden rather than overwritten, so their old text and
			// colour stay in place until intel returns.
			currentHumanText_Cure.SetInfectedNumber("???");
			currentHumanText_Cure.SetDeadNumber("???");
			currentHumanText_Cure.SetNonComplianceNumber("???");
			currentHumanText_Cure.SetMortalityRateNumber("???");
			currentHumanText_Cure.DisplayChangeOfRate_Infected(show: false);
			currentHumanText_Cure.DisplayChangeOfRate_Dead(show: false);
			TransportStatus.SetActive(false);
			DisplayCountryImages(show: false);
			currentHumanBar.gameObject.SetActive(false);
		}
		// Border icons are refreshed whether or not intel exists.
		foreach (CountryBorder borderIcon in borderIcons)
		{
			borderIcon.Refresh();
		}
	}

	protected override void RefreshContextWorld()
	{
		if (currentHumanText_Cure == null)
		{
			Debug.LogError((object)"ERROR: CurrentHumanText_Cure was null");
			return;
		}
		// The world view never shows transport status and always shows the country images and the
		// bar.
		TransportStatus.SetActive(false);
		DisplayCountryImages(show: true);
		currentHumanBar.gameObject.SetActive(true);
		// Full intel holds only when the number of countries with intel equals the number of
		// countries in the world.
		bool fullIntel = mpDisease.numCountriesIntel == World.instance.countries.Count;
		float infectedWeeklyChange = mpDisease.infectedWeekly;
		float deadWeeklyChange = mpDisease.deadWeekly;
		string infectedText = CUtils.FormatValueToDisplay(mpDisease.totalInfectedIntelGUI, includeSign: false, thousandsSeparator: false);
		string deadText = CUtils.FormatValueToDisplay(mpDisease.totalDeadIntelGUI, includeSign: false, thousandsSeparator: false);
		// The percentage is truncated to an int after clamping: compliance 0.735 gives 26.5, which
		// becomes 26.
		int nonCompliancePercent = (int)Mathf.Clamp((1f - mpDisease.globalAvgCompliance) * 100f, 0f, 100f);
		string nonComplianceText = CUtils.FormatValueToDisplay(nonCompliancePercent, includeSign: true, thousandsSeparator: false);
		string mortalityText = CUtils.FormatValueToDisplay(mpDisease.estimatedDeathRate * 100f, includeSign: true, thousandsSeparator: false);
		string infectedChangeText = CUtils.FormatValueToDisplay(infectedWeeklyChange, includeSign: true, thousandsSeparator: true);
		string deadChangeText = CUtils.FormatValueToDisplay(deadWeeklyChange, includeSign: true, thousandsSeparator: true);
		// A zero infected total counts as unknown unless every country has intel. In that case
		// mortality is hidden too, and the weekly change is zeroed so the colour becomes neutral.
		if (mpDisease.totalInfectedIntelGUI == 0L && !fullIntel)
		{
			infectedText = "???";
			infectedChangeText = "???";
			mortalityText = "???";
			infectedWeeklyChange = 0f;
			currentHumanText_Cure.DisplayChangeOfRate_Infected(show: false);
		}
		else
		{
			currentHumanText_Cure.DisplayChangeOfRate_Infected(show: true);
		}
		// Dead follows the same rule: a zero total without full intel shows "???" and a neutral
		// colour.
		if (mpDisease.totalDeadIntelGUI == 0L && !fullIntel)
		{
			deadText = "???";
			deadChangeText = "???";
			deadWeeklyChange = 0f;
			currentHumanText_Cure.DisplayChangeOfRate_Dead(show: false);
		}
		else
		{
			currentHumanText_Cure.DisplayChangeOfRate_Dead(show: true);
		}
		// A zero non-compliance also counts as unknown unless intel is full.
		if (nonCompliancePercent == 0 && !fullIntel)
		{
			nonComplianceText = "???";
		}
		SetHudContextValues(infectedText, deadText, nonComplianceText, mortalityText, infectedChangeText, deadChangeText, infectedWeeklyChange, deadWeeklyChange);
	}

	public override void SetContextWorld()
	{
		base.SetContextWorld();
		// After the base switches to world context, the interface manager refreshes the country
		// state.
		CInterfaceManager.instance.UpdateCountryState();
	}

	public void SetHudContextValues(string infectedValue, string deadValue, string nonComplianceValue, string mortalityRateValue, string infectedChangeRateStr, string deadChangeRateStr, float infectedChangeRateValue, float deadChangeRateValue)
	{
		currentHumanText_Cure.SetInfectedNumber(infectedValue);
		currentHumanText_Cure.SetDeadNumber(deadValue);
		currentHumanText_Cure.SetNonComplianceNumber(nonComplianceValue);
		currentHumanText_Cure.SetMortalityRateNumber(mortalityRateValue);
		currentHumanText_Cure.SetInfectedChangeRate(infectedChangeRateStr);
		currentHumanText_Cure.SetDeadChangeRate(deadChangeRateStr);
		// The colour follows the rounded change: 0.4 rounds to 0 (neutral), 0.6 to 1 (positive),
		// -0.6 to -1 (negative).
		if (Mathf.RoundToInt(infectedChangeRateValue) > 0)
		{
			currentHumanText_Cure.SetInfectedChangeRateColor(changeRatePositiveColor);
		}
		else if (Mathf.RoundToInt(infectedChangeRateValue) < 0)
		{
			currentHumanText_Cure.SetInfectedChangeRateColor(changeRateNegativeColor);
		}
		else
		{
			currentHumanText_Cure.SetInfectedChangeRateColor(changeRateNeutralColor);
		}
		if (Mathf.RoundToInt(deadChangeRateValue) > 0)
		{
			currentHumanText_Cure.SetDeadChangeRateColor(changeRatePositiveColor);
		}
		else if (Mathf.RoundToInt(deadChangeRateValue) < 0)
		{
			currentHumanText_Cure.SetDeadChangeRateColor(changeRateNegativeColor);
		}
		else
		{
			currentHumanText_Cure.SetDeadChangeRateColor(changeRateNeutralColor);
		}
	}

	/// <summary>
	/// The render texture and the blocker are always in opposite states.
	/// </summary>
	protected void DisplayCountryImages(bool show)
	{
		countryRenderTexture.enabled = show;
		noIntelCountryBlocker.SetActive(!show);
	}

	public override void SetContextCountry(Country country)
	{
		base.SetContextCountry(country);
		// The images follow the new country's intel status at once, before the next refresh.
		DisplayCountryImages(country.GetLocalDisease(mpDisease).hasIntel);
	}

	public override void SetCountryTitleText(Country country)
	{
		// Countries without a continent tag show only their localised name, with a null lookup
		// shown as empty text; tagged ones read "Name – Tag".
		if (!Country.CheckUsesContinentTag(country.id))
		{
			contextTitleText.text = CLocalisationManager.GetText(country.name) ?? "";
			return;
		}
		string continentTag = CLocalisationManager.GetText(Country.GetContinentTag(country.continentType));
		contextTitleText.text = CLocalisationManager.GetText(country.name) + " – " + continentTag;
	}
}
