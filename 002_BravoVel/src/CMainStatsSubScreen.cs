/*
 * Builds the main menu's statistics page. Four toggles pick a category (single player, versus,
 * co-op, global), and each choice refills a fixed pool of pre-made rows, each with a label and a
 * value. Initialise must run first: it wires the toggles, creates the row pool and loads the text
 * files that favourite names are looked up in. A toggle change goes through OnToggleChange and
 * SetCategory to one Show method, which fills rows from index 0, hides the rest and stripes even
 * rows. Favourites come from a reflection pass over PlayerStats' int fields, matched by name
 * prefix and picked by largest value.
 */
using UnityEngine;
using System;

public class CMainStatsSubScreen : CMainSubScreen
{
	/// <summary>
	/// TabLeft and TabRight cycle among the first three toggles only; toggleGlobal is wired to the
	/// same change handler but is not part of that cycle.
	/// </summary>
	[Header("Toggles")]
	public UIToggle toggleSP;
	public UIToggle toggleVS;
	public UIToggle toggleCoop;
	public UIToggle toggleGlobal;
	public UISprite toggleBG;

	[Header("Stats Objects")]
	public CStatsObject statsTemplate;
	public CStatsObject statsTemplateCTW;

	public UITable statsTable;

	public UIScrollBar scrollBar;

	/// <summary>
	/// Row pool of length maxStatsObjects, written from index 0 by each Show method; rows past the
	/// last one written are hidden.
	/// </summary>
	private CStatsObject[] statsObjects;

  /// <summary>
  /// Read only in Initialise, where the pool is created. It must be at least the largest row count
  /// a Show method writes, which is 17 for single player (ten totals, four favourites, three
  /// percentages), or that method indexes past the array end.
  /// </summary>
  public int maxStatsObjects = 20;

  /// <summary>
  /// Line arrays searched by GetStringFromTxtFile, which expects an "id:" line followed by a line
  /// whose text after its first colon is the display string.
  /// </summary>
  private string[] countryTxtLines;
  private string[] geneTxtLinesSP;
  private string[] geneTxtLinesVS;
  private string[] geneTxtLinesCoop;

  /// <summary>
  /// Fetched lazily on the first SetCategory and reused afterwards; every Show method dereferences
  /// it, so none of them may run before SetCategory.
  /// </summary>
  private IPlayerInfo player;

