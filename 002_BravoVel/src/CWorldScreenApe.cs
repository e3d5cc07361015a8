/*
 * Adds an ape-population view to the world screen, which the player reaches through toggles or the
 * graph input once the local disease's apeEscapeFlag is above zero. Tab 0 shows the inherited
 * human chart, country container and stats, and tab 1 swaps in the ape pie chart, the ape total
 * and a separate grid of status rows. The ape rows are instantiated once, one per world country,
 * the first time the screen is activated while World.instance exists. Refresh then sorts countries
 * into healthy, infected and dead columns and lays those rows out, while SetApeUIVisible hides the
 * ape toggles and restores the human view until apes have escaped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CWorldScreenApe : CWorldScreen
{
  public PieChart humanPieChart;
  public GameObject humanCountryContainer;
  public PieChart apePieChart;
  /// <summary>
  /// Element 0 selects the human tab and element 1 the ape tab, because the switch in ToggleTab
  /// handles only ids 0 and 1.
  /// </summary>
  public UIToggle[] humanAndApeToggle;
  /// <summary>
  /// Index into humanAndApeToggle of the tab on show. OpenGraphScreen cycles it, and SetActive uses
  /// it to restore the selection.
  /// </summary>
  public int currentTab;
  public UILabel apeChartTotal;
  public GameObject apeCountryContainer;
  /// <summary>
  /// Pool of ape status rows, created lazily in SetActive with one row per country at that moment.
  /// SetWorldApeStatus reuses them on every refresh and hides the rows it doesn't need.
  /// </summary>
  private List<StatusLabel> apeStatusBuffer;
  public GameObject apeStatusContents;
  public UIScrollBar apeStatusScroll;
  public UIGrid apeStatusGrid;
  public UILabel apeStatsDeadValue;
  public UILabel apeStatsInfectedValue;
  public UILabel apeStatsHealthyValue;
  public GameObject apeToggleParent;
  /// <summary>
  /// Index 0 is the human stats panel and index 1 the ape panel. The same layout holds for
  /// humanAndApeCountryStateIcons.
  /// </summary>
  public GameObject[] humanAndApeStats;
  public GameObject[] humanAndApeCountryStateIcons;
  public GameObject graphGlyphEarly;
  public GameObject graphGlyphHumanApe;
  /// <summary>
  /// Last value applied by SetApeUIVisible, so repeated Refresh calls only touch the GameObjects
  /// when the flag actually changes.
  /// </summary>
  private bool apeUIVisible;

  public override void Initialise()
  {
    base.Initialise();
    for (int index = 0; index < this.humanAndApeToggle.Length; ++index)
    {
      // A for-loop variable is shared by every iteration, so without this copy every callback
      // would see the final index, which equals Length, instead of its own tab id.
      int id = index;
      // EventDelegate.Set replaces the toggle's existing onChange handlers rather than appending
      // to them.
      EventDelegate.Set(this.humanAndApeToggle[index].onChange, new EventDelegate.Callback(() => this.ToggleTab(id)));
    }
  }

  public override void Setup()
  {
    base.Setup();
    // force is needed because apeUIVisible starts false, so without it the call would return early
    // and the human layout would never be applied.
    this.SetApeUIVisible(false, true);
    this.ToggleTab(0);
  }

  public override void SetActive(bool b)
  {
    Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
    if (World.instance != null)
    {
      // The ape list scrolls back to the top on every activation and deactivation.
      this.apeStatusScroll.value = 0.0f;
      // Rows are built only once, so the country count at the first activation fixes the number of
      // pooled rows.
      if (this.apeStatusBuffer == null)
      {
        this.apeStatusBuffer = new List<StatusLabel>();
        Transform gridTransform = this.apeStatusGrid.transform;
        // Each ape row's cursor anchors are bound to the panel of the inherited StatusContents,
        // not to a panel found on the ape grid.
        UIPanel statusPanel = this.StatusContents.GetComponent<UIPanel>();
        for (int index = 0; index < World.instance.countries.Count; ++index)
        {
          // Rows come from the same statusTemplate that the inherited human list uses.
          StatusLabel statusLabel = UnityEngine.Object.Instantiate<StatusLabel>(this.statusTemplate);
          statusLabel.transform.parent = gridTransform;
          statusLabel.transform.localScale = Vector3.one;
          statusLabel.transform.localPosition = Vector3.zero;
          for (int anchorIndex = 0; anchorIndex < statusLabel.cursorAnchors.Length; ++anchorIndex)
            statusLabel.cursorAnchors[anchorIndex].panel = statusPanel;
          this.apeStatusBuffer.Add(statusLabel);
        }
      }
    }
    base.SetActive(b);
    if (!b)
      return;
    // After the base activation, the toggle of the remembered tab is switched on again so that the
    // selection shown matches currentTab.
    this.humanAndApeToggle[this.currentTab].value = true;
  }

  public override void OpenGraphScreen(CActionManager.ActionType actionType)
  {
    if (actionType != CActionManager.ActionType.PRESSED)
      return;
    // Until apes have escaped, the graph input keeps its base behaviour. After that it cycles the
    // tabs, so with two toggles currentTab goes 0, 1, 0 and so on.
    if (CNetworkManager.network.LocalPlayerInfo.disease.apeEscapeFlag <= 0)
    {
      base.OpenGraphScreen(actionType);
      return;
    }
    ++this.currentTab;
    if (this.currentTab >= this.humanAndApeToggle.Length)
      this.currentTab = 0;
    this.humanAndApeToggle[this.currentTab].value = true;
  }

  public void ToggleTab(int id)
  {
    // A toggle change fires onChange on the toggle being switched off as well. Returning here
    // means only the toggle being switched on drives the layout.
    if (UIToggle.current != null && !UIToggle.current.value)
      return;
    this.currentTab = id;
    switch (this.currentTab)
    {
      case 0:
        this.Chart = this.humanPieChart;
        this.apePieChart.gameObject.SetActive(false);
        this.humanPieChart.gameObject.SetActive(true);
        this.ChartTotal.gameObject.SetActive(true);
        this.apeChartTotal.gameObject.SetActive(false);
        this.humanCountryContainer.gameObject.SetActive(true);
        this.apeCountryContainer.gameObject.SetActive(false);
        this.humanAndApeStats[0].SetActive(true);
        this.humanAndApeStats[1].SetActive(false);
        this.humanAndApeCountryStateIcons[0].SetActive(true);
        this.humanAndApeCountryStateIcons[1].SetActive(false);
        // The list that has just been shown is forced to recompute its scroll bar and grid
        // positions after being activated.
        this.StatusScroll.ForceUpdate();
        this.StatusGrid.Reposition();
        break;
      case 1:
        this.Chart = this.apePieChart;
        this.apePieChart.gameObject.SetActive(true);
        this.humanPieChart.gameObject.SetActive(false);
        this.ChartTotal.gameObject.SetActive(false);
        this.apeChartTotal.gameObject.SetActive(true);
        this.humanCountryContainer.gameObject.SetActive(false);
        this.apeCountryContainer.gameObject.SetActive(true);
        this.humanAndApeStats[0].SetActive(false);
        this.humanAndApeStats[1].SetActive(true);
        this.humanAndApeCountryStateIcons[0].SetActive(false);
        this.humanAndApeCountryStateIcons[1].SetActive(true);
        this.apeStatusScroll.ForceUpdate();
        this.apeStatusGrid.Reposition();
        break;
    }
    // The minimap filters are only refreshed while this screen's GameObject is active, which skips
    // them during Setup on an inactive screen.
    if (!this.gameObject.activeSelf)
      return;
    MiniMapController.instance.RefreshFilters();
  }

  public void SetApeUIVisible(bool visible, bool force = false)
  {
    // The method runs only when the visibility changes or force is set. Otherwise repeated calls
    // with the same value do nothing.
    if (!((this.apeUIVisible != visible) | force))
      return;
    this.apeUIVisible = visible;
    this.graphGlyphHumanApe.SetActive(visible);
    this.graphGlyphEarly.SetActive(!visible);
    // Hiding the ape UI switches back to the human chart, total and country container. It does not
    // change currentTab or the stats and icon panels.
    if (!visible)
    {
      this.apePieChart.gameObject.SetActive(false);
      this.apeChartTotal.gameObject.SetActive(false);
      this.humanPieChart.gameObject.SetActive(true);
      this.ChartTotal.gameObject.SetActive(true);
      NGUITools.SetActive(this.humanCountryContainer, true);
      NGUITools.SetActive(this.apeCountryContainer, false);
    }
    NGUITools.SetActive(this.apeToggleParent, visible);
  }

  public override void Refresh()
  {
    base.Refresh();
    Disease disease = CNetworkManager.network.LocalPlayerInfo.disease;
    // This is called on every refresh, but SetApeUIVisible acts only when the flag crosses zero.
    this.SetApeUIVisible(disease.apeEscapeFlag > 0);
    long totalApePopulation = World.instance.apeTotalPopulation;
    long currentTotalInfectedApes = disease.GetCurrentTotalInfectedApes();
    long currentTotalDeadApes = disease.GetCurrentTotalDeadApes();
    // Healthy apes are whatever is left of the world total. For example, a total of 1000 with 200
    // infected and 50 dead gives 750 healthy.
    long apeHealthy = totalApePopulation - (currentTotalInfectedApes + currentTotalDeadApes);
    this.SetApeStats(apeHealthy, currentTotalInfectedApes, currentTotalDeadApes);
    List<Country> healthyCountries = new List<Country>();
    List<Country> infectedCountries = new List<Country>();
    List<Country> deadCountries = new List<Country>();
    List<Country> countries = World.instance.countries;
    int count = countries.Count;
    for (int index = 0; index < count; ++index)
    {
      // A country goes in the infected column if it has infected apes, otherwise healthy if it has
      // healthy apes, otherwise dead. A country with no local disease yet goes in the dead
      // column.
      LocalDisease localDisease = countries[index].GetLocalDisease(disease);
      if (localDisease != null && localDisease.apeInfectedPopulation > 0L)
        infectedCountries.Add(countries[index]);
      else if (localDisease != null && localDisease.apeHealthyPopulation > 0L)
        healthyCountries.Add(countries[index]);
      else
        deadCountries.Add(countries[index]);
    }
    this.SetWorldApeStatus(healthyCountries, infectedCountries, deadCountries);
  }

  public override void GraphExpandClick() => CUIManager.instance.OpenGraphScreen("Population");

  public override void SetChart(Disease disease)
  {
    // The base fills the human chart first. The ape chart then gets three factors in the order
    // healthy, infected and dead, taken from the disease totals.
    base.SetChart(disease);
    this.apePieChart.SetFactors(new float[3]
    {
      disease.apeTotalHealthy,
      disease.apeTotalInfected,
      disease.apeTotalDead
    });
    this.apeChartTotal.text = World.instance.apeTotalPopulation.ToString();
  }

  public void SetApeStats(
    long wildApeGlobal,
    long intelligentApeGlobal,
    long deadApeGlobal)
  {
    this.apeStatsHealthyValue.text = wildApeGlobal.ToString();
    this.apeStatsInfectedValue.text = intelligentApeGlobal.ToString();
    this.apeStatsDeadValue.text = deadApeGlobal.ToString();
  }

  public void SetWorldApeStatus(
    List<Country> healthyCountries,
    List<Country> infectedCountries,
    List<Country> deadCountries)
  {
    // The row count is the length of the longest column. For example, with 5 healthy, 8 infected
    // and 2 dead there are 8 rows: rows 5 to 7 get a null healthy country and rows 2 to 7 a null
    // dead country.
    int rowCount = healthyCountries.Count;
    if (infectedCountries.Count > rowCount)
      rowCount = infectedCountries.Count;
    if (deadCountries.Count > rowCount)
      rowCount = deadCountries.Count;
    int count = this.apeStatusBuffer.Count;
    Vector3 rowPosition = Vector3.zero;
    for (int index = 0; index < count; ++index)
    {
      StatusLabel statusLabel = this.apeStatusBuffer[index];
      // Pooled rows beyond rowCount are hidden, not destroyed, so a later refresh with more
      // countries per column can show them again.
      if (index >= rowCount)
      {
        statusLabel.gameObject.SetActive(false);
      }
      else
      {
        statusLabel.gameObject.SetActive(true);
        Country healthyCountry = index < healthyCountries.Count ? healthyCountries[index] : null;
        Country infectedCountry = index < infectedCountries.Count ? infectedCountries[index] : null;
        Country deadCountry = index < deadCountries.Count ? deadCountries[index] : null;
        // index % 2 == 0 alternates a flag between rows, true for even rows.
        statusLabel.SetCountries(healthyCountry, infectedCountry, deadCountry, index % 2 == 0, true, 1);
        // Rows are placed by hand 34 units apart downwards, so row 3 sits at y = -102.
        rowPosition.y = index * -34;
        statusLabel.transform.localPosition = rowPosition;
      }
    }
    // The scroll bar is refreshed and the grid repositioned after the rows change, so their sizes
    // take in the number of active rows.
    this.apeStatusScroll.ForceUpdate();
    this.apeStatusGrid.Reposition();
  }
}
