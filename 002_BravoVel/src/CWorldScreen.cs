/*
 * Keeps the world overview in step with the simulation. Each frame, Update calls OnGameStarted
 * once for each new game that reaches InProgress, and calls Refresh whenever the world's disease
 * turn differs from the one last shown. Refresh reads the local player's disease and the world,
 * counts open and closed borders, airports and ports, then passes the figures to the chart, cure,
 * researcher, priority, totals and country-list setters. SetCountryList sorts the countries into
 * three columns, and SetWorldStatus grows a pool of rows from the template, hiding the surplus
 * rows instead of destroying them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world overview: population chart and totals, cure progress, how many borders, airports and
/// ports are closed, and the country list in three columns (uninfected, infected, dead). The
/// figures follow the days while the screen is open.
/// </summary>
public class CWorldScreen : IGameScreen
{
	[Header("Chart")]
	public PieChart Chart;
	public UILabel ChartTotal;
	public UILabel mpTitle;

	[Header("World stats")]
	public UILabel statsHealthyValue;
	public UILabel statsInfectedValue;
	public UILabel statsDeadValue;
	public UILabel statsZombieValue;
	public UILabel statsZombieTitle;

	[Header("Borders")]
	public UILabel borderOpenValue;
	public UILabel borderClosedValue;
	public UILabel airportOpenValue;
	public UILabel airportClosedValue;
	public UILabel portOpenValue;
	public UILabel portClosedValue;

	[Header("Cure")]
	public UILabel StatusValue;
	public UILabel StatusPercent;
	public UILabel StatusDays;
	public UILabel CureETADate;
	public UILabel cureETATitle;
	public UISlider StatusCureBar;
	public UISprite StatusCureFlask;
	public UISprite StatusInfectedSprite;
	public UILabel keyResearchersValue;
	public UILabel researchPriorityValue;

	[Header("Country list")]
	public StatusLabel statusTemplate;
	public GameObject StatusContents;
	public UIScrollBar StatusScroll;
	public UIGrid StatusGrid;

	/// <summary>Map filter toggles and the minimap trait each one shows.</summary>
	protected Dictionary<UIToggle, MiniMapController.Trait> mFilterMap = new Dictionary<UIToggle, MiniMapController.Trait>();

	private readonly List<StatusLabel> mStatusBuffer = new List<StatusLabel>();
	/// <summary>
	/// -1 stands for no turn shown yet, so the next Update refreshes whatever the current turn is.
	/// </summary>
	private int mShownTurn = -1;
	/// <summary>
	/// The game OnGameStarted last ran for. It is compared by reference, so a new game object
	/// triggers the call again but the same game never does twice.
	/// </summary>
	private IGame mStartedGame;

	protected virtual void Awake()
	{
	}

	public override void Initialise()
	{
		base.Initialise();
		// Continue opens the population graph, and the world, exit and go-back inputs all return
		// through GoBack. Only the last two listeners pass the extra argument -2.
		CActionManager.instance.AddListener("INPUT_CONTINUE", OpenGraphScreen, gameObject);
		CActionManager.instance.AddListener("INPUT_WORLD", GoBack, gameObject);
		CActionManager.instance.AddListener("INPUT_EXIT", GoBack, gameObject, -2);
		CActionManager.instance.AddListener("INPUT_GOBACK", GoBack, gameObject, -2);
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (b)
		{
			// Resetting here makes the first Update after reopening refresh at once, even if the
			// turn has not moved while the screen was hidden.
			mShownTurn = -1;
		}
	}

	private void Update()
	{
		IGame game = CGameManager.game;
		// Waiting for InProgress keeps a game that is still setting up from building its country
		// list early.
		if (game != null && game != mStartedGame && game.CurrentGameState == IGame.GameState.InProgress)
		{
			mStartedGame = game;
			OnGameStarted();
		}
		// The screen refreshes once per disease turn rather than every frame. It does nothing
		// while World.instance is null.
		if (World.instance != null && World.instance.DiseaseTurn != mShownTurn)
		{
			mShownTurn = World.instance.DiseaseTurn;
			Refresh();
		}
	}

	/// <summary>Once per game, when its days begin.</summary>
	public virtual void OnGameStarted()
	{
		SetCountryList();
	}

	public override void Refresh()
	{
		RefreshSubScreens();
		// RefreshSubScreens has already run, so sub-screens update even when this early return
		// skips the world figures.
		Disease disease = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
		World world = World.instance;
		if (disease == null || world == null)
		{
			return;
		}
		// Every country adds to one border figure, but airports and ports count only where the
		// country has them. With 10 countries and 6 airports, the border figures sum to 10 and the
		// airport figures to 6.
		int borderOpen = 0, borderClosed = 0, airportOpen = 0, airportClosed = 0, portOpen = 0, portClosed = 0;
		foreach (Country country in world.countries)
		{
			// A true status counts as open. The same holds for airports and ports below.
			if (country.borderStatus)
			{
				borderOpen++;
			}
			else
			{
				borderClosed++;
			}
			if (country.hasAirport)
			{
				if (country.airportStatus)
				{
					airportOpen++;
				}
				else
				{
					airportClosed++;
				}
			}
			if (country.hasPorts)
			{
				if (country.portStatus)
				{
					portOpen++;
				}
				else
				{
					portClosed++;
				}
			}
		}
		SetBorderStatus(borderOpen, borderClosed, airportOpen, airportClosed, portOpen, portClosed);
		SetChart(disease);
		SetCureStatus(disease);
		SetKeyResearchers(disease);
		SetResearchPriority(disease);
		// A null fourth title keeps the zombie caption as it stands.
		SetWorldStats(world.GetTotalHealthy(), disease.GetCurrentTotalInfected(), disease.GetCurrentTotalKilled(), disease.GetCurrentTotalZombie(), null);
		if (mpTitle != null)
		{
			mpTitle.text = CLocalisationManager.GetText("World");
		}
		// The list is rebuilt on every turn, so countries move between columns as they become
		// infected or die out.
		SetCountryList();
		if (MiniMapController.instance != null)
		{
			MiniMapController.instance.RefreshFilters();
		}
	}

	/// <summary>The chart slices are healthy, infected, dead and zombies, of the whole world.</summary>
	public virtual void SetChart(Disease disease)
	{
		World world = World.instance;
		if (Chart != null)
		{
			// The slices are passed in the order healthy, infected, dead, zombie. ChartTotal shows
			// world.totalPopulation, which is read separately from these four values.
			Chart.SetFactors(new float[] { world.GetTotalHealthy(), disease.GetCurrentTotalInfected(), disease.GetCurrentTotalKilled(), disease.GetCurrentTotalZombie() });
		}
		if (ChartTotal != null)
		{
			ChartTotal.text = world.totalPopulation.ToString();
		}
	}

	/// <summary>Cure progress, the days it still needs and the date it should be ready.</summary>
	public virtual void SetCureStatus(Disease disease)
	{
		// Clamping keeps the percent, bar and flask within 0..1. A value of 0.456 shows "45%"
		// because FloorToInt rounds down, and anything above 1 shows "100%".
		float cure = Mathf.Clamp01(disease.cureCompletePercent);
		if (StatusValue != null)
		{
			StatusValue.text = CLocalisationManager.GetText(cure > 0f ? "Cure" : "No cure research");
		}
		if (StatusPercent != null)
		{
			StatusPercent.text = Mathf.FloorToInt(cure * 100f) + "%";
		}
		int days = disease.CureDaysRemaining;
		// Days and date are shown only once research has begun and days remain. Otherwise the days
		// label is empty and the date reads "Unknown".
		bool known = cure > 0f && days > 0;
		if (StatusDays != null)
		{
			StatusDays.text = known ? CLocalisationManager.GetText("IG_Days_Until_Completion_Days_Only").Replace("%days", days.ToString()) : "";
		}
		if (CureETADate != null)
		{
			// The date is computed in every case but used only when known. It is written
			// day-month-year without zero padding, so the fifth of March gives "5-3-" and then the
			// year.
			DateTime date = CGameManager.currentGameDate.AddDays(days);
			CureETADate.text = known ? date.Day + "-" + date.Month + "-" + date.Year : CLocalisationManager.GetText("Unknown");
		}
		if (StatusCureBar != null)
		{
			StatusCureBar.value = cure;
		}
		if (StatusCureFlask != null)
		{
			StatusCureFlask.fillAmount = cure;
		}
	}

	/// <summary>The three countries doing the most cure research, best first.</summary>
	public void SetKeyResearchers(Disease disease)
	{
		if (keyResearchersValue == null)
		{
			return;
		}
		// Countries without a local disease, or with no research, are left out.
		List<LocalDisease> research = new List<LocalDisease>();
		foreach (Country country in World.instance.countries)
		{
			LocalDisease local = country.GetLocalDisease(disease);
			if (local != null && local.localCureResearch > 0f)
			{
				research.Add(local);
			}
		}
		// Sorted highest research first. With only two researching countries two names are shown,
		// and with none the localised "None" appears.
		research.Sort((LocalDisease a, LocalDisease b) => b.localCureResearch.CompareTo(a.localCureResearch));
		List<string> names = new List<string>();
		for (int i = 0; i < research.Count && i < 3; i++)
		{
			names.Add(CLocalisationManager.GetText(research[i].country.name));
		}
		keyResearchersValue.text = names.Count > 0 ? string.Join(", ", names.ToArray()) : CLocalisationManager.GetText("None");
	}

	/// <summary>How much of the world's effort goes into the cure.</summary>
	public void SetResearchPriority(Disease disease)
	{
		if (researchPriorityValue != null)
		{
			// Clamped to 0..1 and rounded, so a priority of 0.423 shows "42%".
			researchPriorityValue.text = Mathf.RoundToInt(Mathf.Clamp01(disease.globalPriority) * 100f) + "%";
		}
	}

	public void SetBorderStatus(int borderOpen, int borderClosed, int airportOpen, int airportClosed, int portOpen, int portClosed)
	{
		SetText(borderOpenValue, borderOpen.ToString());
		SetText(borderClosedValue, borderClosed.ToString());
		SetText(airportOpenValue, airportOpen.ToString());
		SetText(airportClosedValue, airportClosed.ToString());
		SetText(portOpenValue, portOpen.ToString());
		SetText(portClosedValue, portClosed.ToString());
	}

	/// <summary>
	/// The world totals. The fourth figure is zombies (the recovered in cure games); its caption is
	/// replaced when fourthTitle is given.
	/// </summary>
	public void SetWorldStats(long healthy, long infected, long dead, long fourth, string fourthTitle)
	{
		SetText(statsHealthyValue, FormatPopulation(healthy));
		SetText(statsInfectedValue, FormatPopulation(infected));
		SetText(statsDeadValue, FormatPopulation(dead));
		SetText(statsZombieValue, FormatPopulation(fourth));
		if (fourthTitle != null)
		{
			SetText(statsZombieTitle, CLocalisationManager.GetText(fourthTitle));
		}
	}

	/// <summary>Sorts the countries into uninfected, infected (most healthy first) and dead for the local disease.</summary>
	public virtual void SetCountryList()
	{
		Disease disease = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
		if (disease == null || World.instance == null)
		{
			return;
		}
		List<Country> uninfected = new List<Country>();
		List<Country> infected = new List<Country>();
		List<Country> dead = new List<Country>();
		foreach (Country country in World.instance.countries)
		{
			LocalDisease local = country.GetLocalDisease(disease);
			// Infection is checked first, so an infected country lands in the middle column even
			// if no healthy people remain. A country lands in the dead column only when it has
			// neither infected nor healthy people.
			if (local != null && local.infectedPopulation > 0)
			{
				infected.Add(country);
			}
			else if (country.totalHealthy > 0)
			{
				uninfected.Add(country);
			}
			else
			{
				dead.Add(country);
			}
		}
		// Only the infected column is sorted, by healthyPercent from highest down. The other two
		// columns keep the world's country order.
		infected.Sort((Country a, Country b) => b.healthyPercent.CompareTo(a.healthyPercent));
		SetWorldStatus(uninfected, infected, dead, 1);
	}

	/// <summary>
	/// Fills the country rows: row i shows the i-th country of each column (or nothing); rows
	/// beyond the longest column are hidden. highlightColumn marks the column to stress.
	/// </summary>
	public void SetWorldStatus(List<Country> firstColumn, List<Country> secondColumn, List<Country> thirdColumn, int highlightColumn)
	{
		// The row count is that of the longest column: columns of 5, 12 and 3 countries give 12
		// rows.
		int rows = Mathf.Max(firstColumn.Count, Mathf.Max(secondColumn.Count, thirdColumn.Count));
		if (statusTemplate != null && StatusGrid != null)
		{
			UIPanel panel = StatusContents != null ? StatusContents.GetComponent<UIPanel>() : null;
			// The pool only grows. Rows are instantiated once and reused, and without a template
			// or grid no rows are created, so only existing rows are filled.
			while (mStatusBuffer.Count < rows)
			{
				StatusLabel row = UnityEngine.Object.Instantiate<StatusLabel>(statusTemplate);
				row.transform.parent = StatusGrid.transform;
				row.transform.localScale = Vector3.one;
				// Each new row's cursor anchors point at the StatusContents panel, or at null when
				// there is none.
				for (int i = 0; i < row.cursorAnchors.Length; i++)
				{
					row.cursorAnchors[i].panel = panel;
				}
				mStatusBuffer.Add(row);
			}
		}
		Vector3 position = Vector3.zero;
		for (int i = 0; i < mStatusBuffer.Count; i++)
		{
			StatusLabel row = mStatusBuffer[i];
			row.gameObject.SetActive(i < rows);
			if (i >= rows)
			{
				continue;
			}
			// Missing entries in a shorter column are passed as null. The fourth argument
			// alternates true and false by row index.
			row.SetCountries(i < firstColumn.Count ? firstColumn[i] : null, i < secondColumn.Count ? secondColumn[i] : null, i < thirdColumn.Count ? thirdColumn[i] : null, i % 2 == 0, true, highlightColumn);
			// Rows are placed 34 units apart going down, so row 3 sits at y = -102.
			// StatusGrid.Reposition below may lay them out again.
			position.y = i * -34;
			row.transform.localPosition = position;
		}
		if (StatusScroll != null)
		{
			// The scrollbar is updated after the rows change so it matches the new list length.
			StatusScroll.ForceUpdate();
		}
		if (StatusGrid != null)
		{
			StatusGrid.Reposition();
		}
		Accessibility.AccessibilityMgr.OnCountryListReady(this);
	}

	/// <summary>Shows the minimap trait of the map toggle that changed.</summary>
	protected void FilterAdditional()
	{
		if (MiniMapController.instance == null)
		{
			return;
		}
		// UIToggle.current is the toggle whose change fired. If it is mapped, only its trait
		// changes; otherwise every mapped toggle's state is applied again.
		UIToggle changed = UIToggle.current;
		MiniMapController.Trait trait;
		if (changed != null && mFilterMap.TryGetValue(changed, out trait))
		{
			MiniMapController.instance.SetTraitFilter(trait, changed.value);
			return;
		}
		foreach (KeyValuePair<UIToggle, MiniMapController.Trait> filter in mFilterMap)
		{
			MiniMapController.instance.SetTraitFilter(filter.Value, filter.Key.value);
		}
	}

	public virtual void OpenGraphScreen(CActionManager.ActionType actionType)
	{
		// Only the START action opens the graph; other action types are ignored.
		if (actionType == CActionManager.ActionType.START)
		{
			GraphExpandClick();
		}
	}

	public virtual void GraphExpandClick()
	{
		CUIManager.instance.OpenGraphScreen("Population");
	}

	/// <summary>A population as it is shown: thousands grouped, e.g. 1,234,567.</summary>
	public string FormatPopulation(long population)
	{
		// "N0" groups by the current culture, so the separator can differ from a comma.
		return population.ToString("N0");
	}

	private static void SetText(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}

	private void GoBack(CActionManager.ActionType type)
	{
		// As with OpenGraphScreen, only the START action goes back.
		if (type == CActionManager.ActionType.START)
		{
			// Through the screen's button back, where the scene has one: Back to the world (21D) waits for its click.
			CUIManager.instance.GoBack(this);
		}
	}
}