  public override void Initialise() {
      base.Initialise();

      // All four toggles share one handler, which tells them apart by the GameObject name of
      // UIToggle.current.
      EventDelegate.Set(toggleSP.onChange, OnToggleChange);
      EventDelegate.Set(toggleVS.onChange, OnToggleChange);
      EventDelegate.Set(toggleCoop.onChange, OnToggleChange);
      EventDelegate.Set(toggleGlobal.onChange, OnToggleChange);

  	// Rows are created once here as children of the table; the Show methods only change their text
  	// and visibility.
  	statsObjects = new CStatsObject[maxStatsObjects];

    for(int x = 0; x < maxStatsObjects; x++) {
  		statsObjects[x] = NGUITools.AddChild(statsTable.gameObject, statsTemplate.gameObject).GetComponent<CStatsObject>();
  	}

    // Line endings are normalised to \n before splitting, so CRLF, CR and LF files all yield the
    // same lines. A trailing newline leaves a final empty entry, which never matches a non-empty
    // id.
    countryTxtLines = EncodedResources.Load("Data/World/countries").text.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
    geneTxtLinesSP = EncodedResources.Load("Data/Genes/genes").text.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
    geneTxtLinesVS = EncodedResources.Load("Data/Multiplayer/Genes/genes").text.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
    geneTxtLinesCoop = EncodedResources.Load("Data/Cooperative/Genes/genes").text.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });

    // Tab input is routed to this object; the handlers act only on PRESSED and ignore other action
    // types.
    CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", TabLeft, gameObject, -1);
    CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", TabRight, gameObject, -1);
  }

	/// <summary>
	/// Each time the screen is enabled it goes back to the single-player tab; when this changes the
	/// toggle's state, its onChange handler rebuilds the rows.
	/// </summary>
	private void OnEnable() {
    toggleSP.value = true;
	}

	/// <summary>
	/// Steps one tab left with wrap-around: SP goes to Coop, VS goes to SP, and Coop goes to VS. If
	/// Global is the active toggle, no branch matches and nothing changes.
	/// </summary>
	void TabLeft(CActionManager.ActionType actionType) {
    if(actionType == CActionManager.ActionType.PRESSED) {
      Debug.Log("TAB LEFT!");
      if(toggleSP.value) {
        toggleCoop.value = true;
      } else if(toggleVS.value) {
        toggleSP.value = true;
      } else if(toggleCoop.value) {
        toggleVS.value = true;
      }

      // Clears NGUI's static current-toggle reference once the switch is done, so later reads of
      // UIToggle.current see null rather than the toggle set here.
      UIToggle.current = null;
    }
	}

	/// <summary>
	/// Mirror of TabLeft: SP goes to VS, VS goes to Coop, and Coop goes back to SP. Global is again
	/// left unchanged.
	/// </summary>
	void TabRight(CActionManager.ActionType actionType) {
    if(actionType == CActionManager.ActionType.PRESSED) {
      Debug.Log("TAB RIGHT!");
      if(toggleSP.value) {
        toggleVS.value = true;
      } else if(toggleVS.value) {
        toggleCoop.value = true;
      } else if(toggleCoop.value) {
        toggleSP.value = true;
      }

      UIToggle.current = null;
    }
	}

  public void OnToggleChange() {
    // Toggles fire onChange when switched off as well as on. The value check ignores the off
    // event, so the rows are rebuilt once, for the toggle that became active.
    if(UIToggle.current != null && UIToggle.current.value) {
      SetCategory(UIToggle.current.name);
    }
  }

  private void SetCategory(string toggleName) {
    // The player is fetched only while the cached reference is null; after that, the same
    // IPlayerInfo is reused for every category.
    player = player ?? CNetworkManager.network.LocalPlayerInfo;

    // Routing is by the toggle GameObject's name. A name that matches no case changes no rows, but
    // the table is still refreshed below.
    switch(toggleName) {
      case "Toggle_Stats_SP":
        ShowSPStats();
        break;
      case "Toggle_Stats_VS":
        ShowVSStats();
        break;
      case "Toggle_Stats_Coop":
        ShowCoopStats();
        break;
      case "Toggle_Stats_Global":
        ShowGlobalStats();
        break;
    }

    // Re-lays out the table now that rows have been shown or hidden; the callback then puts the
    // scroll bar back at 0.
    statsTable.ForceRefresh(() => {
      scrollBar.value = 0f;
    });
  }

  /// <summary>
  /// Writes 17 rows: ten lifetime totals and times read straight from PlayerStats, then four
  /// favourites and three percentages derived in one reflection pass.
  /// </summary>
  protected void ShowSPStats() {
    int currStat = 0;
    Debug.Log("PLAYER STATS: " + player.playerStats);
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Infected");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Infected);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Killed");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Killed);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Cured");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Cured);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Zombies");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Zombies);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Apes");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Apes);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Games_Won");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Games_Won);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_DNA_Spent");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_DNA_Spent);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Bubbles_Popped");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.SP_Lifetime_Bubbles_Popped);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Win");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.SP_Quickest_Win);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Loss");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.SP_Quickest_Loss);
    currStat++;

    string countryString = "SP_Start_Country_";
    int favoriteCountries = 0;
    string favoriteCountry = "";

    string geneString = "SP_GENE_";
    int favoriteGenes = 0;
    string favoriteGene = "";
    // Every gene field counts in numGenes whether unlocked or not, so it is the denominator of the
    // gene percentage.
    int numGenes = 0;
    int unlockedGenes = 0;

    string scenarioString = "SP_Scenario_";
    int favoriteScenarios = 0;
    string favoriteScenario = "";
    int numScenarios = 0;
    int completedScenarios = 0;

    string diseaseString = "SP_DISEASE_";
    int favoriteDiseases = 0;
    string favoriteDisease = "";
    int unlockedDiseases = 2; // Bacteria & simian flu.

    // Each int field is classified by the first prefix its name contains, in the order country,
    // gene, disease, scenario. The country test also requires a new maximum, so a country field
    // that doesn't beat the best falls through to the later tests; the prefixes must therefore not
    // overlap. Ties keep the earlier field, and a value of 0 never becomes a favourite, so the
    // favourite stays empty and shows "-".
    foreach(System.Reflection.FieldInfo field in typeof(PlayerStats).GetFields()) {
      if(field.FieldType == typeof(int)) {
        int value = (int)field.GetValue(player.playerStats);

        // Country
        if(field.Name.Contains(countryString) && value > favoriteCountries) {
          favoriteCountry = field.Name;
          favoriteCountries = value;
        }
        // Gene
        else if(field.Name.Contains(geneString)) {
          numGenes++;
          // The suffix after the gene prefix is checked as an unlock flag under
          // IPlayerInfo.GENE_PREFIX; only a value of exactly 1 counts as unlocked.
          if(player.GetIntStat(IPlayerInfo.GENE_PREFIX + field.Name.Substring(geneString.Length)) == 1) {
            unlockedGenes++;
          }
          if(value > favoriteGenes) {
            favoriteGene = field.Name;
            favoriteGenes = value;
          }
        }
        // Disease
        else if(field.Name.Contains(diseaseString)) {
          string disease = field.Name.Substring(diseaseString.Length);
          // The two default diseases are skipped here because the starting count of 2 already
          // includes them.
          if(disease != "BACTERIA" && disease != "SIMIAN_FLU" && player.GetIntStat(IPlayerInfo.UNLOCK_PREFIX + disease) == 1) {
            unlockedDiseases++;
          }

          if(value > favoriteDiseases) {
            favoriteDisease = disease;
            favoriteDiseases = value;
          }
        }
        // Scenario
        else if(field.Name.Contains(scenarioString)) {
          // The scenario suffix is resolved to an official scenario. Fields with no match (null)
          // are left out of both the count and the favourite, and the favourite stores the
          // scenario title, which is shown as is.
          ScenarioInformation scenarioInformation = CGameManager.GetOfficialScenario(field.Name.Substring(scenarioString.Length));
          if(scenarioInformation != null) {
            numScenarios++;
            if(player.GetScenarioComplete(scenarioInformation.scenTitle)) {
              completedScenarios++;
            }
            if(value > favoriteScenarios) {
              favoriteScenario = scenarioInformation.scenTitle;
              favoriteScenarios = value;
            }
          }
        }
      }
    }

    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Start_Country");
    // The stored field name is cut back to its suffix to find the display name in the country
    // file; the lookup itself returns "-" when the id isn't found.
    statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteCountry) ? "-" : GetStringFromTxtFile(countryTxtLines, favoriteCountry.Substring(countryString.Length));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Gene");
    statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteGene) ? "-" : GetStringFromTxtFile(geneTxtLinesSP, favoriteGene.Substring(geneString.Length));
    currStat++;
    string favoriteDiseaseName = "-";
    if(!String.IsNullOrEmpty(favoriteDisease)) {
      // Maps the favourite disease string back to an enum value by comparing enum names, skipping
      // TUTORIAL; if no value matches, the row keeps "-".
      foreach(Disease.EDiseaseType diseaseType in System.Enum.GetValues(typeof(Disease.EDiseaseType))) {
        if(diseaseType != Disease.EDiseaseType.TUTORIAL && diseaseType.ToString() == favoriteDisease) {
          favoriteDiseaseName = CGameManager.GetDiseaseName(diseaseType);
          break;
        }
      }
    }
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Disease");
    statsObjects[currStat].value.text = favoriteDiseaseName;
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Scenario");
    if(String.IsNullOrEmpty(favoriteScenario)) {
      statsObjects[currStat].value.text = "-";
    } else {
      statsObjects[currStat].value.text = favoriteScenario;
    }
    currStat++;


    // This percentage comes from the player's unlocked-disease list against
    // CGameManager.ActiveDiseases, not from a counter built above. The "##0" format rounds to a
    // whole number, so 7 of 12 (58.33) shows "58%", and the clamp caps the result at 100.
    float percDiseasesUnlocked = (player.GetUnlockedDiseases().Count * 100.0f) / CGameManager.ActiveDiseases.Length;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Perc_Diseases_Unlocked");
    statsObjects[currStat].value.text = Mathf.Clamp(percDiseasesUnlocked, 0f, 100f).ToString("##0") + "%";
    currStat++;

    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Perc_Genes_Unlocked");
    // The 100f factor comes first, so the division is done in float rather than integer
    // arithmetic; 5 of 7 genes gives 71.43 and shows "71%".
    statsObjects[currStat].value.text = Mathf.Clamp(100f * unlockedGenes/numGenes, 0f, 100f).ToString("##0") + "%";
    currStat++;

    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Perc_Scenarios_Completed");
    statsObjects[currStat].value.text = Mathf.Clamp(100f * completedScenarios/numScenarios, 0f, 100f).ToString("##0") + "%";
    currStat++;

    // Rows from currStat on are hidden, so leftovers from a longer category don't show.
    // Even-indexed rows get the highlight for striping, and the highlight is set on hidden rows
    // too.
    for(int x = 0; x < statsObjects.Length; x++) {
      statsObjects[x].highlight.SetActive(x % 2 == 0);
      statsObjects[x].gameObject.SetActive(x < currStat);
    }
  }

  /// <summary>
  /// Same layout as single player but over MP_VS_ fields: eight totals and times, three favourites
  /// and two unlock counts, 13 rows in all. Unlocks are shown as counts rather than percentages.
  /// </summary>
  protected void ShowVSStats() {
    int currStat = 0;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Infected");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_Infected);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Killed");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_Killed);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Cured");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_Cured);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Games_Won");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_Games_Won);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_DNA_Spent");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_DNA_Spent);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Bubbles_Popped");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_VS_Lifetime_Bubbles_Popped);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Win");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.MP_VS_Quickest_Win);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Loss");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.MP_VS_Quickest_Loss);
    currStat++;

  string countryString = "MP_VS_Start_Country_";
  int favoriteCountries = 0;
  string favoriteCountry = "";

  string geneString = "MP_VS_GENE_";
  int favoriteGenes = 0;
  string favoriteGene = "";
  int unlockedGenes = 0;

  string diseaseString = "MP_VS_DISEASE_";
  int favoriteDiseases = 0;
  string favoriteDisease = "";
  int unlockedDiseases = 1; // Bacteria

  // Same first-match classification as single player but with no scenario category; gene flags are
  // read under GENE_PREFIX and disease unlocks under UNLOCK_MP_PREFIX.
  foreach(System.Reflection.FieldInfo field in typeof(PlayerStats).GetFields()) {
    if(field.FieldType == typeof(int)) {
      int value = (int)field.GetValue(player.playerStats);

      // Country
      if(field.Name.Contains(countryString) && value > favoriteCountries) {
        favoriteCountry = field.Name;
        favoriteCountries = value;
      }
      // Gene
      else if(field.Name.Contains(geneString)) {
        if(player.GetIntStat(IPlayerInfo.GENE_PREFIX + field.Name.Substring(geneString.Length)) == 1) {
          unlockedGenes++;
        }
        if(value > favoriteGenes) {
          favoriteGene = field.Name;
          favoriteGenes = value;
        }
      }
      // Disease
      else if(field.Name.Contains(diseaseString)) {
        string disease = field.Name.Substring(diseaseString.Length);
        // BACTERIA is skipped because the count already starts at 1 for it, so it is never counted
        // twice.
        if(disease != "BACTERIA" && player.GetIntStat(IPlayerInfo.UNLOCK_MP_PREFIX + disease) == 1) {
          unlockedDiseases++;
        }

        if(value > favoriteDiseases) {
          favoriteDisease = disease;
          favoriteDiseases = value;
        }
      }
    }
  }

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Start_Country");
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteCountry) ? "-" : GetStringFromTxtFile(countryTxtLines, favoriteCountry.Substring(countryString.Length));
  currStat++;
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Gene");
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteGene) ? "-" : GetStringFromTxtFile(geneTxtLinesSP, favoriteGene.Substring(geneString.Length));
  currStat++;
  string favoriteDiseaseName = "-";
  if(!String.IsNullOrEmpty(favoriteDisease)) {
    foreach(Disease.EDiseaseType diseaseType in System.Enum.GetValues(typeof(Disease.EDiseaseType))) {
      // Unlike single player, CURETUTORIAL is also excluded from the name match.
      if(diseaseType != Disease.EDiseaseType.TUTORIAL && diseaseType != Disease.EDiseaseType.CURETUTORIAL && diseaseType.ToString() == favoriteDisease) {
        favoriteDiseaseName = CGameManager.GetDiseaseName(diseaseType);
        break;
      }
    }
  }
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Disease");
  statsObjects[currStat].value.text = favoriteDiseaseName;
  currStat++;

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Num_Diseases_Unlocked");
  // Shown as a plain count; it reads 1 even when no field reports an unlock.
  statsObjects[currStat].value.text = unlockedDiseases.ToString();
  currStat++;

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Num_Genes_Unlocked");
  statsObjects[currStat].value.text = unlockedGenes.ToString();
  currStat++;

  for(int x = 0; x < statsObjects.Length; x++) {
    statsObjects[x].highlight.SetActive(x % 2 == 0);
    statsObjects[x].gameObject.SetActive(x < currStat);
  }
  }

  /// <summary>
  /// Mirrors ShowVSStats field for field using the MP_Coop_ set, again writing 13 rows.
  /// </summary>
  protected void ShowCoopStats() {
    int currStat = 0;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Infected");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_Infected);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Killed");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_Killed);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Cured");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_Cured);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Games_Won");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_Games_Won);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_DNA_Spent");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_DNA_Spent);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Bubbles_Popped");
    statsObjects[currStat].value.text = GetLargeNumberString(player.playerStats.MP_Coop_Lifetime_Bubbles_Popped);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Win");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.MP_Coop_Quickest_Win);
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Quickest_Loss");
    statsObjects[currStat].value.text = GetTimeString(player.playerStats.MP_Coop_Quickest_Loss);
    currStat++;

  string countryString = "MP_Coop_Start_Country_";
  int favoriteCountries = 0;
  string favoriteCountry = "";

  string geneString = "MP_Coop_GENE_";
  int favoriteGenes = 0;
  string favoriteGene = "";
  int unlockedGenes = 0;

  string diseaseString = "MP_Coop_DISEASE_";
  int favoriteDiseases = 0;
  string favoriteDisease = "";
  int unlockedDiseases = 1; // Bacteria

  foreach(System.Reflection.FieldInfo field in typeof(PlayerStats).GetFields()) {
    if(field.FieldType == typeof(int)) {
      int value = (int)field.GetValue(player.playerStats);

      // Country
      if(field.Name.Contains(countryString) && value > favoriteCountries) {
        favoriteCountry = field.Name;
        favoriteCountries = value;
      }
      // Gene
      else if(field.Name.Contains(geneString)) {
        // Co-op reads its unlock flags under its own prefixes, GENE_COOP_PREFIX and
        // UNLOCK_MP_COOP_PREFIX, so co-op unlocks are counted apart from versus ones.
        if(player.GetIntStat(IPlayerInfo.GENE_COOP_PREFIX + field.Name.Substring(geneString.Length)) == 1) {
          unlockedGenes++;
        }
        if(value > favoriteGenes) {
          favoriteGene = field.Name;
          favoriteGenes = value;
        }
      }
      // Disease
      else if(field.Name.Contains(diseaseString)) {
        string disease = field.Name.Substring(diseaseString.Length);
        if(disease != "BACTERIA" && player.GetIntStat(IPlayerInfo.UNLOCK_MP_COOP_PREFIX + disease) == 1) {
          unlockedDiseases++;
        }

        if(value > favoriteDiseases) {
          favoriteDisease = disease;
          favoriteDiseases = value;
        }
      }
    }
  }

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Start_Country");
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteCountry) ? "-" : GetStringFromTxtFile(countryTxtLines, favoriteCountry.Substring(countryString.Length));
  currStat++;
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Gene");
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteGene) ? "-" : GetStringFromTxtFile(geneTxtLinesSP, favoriteGene.Substring(geneString.Length));
  currStat++;
  string favoriteDiseaseName = "-";
  if(!String.IsNullOrEmpty(favoriteDisease)) {
    foreach(Disease.EDiseaseType diseaseType in System.Enum.GetValues(typeof(Disease.EDiseaseType))) {
      if(diseaseType != Disease.EDiseaseType.TUTORIAL && diseaseType != Disease.EDiseaseType.CURETUTORIAL && diseaseType.ToString() == favoriteDisease) {
        favoriteDiseaseName = CGameManager.GetDiseaseName(diseaseType);
        break;
      }
    }
  }
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Disease");
  statsObjects[currStat].value.text = favoriteDiseaseName;
  currStat++;

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Num_Diseases_Unlocked");
  statsObjects[currStat].value.text = unlockedDiseases.ToString();
  currStat++;

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Num_Genes_Unlocked");
  statsObjects[currStat].value.text = unlockedGenes.ToString();
  currStat++;

  for(int x = 0; x < statsObjects.Length; x++) {
    statsObjects[x].highlight.SetActive(x % 2 == 0);
    statsObjects[x].gameObject.SetActive(x < currStat);
  }
  }

  /// <summary>
  /// Asks the player object for global stats, then reads them straight away through
  /// GetGlobalFloatStat and GetGlobalIntStat. Writes 10 rows: six totals summed across the three
  /// modes and four favourites, with no times or percentages.
  /// </summary>
  protected void ShowGlobalStats() {
    player.RequestGlobalStats();
    int currStat = 0;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Infected");
    // Each total adds the SP, MP_VS and MP_Coop global values for one stat as floats before
    // formatting; for example, 2,000,000 + 500,000 + 0 shows "2.5m".
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_Infected") + player.GetGlobalFloatStat("MP_VS_Lifetime_Infected") + player.GetGlobalFloatStat("MP_Coop_Lifetime_Infected"));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Killed");
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_Killed") + player.GetGlobalFloatStat("MP_VS_Lifetime_Killed") + player.GetGlobalFloatStat("MP_Coop_Lifetime_Killed"));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Total_Cured");
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_Cured") + player.GetGlobalFloatStat("MP_VS_Lifetime_Cured") + player.GetGlobalFloatStat("MP_Coop_Lifetime_Cured"));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Games_Won");
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_Games_Won") + player.GetGlobalFloatStat("MP_VS_Lifetime_Games_Won") + player.GetGlobalFloatStat("MP_Coop_Lifetime_Games_Won"));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_DNA_Spent");
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_DNA_Spent") + player.GetGlobalFloatStat("MP_VS_Lifetime_DNA_Spent") + player.GetGlobalFloatStat("MP_Coop_Lifetime_DNA_Spent"));
    currStat++;
    statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Bubbles_Popped");
    statsObjects[currStat].value.text = GetLargeNumberString(player.GetGlobalFloatStat("SP_Lifetime_Bubbles_Popped") + player.GetGlobalFloatStat("MP_VS_Lifetime_Bubbles_Popped") + player.GetGlobalFloatStat("MP_Coop_Lifetime_Bubbles_Popped"));
    currStat++;

  // Each category is tested against all three mode prefixes, so the same stat from any mode
  // competes for one shared favourite.
  string[] countryStrings = new string[] { "SP_Start_Country_", "MP_VS_Start_Country_", "MP_Coop_Start_Country_" };
  int favoriteCountries = 0;
  string favoriteCountry = "";

  string[] geneStrings = new string[] { "SP_GENE_", "MP_VS_GENE_", "MP_Coop_GENE_" };
  int favoriteGenes = 0;
  string favoriteGene = "";

  string scenarioString = "SP_Scenario_";
  int favoriteScenarios = 0;
  string favoriteScenario = "";

  string[] diseaseStrings = new string[] { "SP_DISEASE_", "MP_VS_DISEASE_", "MP_Coop_DISEASE_" };
  int favoriteDiseases = 0;
  string favoriteDisease = "";

  // PlayerStats is used here only for its field names; values come from GetGlobalIntStat. Unlike
  // the per-mode methods, the prefix is stripped as soon as a favourite is recorded.
  foreach(System.Reflection.FieldInfo field in typeof(PlayerStats).GetFields()) {
    if(field.FieldType == typeof(int)) {
      int value = player.GetGlobalIntStat(field.Name);
      int x = 0;
      bool found = false;

      // Country
      for(x = 0; x < countryStrings.Length; x++) {
        if(field.Name.Contains(countryStrings[x]) && value > favoriteCountries) {
          favoriteCountry = field.Name.Substring(countryStrings[x].Length);
          favoriteCountries = value;
          found = true;
          break;
        }
      }

      // Gene
      if(!found) {
        for(x = 0; x < geneStrings.Length; x++) {
          if(field.Name.Contains(geneStrings[x]) && value > favoriteGenes) {
            favoriteGene = field.Name.Substring(geneStrings[x].Length);
            favoriteGenes = value;
            found = true;
            break;
          }
        }
      }

      // Disease
      if(!found) {
        for(x = 0; x < diseaseStrings.Length; x++) {
          if(field.Name.Contains(diseaseStrings[x]) && value > favoriteDiseases) {
            favoriteDisease = field.Name.Substring(diseaseStrings[x].Length);
            favoriteDiseases = value;
            found = true;
            break;
          }
        }
      }

      // Scenario
      if(!found && field.Name.Contains(scenarioString) && value > favoriteScenarios) {
        // The scenario favourite keeps its full field name, and the prefix is stripped only when
        // it is displayed.
        favoriteScenario = field.Name;
        favoriteScenarios = value;
      }
    }
  }

  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Start_Country");
  // favoriteCountry already holds just the suffix, so it is passed to the lookup without
  // Substring.
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteCountry) ? "-" : GetStringFromTxtFile(countryTxtLines, favoriteCountry);
  currStat++;
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Gene");
  statsObjects[currStat].value.text = String.IsNullOrEmpty(favoriteGene) ? "-" : GetStringFromTxtFile(geneTxtLinesSP, favoriteGene);
  currStat++;
  string favoriteDiseaseName = "-";
  if(!String.IsNullOrEmpty(favoriteDisease)) {
    foreach(Disease.EDiseaseType diseaseType in System.Enum.GetValues(typeof(Disease.EDiseaseType))) {
      if(diseaseType != Disease.EDiseaseType.TUTORIAL && diseaseType != Disease.EDiseaseType.CURETUTORIAL && diseaseType.ToString() == favoriteDisease) {
        favoriteDiseaseName = CGameManager.GetDiseaseName(diseaseType);
        break;
      }
    }
  }
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Disease");
  statsObjects[currStat].value.text = favoriteDiseaseName;
  currStat++;
  statsObjects[currStat].stat.text = CLocalisationManager.GetText("FE_Stats_Fave_Scenario");
  if(String.IsNullOrEmpty(favoriteScenario)) {
      statsObjects[currStat].value.text = "-";
  } else {
    // The lowercased suffix is used both to build the resource path and as the id inside that
    // file. For a field named SP_Scenario_Abc, the file loaded is
    // Data/OfficialScenarios/abc.scenario/scenario and the line searched for is "abc:".
    string favoriteScenarioName = favoriteScenario.Substring(scenarioString.Length).ToLower();
    string scenarioTxtFile = EncodedResources.Load("Data/OfficialScenarios/" + favoriteScenarioName + ".scenario/scenario").text.Replace("\r\n", "\n").Replace("\r", "\n");
    statsObjects[currStat].value.text = GetStringFromTxtFile(scenarioTxtFile.Split(new char[] { '\n' }), favoriteScenarioName);
  }
  currStat++;

  for(int x = 0; x < statsObjects.Length; x++) {
    statsObjects[x].highlight.SetActive(x % 2 == 0);
    statsObjects[x].gameObject.SetActive(x < currStat);
  }
  }

  /// <summary>
  /// Scales by thresholds. Below one million it shows grouped digits; millions, billions and
  /// trillions get one optional decimal below 100 of the unit and none from 100 up. Zero and
  /// negatives show "0". For example, 999999 gives "999,999", 3,000,000 gives "3m", 2,500,000 gives
  /// "2.5m", 150,000,000 gives "150m" and 12,300,000,000 gives "12.3bn". Group and decimal marks
  /// follow the current culture.
  /// </summary>
  private string GetLargeNumberString(float number) {
    string numberString = "";
    if(number <= 0) {
      numberString = "0";
    } else if(number < 1000000f) {
      numberString = number.ToString("#,##0");
    } else if(number < 100000000f) {
      numberString = (number / 1000000f).ToString("0.#") + "m";
    } else if(number < 1000000000f) {
      numberString = (number / 1000000f).ToString("0") + "m";
    } else if(number < 100000000000f) {
      numberString = (number / 1000000000f).ToString("0.#") + "bn";
    } else if(number < 1000000000000f) {
      numberString = (number / 1000000000f).ToString("0") + "bn";
    } else if(number < 100000000000000f) {
      numberString = (number / 1000000000000f).ToString("0.#") + "tn";
    } else {
      numberString = (number / 1000000000000f).ToString("#,##0") + "tn";
    }
    return numberString;
  }

  /// <summary>
  /// Formats whole seconds as H:MM:SS, with 0 or negative meaning no recorded time and shown as
  /// "-". For example, 3725 gives secs 5, mins 62 % 60 = 2 and hours 1, so "1:02:05".
  /// </summary>
  private string GetTimeString(int seconds) {
    if(seconds <= 0) {
      return "-";
    }
    int secs = seconds % 60;
    int mins = ((int)(seconds / 60.0f)) % 60;
    int hours = ((int)(seconds / (60.0f*60f))) % 60;
    return hours.ToString() + ":" + mins.ToString("00") + ":" + secs.ToString("00");
  }

  /// <summary>
  /// Finds the first line whose trimmed text is exactly the id plus a colon, then returns the next
  /// line's text after its first colon, untrimmed and keeping any further colons. For example,
  /// lines "abc:" then "name: Foo: Bar" give " Foo: Bar". Returns "-" for an empty id, a null
  /// array, no matching line, or a match on the last line.
  /// </summary>
  private string GetStringFromTxtFile(string[] txtLines, string id) {
    if(String.IsNullOrEmpty(id) || txtLines == null) {
      return "-";
    }
    bool pickNext = false;
    for(int x = 0; x < txtLines.Length; x++) {
      if(pickNext) {
        return txtLines[x].Split(":".ToCharArray(), 2)[1];
      } else if(txtLines[x].Trim() == (id + ":")) {
        pickNext = true;
      }
    }
    return "-";
  }
}
