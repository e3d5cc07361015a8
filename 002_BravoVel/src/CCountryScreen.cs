using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The figures of one country for one disease: title, population chart, healthy, infected, dead
/// and zombie counts, borders and the government actions taken. The figures follow the days while
/// the screen is open; the previous and next buttons step through the world's countries.
/// </summary>
public class CCountryScreen : IGameScreen
{
	[Header("Country")]
	public UILabel TitleText;
	public UILabel TagText;
	public PieChart Chart;
	public UILabel chartPopulation;
	public UILabel statsHealthyValue;
	public UILabel statsInfectedValue;
	public UILabel statsDeadValue;
	public GameObject statsZombieObject;
	public UILabel statsZombieValue;
	public UILabel cureFunding;
	public UILabel cureRank;
	public List<CountryBorder> mpBorders = new List<CountryBorder>();

	/// <summary>Holds one row per government action taken in the country (children beyond are hidden).</summary>
	public GameObject actionsParent;

	[Header("Buttons")]
	public UIButton buttonCountryPrev;
	public UIButton buttonCountryNext;
	public UIButton buttonGraph;
	public UIButton buttonCureGraph;
	public UIButton buttonMap;

	protected Country mpCountry;
	protected LocalDisease mpLocalDisease;
	private Disease mDisease;
	private int mShownTurn = -1;

	public Country Country
	{
		get { return mpCountry; }
	}

	public LocalDisease LocalDisease
	{
		get { return mpLocalDisease; }
	}

	public override void Initialise()
	{
		base.Initialise();
		if (buttonCountryPrev != null)
		{
			EventDelegate.Add(buttonCountryPrev.onClick, PreviousCountry);
		}
		if (buttonCountryNext != null)
		{
			EventDelegate.Add(buttonCountryNext.onClick, NextCountry);
		}
		if (buttonGraph != null)
		{
			EventDelegate.Add(buttonGraph.onClick, ClickGraph);
		}
		if (buttonCureGraph != null)
		{
			EventDelegate.Add(buttonCureGraph.onClick, ClickGraph);
		}
		if (buttonMap != null)
		{
			EventDelegate.Add(buttonMap.onClick, GoBack);
		}
		CActionManager.instance.AddListener("INPUT_CONTINUE", OpenGraphScreen, gameObject);
		CActionManager.instance.AddListener("INPUT_EXIT", GoBack, gameObject, -2);
		CActionManager.instance.AddListener("INPUT_GOBACK", GoBack, gameObject, -2);
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (b && mpCountry != null)
		{
			Refresh();
		}
	}

	/// <summary>Shows the country as the disease sees it.</summary>
	public void SetCountry(Country country, Disease disease)
	{
		mpCountry = country;
		mDisease = disease;
		mpLocalDisease = country != null && disease != null ? country.GetLocalDisease(disease) : null;
		Accessibility.AccessibilityMgr.OnCountryPanelChanged(this, country, disease);
		Refresh();
	}

	private void Update()
	{
		if (World.instance != null && World.instance.DiseaseTurn != mShownTurn && mpCountry != null)
		{
			Refresh();
		}
	}

	public override void Refresh()
	{
		if (mpCountry == null || mpLocalDisease == null)
		{
			return;
		}
		mShownTurn = World.instance != null ? World.instance.DiseaseTurn : -1;
		SetCountryTitle();
		SetStats();
		SetChart();
		SetActions();
		foreach (CountryBorder border in mpBorders)
		{
			if (border != null)
			{
				border.Country = mpCountry;
			}
		}
		base.Refresh();
	}

	public virtual void SetCountryTitle()
	{
		if (TitleText != null)
		{
			TitleText.text = CLocalisationManager.GetText(mpCountry.name) ?? "";
		}
		if (TagText != null)
		{
			TagText.text = Country.CheckUsesContinentTag(mpCountry.id) ? CLocalisationManager.GetText(Country.GetContinentTag(mpCountry.continentType)) : "";
		}
	}

