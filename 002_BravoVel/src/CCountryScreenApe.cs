/*
 * Adds an ape view beside the human view of a country screen, with its own pie chart, population
 * label and healthy, infected and dead stats. currentTab holds which of humanAndApeToggle is
 * active, and every toggle change runs ToggleTab, which shows one set of widgets and hides the
 * other. Refresh turns the ape UI on only once the local disease's apeEscapeFlag is above zero.
 * Hiding it returns the chart area to the human view. For Mission actions, OpenGraphScreen cycles
 * the tabs after apes have escaped and otherwise defers to the base screen.
 */
using UnityEngine;

public class CCountryScreenApe : CCountryScreen {
	public PieChart		apePieChart;
	public UILabel		apeChartPopulation;
	public UILabel		apeStatsDeadValue;
	public UILabel		apeStatsInfectedValue;
	public UILabel		apeStatsHealthyValue;
	public UIToggle[] 	humanAndApeToggle;
	/// <summary>
	/// Index into humanAndApeToggle of the shown tab, where 0 is the human view and 1 the ape view
	/// in ToggleTab; it is kept while the screen is inactive so SetActive can restore it.
	/// </summary>
	private int			currentTab = 0;

	public GameObject							apeStatsParent;
	/// <summary>
	/// Cached state that lets SetApeUIVisible skip widget changes when nothing differs.
	/// </summary>
	protected bool								apeUIVisible = false;
	public GameObject[]							humanAndApeStats;
	public GameObject							apeToggleParent;
	public GameObject							graphGlyphEarly;
	public GameObject							graphGlyphHumanApe;

	public override void Initialise() {
		base.Initialise ();
		foreach (var toggle in humanAndApeToggle) {
			// Because each toggle's change calls ToggleTab, setting any toggle's value in this
			// class also switches the visible widgets.
			EventDelegate.Set (toggle.onChange, new EventDelegate.Callback(ToggleTab));
		}
	}

	public override void Setup() {
		base.Setup();

		// Set initial UI settings.
		SetApeUIVisible(false, true);
	}

	public override void SetActive(bool b) {
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);

