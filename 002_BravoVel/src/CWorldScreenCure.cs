/*
 * Drives a world screen that shows border, airport and port counts, a four-slice population chart,
 * the stage of the vaccine with an ETA, and an authority gauge with its top loss reasons. Refresh
 * is the single entry point: it counts port and border states from the countries where the disease
 * has intel, then calls the chart, cure, researcher, priority, stats, country-list and authority
 * setters in turn. Five map toggles are registered in Initialise as minimap filters, each tied to
 * one trait. Every label is written from the current Disease state on each refresh, so these
 * setters hold no state of their own between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CWorldScreenCure : CWorldScreen
{
  public UILabel authorityHeader;
  public UILabelAutotranslate authorityReason;
  public UILabel[] reasonText;
  public UISprite authorityFill;
  public UISlider authorityBar;
  public UILabel authorityTotal;
  public GameObject reasonTitle;
  [Header("Map")]
  public UIToggle mapAuthority;
  public UIToggle mapCompliance;
  public UIToggle mapDeaths;
  public UIToggle mapInfected;
  public UIToggle mapResearch;

  public override void Initialise()
  {
    base.Initialise();
    // Placeholder text shown until the first SetAuthorityLoss call, with all reason labels blank
    // and the fill set to full.
    this.authorityReason.SetInitialText("No new disease discovered", true);
    for (int index = 0; index < this.reasonText.Length; ++index)
      this.reasonText[index].SetText("");
    this.authorityFill.fillAmount = 1f;
    // All five toggles share the FilterAdditional handler. The mFilterMap entries below tell it
    // which minimap trait each toggle controls.
    EventDelegate.Add(this.mapAuthority.onChange, new EventDelegate.Callback(this.FilterAdditional));
    EventDelegate.Add(this.mapCompliance.onChange, new EventDelegate.Callback(this.FilterAdditional));
    EventDelegate.Add(this.mapDeaths.onChange, new EventDelegate.Callback(this.FilterAdditional));
    EventDelegate.Add(this.mapInfected.onChange, new EventDelegate.Callback(this.FilterAdditional));
    EventDelegate.Add(this.mapResearch.onChange, new EventDelegate.Callback(this.FilterAdditional));
    this.mFilterMap.Add(this.mapAuthority, MiniMapController.Trait.LostAuthority);
    this.mFilterMap.Add(this.mapCompliance, MiniMapController.Trait.NonCompliance);
    this.mFilterMap.Add(this.mapInfected, MiniMapController.Trait.InfectedPop);
    this.mFilterMap.Add(this.mapDeaths, MiniMapController.Trait.DeadPop);
    this.mFilterMap.Add(this.mapResearch, MiniMapController.Trait.VaccineDev);
  }

  public override void Refresh()
  {
    // base.Refresh is not called. RefreshSubScreens and the counting below take its place for this
    // screen.
    this.RefreshSubScreens();
    Disease disease = CNetworkManager.network.LocalPlayerInfo.disease;
    List<Country> countries = World.instance.countries;
    int count = countries.Count;
    int borderOpen = 0;
    int airportOpen = 0;
    int portOpen = 0;
    int borderClosed = 0;
    int airportClosed = 0;
    int portClosed = 0;
    for (int index = 0; index < count; ++index)
    {
      Country country = countries[index];
      // Only countries where the disease has a local entry with hasIntel report their real
      // statuses. Every other country counts as open for border, airport and port even if it has
      // no airport or ports. For example, one intel country with a closed border, no airport and
      // open ports, plus two without intel, gives borderOpen 2, borderClosed 1, airportOpen 2 and
      // portOpen 3.
      if (country.GetLocalDisease(disease) != null && country.GetLocalDisease(disease).hasIntel)
      {
        if (country.borderStatus)
          ++borderOpen;
        else
          ++borderClosed;
        if (country.hasAirport)
        {
          if (country.airportStatus)
            ++airportOpen;
          else
            ++airportClosed;
        }
        if (country.hasPorts)
        {
          if (country.portStatus)
            ++portOpen;
          else
            ++portClosed;
        }
      }
      else
      {
        ++borderOpen;
        ++airportOpen;
        ++portOpen;
      }
    }
    this.SetBorderStatus(borderOpen, borderClosed, airportOpen, airportClosed, portOpen, portClosed);
    // The minimap filters are refreshed after the border counts, before the chart and status
    // setters run.
    MiniMapController.instance.RefreshFilters();
    this.SetChart(disease);
    this.SetCureStatus(disease);
    this.SetKeyResearchers(disease);
    this.SetResearchPriority(disease);
    long totalPopulation = World.instance.totalPopulation;
    long currentTotalInfected = disease.totalInfectedIntelGUI;
    long currentTotalKilled = disease.totalDeadIntelGUI;
    long currentTotalHealthy = disease.totalHealthyRecoveredIntelGUI;
    // Unaffected people are the world total minus infected, dead and recovered. For example, 7000
    // - (1000 + 500 + 200) = 5300. SetChart repeats the same sum.
    long healthy = totalPopulation - (currentTotalInfected + currentTotalKilled + currentTotalHealthy);
    this.SetWorldStats(healthy, currentTotalInfected, currentTotalKilled, currentTotalHealthy, null);
    this.mpTitle.text = CGameManager.GetWorldDefconText();
    this.SetCountryList();
    this.SetAuthorityLoss(disease);
  }

  public override void SetChart(Disease disease)
  {
    // The slice order is unaffected, infected, dead and recovered. Chart and ChartTotal are the
    // inherited human chart widgets.
    float[] factors = new float[4];
    long num1 = World.instance.totalPopulation;
    long currentTotalInfected = disease.totalInfectedIntelGUI;
    long currentTotalKilled = disease.totalDeadIntelGUI;
    long currentTotalHealthy = disease.totalHealthyRecoveredIntelGUI;
    long num2 = num1 - (currentTotalInfected + currentTotalKilled + currentTotalHealthy);
    factors[0] = num2;
    factors[1] = currentTotalInfected;
    factors[2] = currentTotalKilled;
    factors[3] = currentTotalHealthy;
    this.Chart.SetFactors(factors);
    this.ChartTotal.text = World.instance.totalPopulation.ToString();
  }

  public void SetAuthorityLoss(Disease disease)
  {
    // An authority of 0.5 or more reads High, 0.2 or less reads Low, and anything between reads
    // Medium. For example, 0.35 is Medium and 0.2 is Low.
    string localisedText = !(disease.authority >= 0.5) ? (!(disease.authority <= 0.2) ? CLocalisationManager.GetLocalisedText("Medium", (Dictionary<string, string>) null) : CLocalisationManager.GetLocalisedText("Low", (Dictionary<string, string>) null)) : CLocalisationManager.GetLocalisedText("High", (Dictionary<string, string>) null);
    // A negative weekly change gives the falling text and exactly zero gives the steady text. A
    // positive change leaves this part of the header empty.
    string text = disease.authorityWeekly >= 0.0f ? (disease.authorityWeekly != 0.0f ? "" : CLocalisationManager.GetText("IG_Cure_Authority_Steady", CLocalisationManager.ETextType.EAllText, null)) : CLocalisationManager.GetText("IG_Cure_Authority_Falling", CLocalisationManager.ETextType.EAllText, null);
    this.authorityHeader.text = CLocalisationManager.GetLocalisedText("IG_Cure_Authority_Header", new string[2]
    {
      localisedText,
      text
    });
    // The percentage is rounded and floored at zero. For example, 0.456 shows 46 and -0.1 shows 0.
    this.authorityTotal.text = CLocalisationManager.GetText("IG_Cure_Total_Authority", CLocalisationManager.ETextType.EAllText, null) + " " + Mathf.RoundToInt(Mathf.Max(0.0f, disease.authority * 100f));
    this.authorityFill.fillAmount = disease.authority;
    this.authorityBar.value = disease.authority;
    this.authorityReason.SetInitialText(disease.GetAuthorityLossTip(), true);
    // At most four reasons are requested, and the title is hidden when there are none.
    List<string> topAuthorityLossReasons = disease.GetTopAuthorityLossReasons(4);
    this.reasonTitle.SetActive(topAuthorityLossReasons.Count > 0);
    int index;
    // Reasons fill the labels in order until either list runs out. The second loop then blanks the
    // remaining labels so that reasons from an earlier refresh don't linger.
    for (index = 0; index < topAuthorityLossReasons.Count && index < this.reasonText.Length; ++index)
      this.reasonText[index].SetText(topAuthorityLossReasons[index]);
    for (; index < this.reasonText.Length; ++index)
      this.reasonText[index].SetText("");
  }

  public override void SetCureStatus(Disease disease)
  {
    // The default progress is cureCompletePercent clamped to 0..1. The analysis stages below
    // override it with their own values.
    float cureState = Mathf.Clamp01(disease.cureCompletePercent);
    // All four labels are cleared first, so any stage that doesn't set one shows it blank.
    this.StatusDays.text = "";
    this.cureETATitle.text = "";
    this.CureETADate.text = "";
    this.StatusPercent.text = "";
    // A nanovirus disease and an ordinary one walk the same vaccine stages but show different
    // label texts.
    if (disease.isNanovirus)
    {
      switch (disease.vaccineStage)
      {
        case Disease.EVaccineProgressStage.VACCINE_NONE:
          this.StatusValue.text = CLocalisationManager.GetText("No vaccine in progress", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE:
          // While analysing, the bar shows vaccineKnowledge clamped to 0..1, not cure progress.
          // Once analysis is full it is pinned at 1.
          cureState = Mathf.Clamp01(disease.vaccineKnowledge);
          this.StatusValue.text = CLocalisationManager.GetText("Analysing", CLocalisationManager.ETextType.EAllText, null);
          this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Analysing", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE_FULL:
          cureState = 1f;
          this.StatusValue.text = CLocalisationManager.GetText("Analysed", CLocalisationManager.ETextType.EAllText, null);
          this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Analysed", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT:
        // Development and manufacture share one label, and the finished text appears once
        // cureCompletePerc reaches 1.
        case Disease.EVaccineProgressStage.VACCINE_MANUFACTURE:
          this.StatusValue.text = CLocalisationManager.GetText("Kill-code", CLocalisationManager.ETextType.EAllText, null);
          if (disease.cureCompletePerc >= 1f)
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Kill-Code_Finished", CLocalisationManager.ETextType.EAllText, null);
          else
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Kill-Code", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_RELEASE:
          if (disease.cureCompletePerc >= 1f)
          {
            this.StatusValue.text = CLocalisationManager.GetText("Broadcasted", CLocalisationManager.ETextType.EAllText, null);
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Broadcasted", CLocalisationManager.ETextType.EAllText, null);
          }
          else
          {
            this.StatusValue.text = CLocalisationManager.GetText("IG_Status_Vaccine_Broadcasting", CLocalisationManager.ETextType.EAllText, null);
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Nano-Virus_Broadcasting", CLocalisationManager.ETextType.EAllText, null);
          }
          break;
      }
    }
    else
    {
      switch (disease.vaccineStage)
      {
        case Disease.EVaccineProgressStage.VACCINE_NONE:
          this.StatusValue.text = CLocalisationManager.GetText("No vaccine in progress", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE:
          cureState = Mathf.Clamp01(disease.vaccineKnowledge);
          this.StatusValue.text = CLocalisationManager.GetText("Analysing", CLocalisationManager.ETextType.EAllText, null);
          this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Analysis_Desc", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE_FULL:
          cureState = 1f;
          this.StatusValue.text = CLocalisationManager.GetText("Analysed", CLocalisationManager.ETextType.EAllText, null);
          this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Analysis_Desc", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT:
          this.StatusValue.text = CLocalisationManager.GetText("Research", CLocalisationManager.ETextType.EAllText, null);
          this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Researching_Desc", CLocalisationManager.ETextType.EAllText, null);
          break;
        case Disease.EVaccineProgressStage.VACCINE_MANUFACTURE:
          // Manufacture switches to the safety-checks text above 0.98, so 0.98 still shows
          // production and 0.985 shows safety checks.
          if (disease.cureCompletePerc <= 0.98f)
          {
            this.StatusValue.text = CLocalisationManager.GetText("Production", CLocalisationManager.ETextType.EAllText, null);
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Producing_Desc", CLocalisationManager.ETextType.EAllText, null);
            break;
          }
          else
          {
            this.StatusValue.text = CLocalisationManager.GetText("Safety Checks", CLocalisationManager.ETextType.EAllText, null);
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Safety_Checks_Desc", CLocalisationManager.ETextType.EAllText, null);
            break;
          }
        case Disease.EVaccineProgressStage.VACCINE_RELEASE:
          // When release is complete only StatusValue is set, so StatusPercent stays blank from
          // the clearing above.
          if (disease.cureCompletePerc >= 1f)
          {
            this.StatusValue.text = CLocalisationManager.GetText("Released", CLocalisationManager.ETextType.EAllText, null);
            break;
          }
          else
          {
            this.StatusValue.text = CLocalisationManager.GetText("IG_Status_Vaccine_Releasing", CLocalisationManager.ETextType.EAllText, null);
            this.StatusPercent.text = CLocalisationManager.GetText("IG_Status_Vaccine_Distributing_Desc", CLocalisationManager.ETextType.EAllText, null);
            break;
          }
      }
    }
    // The stages are compared by enum order, so the ETA block covers DEVELOPMENT and every stage
    // declared after it.
    if (disease.vaccineStage >= Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT)
    {
      // With no positive day count there is no countdown. The date label reads Released during the
      // release stage and Unknown before it.
      if (disease.CureDaysRemaining <= 0)
      {
        this.StatusDays.text = "";
        this.CureETADate.text = disease.vaccineStage != Disease.EVaccineProgressStage.VACCINE_RELEASE ? CLocalisationManager.GetText("Unknown", CLocalisationManager.ETextType.EAllText, null) : CLocalisationManager.GetText("Released", CLocalisationManager.ETextType.EAllText, null);
      }
      else
      {
        // Years come from integer division with 365-day years. 800 days gives the plural text with
        // 2 years and 70 days, 400 days gives the singular text with 1 year and 35 days, and 200
        // days gives the days-only text.
        int num1 = disease.CureDaysRemaining / 365;
        if (num1 > 0)
        {
          if (num1 > 1)
          {
            this.StatusDays.text = CLocalisationManager.GetText("IG_Days_Until_Completion", CLocalisationManager.ETextType.EAllText, null).Replace("%days", (disease.CureDaysRemaining % 365).ToString()).Replace("%years", num1.ToString());
          }
          else
          {
            this.StatusDays.text = CLocalisationManager.GetText("IG_Days_Until_Completion_Singular", CLocalisationManager.ETextType.EAllText, null).Replace("%days", (disease.CureDaysRemaining % 365).ToString()).Replace("%year", num1.ToString());
          }
        }
        else
        {
          this.StatusDays.text = CLocalisationManager.GetText("IG_Days_Until_Completion_Days_Only", CLocalisationManager.ETextType.EAllText, null).Replace("%days", (disease.CureDaysRemaining % 365).ToString());
        }
        // The ETA date is the current game date plus the remaining days, written as day-month-year
        // without zero padding.
        DateTime dateTime = CGameManager.currentGameDate;
        dateTime = dateTime.AddDays(disease.CureDaysRemaining);
        this.CureETADate.text = dateTime.Day.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Year.ToString();
      }
      // The ETA title is set for every stage from development on, including when the date reads
      // Unknown.
      this.cureETATitle.text = CLocalisationManager.GetText("IG_Cure_World_Vaccine_ETA", CLocalisationManager.ETextType.EAllText, null);
    }
    // The bar and the flask both show the same progress value chosen above.
    this.StatusCureBar.value = cureState;
    this.StatusCureFlask.fillAmount = cureState;
  }
}