	public virtual void SetStats()
	{
		statsHealthyValue.text = FormatPopulation(mpCountry.totalHealthy);
		statsInfectedValue.text = FormatPopulation(mpLocalDisease.infectedPopulation);
		statsDeadValue.text = FormatPopulation(mpCountry.totalDead);
		long zombies = mpCountry.totalZombie;
		if (statsZombieObject != null)
		{
			statsZombieObject.SetActive(zombies > 0);
		}
		if (statsZombieValue != null)
		{
			statsZombieValue.text = FormatPopulation(zombies);
		}
		// Funding is the share of the medical budget put to the cure; the rank counts the countries researching more, 1 the most.
		if (cureFunding != null)
		{
			cureFunding.text = Mathf.RoundToInt(mpLocalDisease.cureResearchAllocation * 100f) + "%";
		}
		if (cureRank != null && World.instance != null)
		{
			cureRank.text = (World.instance.countries.FindAll(c => c.GetLocalDisease(mDisease).localCureResearch > mpLocalDisease.localCureResearch).Count + 1).ToString();
		}
	}

	/// <summary>The chart slices are healthy, infected, dead and zombies.</summary>
	public virtual void SetChart()
	{
		if (Chart != null)
		{
			Chart.SetFactors(new float[] { mpCountry.totalHealthy, mpLocalDisease.infectedPopulation, mpCountry.totalDead, mpCountry.totalZombie });
		}
		if (chartPopulation != null)
		{
			chartPopulation.text = mpCountry.originalPopulation.ToString();
		}
	}

	/// <summary>One row per government action taken, named by its localised title.</summary>
	private void SetActions()
	{
		if (actionsParent == null)
		{
			return;
		}
		Transform rows = actionsParent.transform;
		for (int i = 0; i < rows.childCount; i++)
		{
			Transform row = rows.GetChild(i);
			bool shown = i < mpCountry.actionsTaken.Count;
			row.gameObject.SetActive(shown);
			UILabel label = shown ? row.GetComponentInChildren<UILabel>(true) : null;
			if (label != null)
			{
				label.text = CLocalisationManager.GetText(mpCountry.actionsTaken[i]);
			}
		}
	}

	/// <summary>A population as it is shown: thousands grouped, e.g. 1,234,567.</summary>
	public string FormatPopulation(long population)
	{
		return population.ToString("N0");
	}

	/// <summary>Shows or hides the country's graph page.</summary>
	public virtual void OpenGraphScreen(CActionManager.ActionType actionType)
	{
		if (actionType != CActionManager.ActionType.START)
		{
			return;
		}
		IGameSubScreen graph = subScreens.Find((IGameSubScreen s) => s is CCountryGraphSubScreen);
		if (graph == null)
		{
			return;
		}
		if (GetActiveSubScreen(graph.category) == graph)
		{
			HideSubScreen(graph.category);
		}
		else
		{
			SetActiveSubScreen(graph);
		}
	}

	private void ClickGraph()
	{
		OpenGraphScreen(CActionManager.ActionType.START);
	}

	private void PreviousCountry()
	{
		StepCountry(-1);
	}

	private void NextCountry()
	{
		StepCountry(1);
	}

	/// <summary>The neighbouring country in the world's list, wrapping at the ends.</summary>
	private void StepCountry(int step)
	{
		if (World.instance == null || mpCountry == null || mDisease == null)
		{
			return;
		}
		List<Country> countries = World.instance.countries;
		int index = countries.IndexOf(mpCountry);
		if (countries.Count == 0 || index < 0)
		{
			return;
		}
		Country next = countries[(index + step + countries.Count) % countries.Count];
		if (WorldMapController.instance != null && CInterfaceManager.instance != null)
		{
			WorldMapController.instance.SetSelectedCountry(CInterfaceManager.instance.GetCountryView(next.id));
		}
		SetCountry(next, mDisease);
	}

	private void GoBack(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START)
		{
			GoBack();
		}
	}

	private void GoBack()
	{
		// Through the screen's button back, where the scene has one: Back to the world (18F) waits for its click.
		CUIManager.instance.GoBack(this);
	}
}