		// Ensure that the correct tab is displayed.
		if (b == true) {
			// ToggleTab is also called directly, so the tab is redrawn even when the toggle's
			// value did not change and fired no event.
			humanAndApeToggle[currentTab].value = true;
			ToggleTab();
		}
	}

	public override void OpenGraphScreen(CActionManager.ActionType actionType) {

		if (actionType != CActionManager.ActionType.Mission) {
			return;
		}

		// Get the current Ape Disease.
		CNetworkManager network = CNetworkManager.network;
		Disease apeDisease = network.LocalPlayerInfo.disease;
		
		// Only show second tab if escaped.
		if (apeDisease.apeEscapeFlag <= 0) {
			base.OpenGraphScreen(actionType);
		}
		else {
			// With two toggles this alternates 0, 1, 0.
			currentTab++;
			if (currentTab >= humanAndApeToggle.Length) {
				currentTab = 0;
			}
			humanAndApeToggle [currentTab].value = true;
			ToggleTab ();
		}
	}

	public void SetApeUIVisible(bool b, bool force = false) {

		if (b != apeUIVisible || force) {

			apeUIVisible = b;
			graphGlyphHumanApe.SetActive (b);
			graphGlyphEarly.SetActive (!b);

			// Only hiding resets the chart area; when showing, the widgets are left for ToggleTab
			// to pick.
			if (b == false) {
				apePieChart.gameObject.SetActive(false);
				apeChartPopulation.gameObject.SetActive(false);
				chartPopulation.gameObject.SetActive(true);
				Chart.gameObject.SetActive(true);
			}

			// This is the only reference here that is null-checked before use.
			if (apeToggleParent != null) {
				NGUITools.SetActive(apeToggleParent, b);
			}

			apeStatsParent.gameObject.SetActive(b);
		}
	}

	public override void Refresh() {
		// Escaped apes.
		SetApeUIVisible(mpLocalDisease.disease.apeEscapeFlag > 0);
		base.Refresh();
	}

		
	public override void SetStats() {
		base.SetStats ();
		apeStatsHealthyValue.text	= FormatPopulation (mpLocalDisease.apeHealthyPopulation);
		apeStatsInfectedValue.text	= FormatPopulation (mpLocalDisease.apeInfectedPopulation);
		apeStatsDeadValue.text		= FormatPopulation (mpLocalDisease.apeDeadPopulation);
	}

	public override void SetChart() {
		base.SetChart ();
		// Slots hold healthy, infected and dead in that order; the fourth stays zero.
		float[] factors = new float[4];
		factors[0] = mpLocalDisease.apeHealthyPopulation;
		factors[1] = mpLocalDisease.apeInfectedPopulation;
		factors[2] = mpLocalDisease.apeDeadPopulation;
		apePieChart.SetFactors(factors);
		// Example: 100 healthy, 20 infected and 5 dead show "125", written with ToString rather
		// than FormatPopulation.
		float totalPop = mpLocalDisease.apeHealthyPopulation + mpLocalDisease.apeInfectedPopulation + mpLocalDisease.apeDeadPopulation;

		apeChartPopulation.text = totalPop.ToString();
	}

	public void HumanTab() {
		humanAndApeToggle [0].value = true;
	}

	public void ApeTab() {
		humanAndApeToggle [1].value = true;
	}

	private void SetHumanApeToggle(CActionManager.ActionType type) {
		CNetworkManager network = CNetworkManager.network;
		Disease apeDisease = network.LocalPlayerInfo.disease;

		if (type != CActionManager.ActionType.Mission) {
			return;
		}

		// Only after apes escape does a Mission action flip to the other of the first two tabs.
		if (apeDisease.apeEscapeFlag > 0) {
			if (humanAndApeToggle [1].value == true) {
				HumanTab ();
			} else {
				ApeTab ();
			}
		}
	}
	
	public void PreviousTab(CActionManager.ActionType actionType) {
		if (actionType == CActionManager.ActionType.Mission) {
			// Wraps backwards, so from 0 it goes to the last toggle; setting value fires onChange
			// and so ToggleTab.
			currentTab--;
			if (currentTab < 0) {
				currentTab = humanAndApeToggle.Length - 1;
			}
			humanAndApeToggle[currentTab].value = true;	
		}
	}
	
	public void NextTab(CActionManager.ActionType actionType) {
		if (actionType == CActionManager.ActionType.Mission) {
			currentTab++;
			if (currentTab >= humanAndApeToggle.Length) {
				currentTab = 0;
			}
			humanAndApeToggle [currentTab].value = true;
		}
	}
	public void ToggleTab() {
		// When a toggle is current, its object name picks the tab, and any unmatched name falls
		// back to 0; otherwise the stored currentTab is used.
		if (UIToggle.current != null) {
			switch(UIToggle.current.name)
			{
				case "Button_Graph_Toggle_Infected":
				currentTab = 0;
				break;
				case "Button_Graph_Toggle_Apes":
				currentTab = 1;
				break;
				default:
				currentTab = 0;
				break;
			}		
		}
		// Values other than 0 and 1 leave every widget as it was.
		switch(currentTab)
		{
			case 0:
			apePieChart.gameObject.SetActive(false);
			Chart.gameObject.SetActive (true);
			chartPopulation.gameObject.SetActive (true);
			apeChartPopulation.gameObject.SetActive (false);
			humanAndApeStats [0].SetActive (true);
			humanAndApeStats [1].SetActive (false);
			break;
			case 1:
			apePieChart.gameObject.SetActive(true);
			Chart.gameObject.SetActive (false);
			chartPopulation.gameObject.SetActive (false);
			apeChartPopulation.gameObject.SetActive (true);
			humanAndApeStats [0].SetActive (false);
			humanAndApeStats [1].SetActive (true);
			break;
		}
	}

}
