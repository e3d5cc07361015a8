/*
 * Two game UI screens share this file. The first lists the technologies a disease has evolved,
 * using a pool of row panels; in co-op a toggle switches between the local and the partner
 * disease. The second is a graph screen. In multiplayer it builds six graphs from both players'
 * stat histories: population, each player's disease stats, genetic dominance, and each player's
 * cure. Visibility of each graph is driven by toggles whose names route each change. RefreshData
 * hands the disease list and MultiPlayerGraphUpdate to the graph renderer; that method refills two
 * stats containers kept between updates until ResetGraphs drops them.
 */
using System.Collections.Generic;
using Accessibility;
using UnityEngine;

/// <summary>
/// Always shows at least five rows: filled rows first, then empty rows up to five. currentHistories
/// caches the tech count last drawn so repeated Refresh calls can skip work.
/// </summary>
public class CEvolutionHistorySubScreen : IGameSubScreen
{
  public EvolutionHistory contentPrefab;
  public UIDraggablePanel dragPanel;
  public UIGrid contentGrid;
  public UIToggle p2Toggle;
  /// <summary>
  /// Row pool that grows as needed. Only Setup destroys rows; Refresh deactivates rows it does not
  /// need instead of removing them.
  /// </summary>
  public List<EvolutionHistory> panelList = new List<EvolutionHistory>();
  /// <summary>
  /// Tech count drawn by the last full Refresh. Setting it to -1 forces a redraw because a count is
  /// never negative. It starts at 0, so until Setup or a toggle sets -1, a disease with no evolved
  /// techs makes Refresh return early.
  /// </summary>
  private int currentHistories = 0;
  /// <summary>
  /// Vertical offset per row index, applied only to rows created inside Refresh before the grid
  /// repositions them.
  /// </summary>
  private float height = 30f;

  public override void Initialise()
  {
    base.Initialise();
    // Clicks and the keyboard path both change p2Toggle, so both reach TogglePlayer through this
    // one handler.
    EventDelegate.Add(p2Toggle.onChange, TogglePlayer);
  }

  public void OnGameStarted()
  {
    p2Toggle.value = false;
  }

  private void TogglePlayer()
  {
    dragPanel.ResetPosition();
    // The other player's disease can have the same tech count as the one shown, and Refresh would
    // then return early; -1 makes it redraw.
    currentHistories = -1;
    Refresh();
  }

  private void KeyTogglePlayer(CActionManager.ActionType type)
  {
    // Reacts only to the START phase, so one press flips the toggle once.
    if (type != CActionManager.ActionType.START)
      return;
    // The redraw comes from the onChange handler registered in Initialise, not from this method.
    p2Toggle.value = !p2Toggle.value;
  }

  public override void Setup()
  {
    base.Setup();
    // Destroying old rows first keeps repeated Setup calls from piling up rows; the list is
    // cleared at once even though Destroy takes effect later.
    for (int index = 0; index < panelList.Count; ++index)
      UnityEngine.Object.Destroy(panelList[index].gameObject);
    panelList.Clear();
    // Builds the five rows Refresh always shows. Names are zero-padded so they sort in numeric
    // order; for example 3 becomes 000003.Line.
    for (int index = 0; index < 5; ++index)
    {
      EvolutionHistory component = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<EvolutionHistory>();
      component.name = index.ToString("D6") + ".Line";
      panelList.Add(component);
    }
    dragPanel.ResetPosition();
    // Forces the first Refresh after Setup to fill the rows.
    currentHistories = -1;
  }

  public override void SetActive(bool b)
  {
    AccessibilityMgr.OnScreenSetActive(this, b);
    base.SetActive(b);
    if (b)
    {
      // The player switch only makes sense in co-op, where each player has a disease.
      p2Toggle.gameObject.SetActive(CGameManager.gameType == IGame.GameType.CoopMP);
      contentGrid.Reposition();
      // The listener is tied to this screen's gameObject and removed on hide, so the key flips the
      // view only while the screen is visible.
      CActionManager.instance.AddListener("INPUT_MINIMAP_SWITCH", KeyTogglePlayer, gameObject, 0);
    }
    else
      CActionManager.instance.RemoveListener("INPUT_MINIMAP_SWITCH", KeyTogglePlayer, gameObject);
  }

  public override void Refresh()
  {
    base.Refresh();
    // Co-op picks the partner's disease when the toggle is on and the local one otherwise. Other
    // modes use the local player's disease, and stay null when there is no local player info.
    Disease disease = null;
    if (CGameManager.gameType == IGame.GameType.CoopMP)
    {
      CooperativeGame game = CGameManager.game as CooperativeGame;
      if (p2Toggle.value)
        disease = game.GetTheirDisease();
      else
        disease = game.GetMyDisease();
    }
    else if (CGameManager.localPlayerInfo != null)
      disease = CGameManager.localPlayerInfo.disease;
    // Only the number of evolved techs is compared, so a change that keeps the count the same is
    // not redrawn.
    if (disease == null || currentHistories == disease.techEvolved.Count)
      return;
    bool changed = false;
    // The loop runs over a copy of techEvolved rather than the disease's own list.
    List<string> techs = new List<string>(disease.techEvolved);
    // shown counts rows actually filled. It falls behind index whenever a tech is skipped, so
    // skipped techs do not consume a row.
    int shown = 0;
    for (int index = 0; index < techs.Count; ++index)
    {
      EvolutionHistory panel;
      // More displayable techs than pooled rows: a new row is created, offset by its slot, and
      // counted as a layout change.
      if (shown >= panelList.Count)
      {
        panel = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<EvolutionHistory>();
        panel.transform.localPosition += Vector3.up * shown * height;
        panel.name = index.ToString("D6") + ".Line";
        panelList.Add(panel);
        changed = true;
      }
      else
      {
        panel = panelList[shown];
        // A row hidden by an earlier Refresh is reactivated, which also requires a reposition.
        if (!panel.gameObject.activeSelf)
        {
          panel.gameObject.SetActive(true);
          changed = true;
        }
      }
      string techName = techs[index];
      // Linear search of the history for a TechHistory whose id matches the tech name; entries of
      // any other type are ignored.
      TechHistory techHistory = disease.history.Find(entry =>
      {
        TechHistory candidate = entry as TechHistory;
        return candidate != null && candidate.id == techName;
      }) as TechHistory;
      // A tech is shown only if it has a history entry and its technology has a non-empty name;
      // the GetTechnology result is used without a null check.
      if (techHistory != null && !string.IsNullOrEmpty(disease.GetTechnology(techHistory.id).name))
      {
        panel.SetTech(disease, techHistory, true);
        ++shown;
      }
    }
    // Pads with empty rows up to five. For example, 2 shown techs leave rows 2, 3 and 4 set empty;
    // with 5 or more shown, this loop does nothing.
    for (int index = shown; index < 5; ++index)
    {
      EvolutionHistory panel;
      if (index >= panelList.Count)
      {
        panel = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<EvolutionHistory>();
        panel.transform.localPosition += Vector3.up * index * height;
        panel.name = index.ToString("D6") + ".Line";
        panelList.Add(panel);
        panel.SetEmpty(disease);
        changed = true;
      }
      else
      {
        panel = panelList[index];
        if (!panel.gameObject.activeSelf)
        {
          panel.gameObject.SetActive(true);
          changed = true;
        }
        panel.SetEmpty(disease);
      }
    }
    // Hides pooled rows past max(5, tech count). For example, a pool of 8 rows with 3 techs hides
    // rows 5 to 7.
    for (int index = Mathf.Max(5, techs.Count); index < panelList.Count; ++index)
      panelList[index].gameObject.SetActive(false);
    // Repositioning and resetting the scroll only when a row was added or reactivated avoids
    // moving the list on plain content updates.
    if (changed)
    {
      contentGrid.Reposition();
      dragPanel.ResetPosition();
    }
    // Stores the count so the next Refresh can skip if nothing was evolved.
    currentHistories = disease.techEvolved.Count;
  }
}

/// <summary>
/// In multiplayer it swaps the single-player graphs and side panel for its own multiplayer set; in
/// single player it keeps the inherited graphs and adjusts their toggles.
/// </summary>
public class CGraphScreen : SinglePlayerGraphScreen
{
  [Header("UI Elements")] public UILabel mainTitle;
  public UIButton buttonExit;
  [Header("Multiplayer Toggle Buttons")]
  [SerializeField]
  protected UIToggle[] mpToggleButtons;
  [SerializeField]
  protected UIToggle[] mpPopulationToggles;
  [SerializeField]
  protected UIToggle[] mpP1DiseaseToggles;
  [SerializeField]
  protected UIToggle[] mpP2DiseaseToggles;
  [SerializeField]
  protected UIToggle[] mpCureToggles;
  [SerializeField]
  protected UIToggle[] mpP2CureToggles;
  [Header("Multiplayer Toggle Button Groups")]
  [SerializeField]
  protected PanelSizeToggle mpPopulationToggle;
  [SerializeField]
  protected PanelSizeToggle mpP1DiseaseToggle;
  [SerializeField]
  protected PanelSizeToggle mpP2DiseaseToggle;
  [SerializeField]
  protected PanelSizeToggle mpCureToggle;
  [SerializeField]
  protected PanelSizeToggle mpP2CureToggle;
  [Header("Multiplayer side panel Items (top level elements)")]
  [SerializeField]
  protected GameObject[] MultiPlayerRootElements;
  /// <summary>
  /// Stats containers reused across updates to avoid reallocating their lists. ResetGraphs sets
  /// both to null, and the next update builds fresh ones.
  /// </summary>
  private BaseGraphScreen.ProcessedStats p1Processed;
  private BaseGraphScreen.ProcessedStats p2Processed;
  /// <summary>
  /// Set during lazy init, then overwritten by RefreshData from the first player's disease type.
  /// </summary>
  private bool isXenolith;

  public override void Initialise()
  {
    base.Initialise();
    // Set replaces any existing click delegates with ExitScreen alone.
    EventDelegate.Set(buttonExit.onClick, ExitScreen);
    CActionManager.instance.AddListener("INPUT_EXIT", DoExit, gameObject, 0);
    CActionManager.instance.AddListener("INPUT_GOBACK", DoExit, gameObject, 0);
    foreach (UIToggle mpToggleButton in mpToggleButtons)
    {
      // Clearing first leaves HandleMPSeriesToggleChange as the only handler for these toggles.
      mpToggleButton.onChange.Clear();
      EventDelegate.Add(mpToggleButton.onChange, HandleMPSeriesToggleChange);
    }
    List<UIWidgetContainer> containerList = new List<UIWidgetContainer>();
    // Passing true includes inactive toggles, so toggles that are hidden now still join the single
    // vertical focus group.
    foreach (UIToggle childToggle in mainPanel.GetComponentsInChildren<UIToggle>(true))
      containerList.Add(childToggle);
    FocusGroup focusGroup = new FocusGroup(EFocusGroupAxis.Vertical, containerList.ToArray());
    FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { focusGroup });
  }

  public override void SetActive(bool b)
  {
    AccessibilityMgr.OnScreenSetActive(this, b);
    base.SetActive(b);
    if (b && CGameManager.IsMultiplayerGame)
    {
      // Replays each active toggle's current value through the handler so graph visibility matches
      // the toggles before data is drawn.
      SetTogglesState(mpToggleButtons);
      RefreshData();
    }
  }

  protected override void ResetGraphs()
  {
    base.ResetGraphs();
    // Null containers make RecycleStatsContainer allocate new ones on the next update.
    p1Processed = p2Processed = null;
  }

  public override void SetGraphExclusive(string graph)
  {
    // GraphToggles is filled by the init methods, so the graphs must exist before the lookup
    // below.
    DoLazyGraphInit();
    if (isCure && graph == "Cure")
      graph = "Vaccine";
    // Everything is switched off first, so only the requested graph ends up visible.
    SetTogglesState(mpToggleButtons, false);
    SetTogglesState(toggleButtons, false);
    string key = graph;
    // Maps generic names to multiplayer keys; for example Disease becomes MP_P1_Disease, which
    // also shows MP_P2_Disease below. The resulting key must exist in GraphToggles, or the
    // dictionary indexer throws.
    if (graph == "Population" && CGameManager.IsMultiplayerGame)
      key = "MP_Population";
    else if (graph == "Disease" && CGameManager.IsMultiplayerGame)
      key = "MP_P1_Disease";
    else if (graph == "Cure" && CGameManager.IsMultiplayerGame)
      key = "MP_Cure";
    UIToggle[] toggles = GraphToggles[key];
    SetWholeGraphVisible(key, true, toggles);
    if (key == "MP_P1_Disease")
      SetWholeGraphVisible("MP_P2_Disease", true, GraphToggles["MP_P2_Disease"]);
    if (CGameManager.IsMultiplayerGame)
    {
      mpPopulationToggle.SetOpen(true);
      mpP1DiseaseToggle.SetOpen(true);
      mpP2DiseaseToggle.SetOpen(true);
      mpCureToggle.SetOpen(true);
      mpP2CureToggle.SetOpen(true);
    }
    else
    {
      if (lockdownGroupToggle != null)
        lockdownGroupToggle.SetOpen(true);
      if (authorityGroupToggle != null)
        authorityGroupToggle.SetOpen(true);
      // Single player: each group is opened, and the population, lockdown and xenolith graphs are
      // shown only when they match the request.
      SetWholeGraphVisible("Population", graph == "Population", populationToggles);
      if (isCure)
        SetWholeGraphVisible("Lockdown", graph == "Lockdown", lockdownToggles);
      if (xenolithToggles != null && xenolithToggles.Length != 0)
      {
        xenolithToggleSet.SetOpen(true);
        // The xenolith graph shows for either a Xenolith or a Population request.
        if (isXenolith)
          SetWholeGraphVisible("Xenolith", graph == "Xenolith" || graph == "Population", xenolithToggles);
      }
      apePopulationToggle.SetOpen(true);
      populationToggle.SetOpen(true);
      diseaseToggle.SetOpen(true);
      cureToggle.SetOpen(true);
    }
    // Data is refreshed after visibility is set, so the renderer draws the chosen state.
    RefreshData();
  }

  protected override void DoLazyGraphInit()
  {
    // Guard so graphs are built only once per initialised state.
    if (graphsInitialised)
      return;
    if (CGameManager.IsMultiplayerGame)
      InitMultiPlayerGraphs();
    else
      InitSinglePlayerGraphs();
    // Single-player and multiplayer side panels are mutually exclusive.
    foreach (GameObject rootElement in rootElements)
      rootElement.SetActive(!CGameManager.IsMultiplayerGame);
    foreach (GameObject playerRootElement in MultiPlayerRootElements)
      playerRootElement.SetActive(CGameManager.IsMultiplayerGame);
    graphsInitialised = true;
    isXenolith = CGameManager.IsXenolithGame;
  }

  protected override void RefreshData()
  {
    Disease p1Disease;
    Disease p2Disease;
    // Versus and co-op both yield two diseases. Single player has no second disease and
    // dereferences localPlayerInfo directly.
    if (CGameManager.IsVersusMPGame)
    {
      MultiplayerGame game = (MultiplayerGame) CGameManager.game;
      p1Disease = game.GetMyDisease();
      p2Disease = game.GetTheirDisease();
    }
    else if (CGameManager.IsCoopMPGame)
    {
      CooperativeGame game = (CooperativeGame) CGameManager.game;
      p1Disease = game.GetMyDisease();
      p2Disease = game.GetTheirDisease();
    }
    else
    {
      p1Disease = CGameManager.localPlayerInfo.disease;
      p2Disease = null;
    }
    // The first player's disease type decides which extra toggle containers (zombie, ape,
    // xenolith) are visible.
    isXenolith = p1Disease.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE;
    bool isSimian = p1Disease.diseaseType == Disease.EDiseaseType.SIMIAN_FLU;
    // Stored as 1 or 0 and tested against zero, so it acts as a bool.
    int isNecroa = p1Disease.diseaseType == Disease.EDiseaseType.NECROA ? 1 : 0;
    zombieToggleContainer.SetActive(isNecroa != 0);
    apeToggleContainer.SetActive(isSimian);
    apePopulationToggle.gameObject.SetActive(isSimian);
    apePopulationToggle.SetOpen(isSimian);
    if (xenolithToggleContainer != null)
    {
      xenolithToggleContainer.SetActive(isXenolith);
      xenolithToggleSet.SetOpen(isXenolith);
    }
    // Multiplayer passes both diseases with MultiPlayerGraphUpdate; single player passes one with
    // SinglePlayerGraphUpdate.
    if (CGameManager.IsMultiplayerGame)
      graphRenderer.RefreshData(new List<Disease>()
      {
        p1Disease,
        p2Disease
      }, MultiPlayerGraphUpdate);
    else
      graphRenderer.RefreshData(new List<Disease>()
      {
        p1Disease
      }, SinglePlayerGraphUpdate);
    // SetOpen(true) is repeated only when the population group is already open.
    if (!populationToggle.IsOpen)
      return;
    populationToggle.SetOpen(true);
  }

  private void ExitScreen()
  {
    // Both the button and the input actions go back one screen.
    CUIManager.instance.GoBack();
  }

  private void DoExit(CActionManager.ActionType type)
  {
    // Only the START phase triggers, so one press goes back once.
    if (type != CActionManager.ActionType.START)
      return;
    CUIManager.instance.GoBack();
  }

  protected void InitMultiPlayerGraphs()
  {
    // A fresh map per init. Its keys are the graph names SetGraphExclusive looks up.
    GraphToggles = new Dictionary<string, UIToggle[]>();
    graphRenderer.SetLabels("Time", "");
    // The series names in each colour map must match the Datasets keys written in
    // MultiPlayerGraphUpdate.
    graphRenderer.AddGraph("MP_Population", graphRenderer.areaGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "P1_Dead",
        p1DeadColor
      },
      {
        "P1_Infected",
        p1InfectedColor
      },
      {
        "Joint_Infected",
        jointInfectedColor
      },
      {
        "P2_Infected",
        p2InfectedColor
      },
      {
        "Healthy",
        healthyColor
      }
    });
    // The single-player population toggles come first, followed by the multiplayer ones. For
    // example, 3 and 4 toggles give a 7-slot array with the multiplayer toggles at 3 to 6.
    UIToggle[] populationGraphToggles = new UIToggle[populationToggles.Length + mpPopulationToggles.Length];
    populationToggles.CopyTo(populationGraphToggles, 0);
    mpPopulationToggles.CopyTo(populationGraphToggles, populationToggles.Length);
    GraphToggles["MP_Population"] = populationGraphToggles;
    graphRenderer.AddGraph("MP_P1_Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "Infectivity",
        infectivityColor
      },
      {
        "Severity",
        severityColor
      },
      {
        "Lethality",
        lethalityColor
      }
    });
    GraphToggles["MP_P1_Disease"] = mpP1DiseaseToggles;
    graphRenderer.AddGraph("MP_P2_Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "P2Infectivity",
        p2infectivityColor
      },
      {
        "P2Severity",
        p2severityColor
      },
      {
        "P2Lethality",
        p2lethalityColor
      }
    });
    GraphToggles["MP_P2_Disease"] = mpP2DiseaseToggles;
    graphRenderer.AddGraph("MP_GeneticDominance", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "Player",
        infectivityColor
      },
      {
        "Enemy",
        severityColor
      }
    });
    // Genetic dominance reuses the inherited disease toggles rather than a multiplayer set.
    GraphToggles["MP_GeneticDominance"] = diseaseToggles;
    graphRenderer.AddGraph("MP_Cure", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "P1_Cure_Progress",
        P1cureProgressColor
      },
      {
        "P1_Cure_Requirements",
        P1cureRequirementColor
      }
    });
    GraphToggles["MP_Cure"] = mpCureToggles;
    graphRenderer.AddGraph("MP_P2_Cure", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
    {
      {
        "P2_Cure_Progress",
        P2cureProgressColor
      },
      {
        "P2_Cure_Requirements",
        P2cureRequirementColor
      }
    });
    GraphToggles["MP_P2_Cure"] = mpP2CureToggles;
  }

  private void HandleMPSeriesToggleChange()
  {
    // Routing uses the toggle's own name, its parent's name and its great-grandparent's name, so
    // renaming or re-nesting these objects changes which graph responds.
    string toggleName = UIToggle.current.name;
    string parentName = UIToggle.current.transform.parent.name;
    string groupName = UIToggle.current.transform.parent.parent.parent.name;
    bool state = UIToggle.current.value;
    // && binds tighter than ||, so each Infected or Dead toggle name counts only under its listed
    // parent. Healthy and Zombie match by name alone. Any match shows or hides the whole
    // population graph.
    if (toggleName == "Toggle_Graph_Population_Healthy" || toggleName == "Toggle_Graph_Population_Infected" && parentName == "01 Graph_Data_P1_Population_Infected" || toggleName == "Toggle_Graph_Population_Infected" && parentName == "02 Graph_Data_P2_Population_Infected" || toggleName == "Toggle_Graph_Population_Infected" && parentName == "03 Graph_Data_Joint_Infected" || toggleName == "Toggle_Graph_Population_Dead" && parentName == "04 Graph_Data_P1_Disease_Dead" || toggleName == "Toggle_Graph_Population_Dead" && parentName == "05 Graph_Data_P2_Disease_Dead" || toggleName == "Toggle_Graph_Population_Zombie")
      SetWholeGraphVisible("MP_Population", state, mpPopulationToggles);
    else if (groupName == "2MP_Graph_P1_Disease_Data")
    {
      SetWholeGraphVisible("MP_P1_Disease", state, mpP1DiseaseToggles);
    }
    else
    {
      if (groupName == "3MP_Graph_P2_Disease_Data")
      {
        // The P2 disease group returns here; the remaining checks are reached only for other
        // toggles.
        SetWholeGraphVisible("MP_P2_Disease", state, mpP2DiseaseToggles);
        return;
      }
      // The genetic dominance toggles hide a single series rather than the whole graph.
      if (toggleName == "Toggle_Graph_GenDom_Player")
        SetDatasetHidden("MP_GeneticDominance", "Player", !state);
      else if (toggleName == "Toggle_Graph_GenDom_Enemy")
        SetDatasetHidden("MP_GeneticDominance", "Enemy", !state);
      else if (groupName == "5MP_Graph_P1_Cure_Data")
        SetWholeGraphVisible("MP_Cure", state, mpCureToggles);
      else if (groupName == "6MP_Graph_P2_Cure_Data")
        SetWholeGraphVisible("MP_P2_Cure", state, mpP2CureToggles);
    }
  }

  /// <summary>
  /// Simulates a change event: UIToggle.current is set because the handler reads it, then cleared.
  /// Inactive toggles are skipped.
  /// </summary>
  private void SetTogglesState(UIToggle[] group)
  {
    foreach (UIToggle uiToggle in group)
    {
      if (uiToggle.gameObject.activeSelf)
      {
        UIToggle.current = uiToggle;
        HandleMPSeriesToggleChange();
        UIToggle.current = null;
      }
    }
  }

  /// <summary>
  /// Fills every multiplayer graph from both players' histories, then shows the insufficient-data
  /// marker only if no graph refreshed as valid.
  /// </summary>
  private void MultiPlayerGraphUpdate(
    List<Disease> diseases,
    GameObject insufficientData,
    List<UILabel> xAxisLabels,
    List<UILabel> fixedXAxisLabels,
    GraphRenderer context)
  {
    // Needs a running game and two non-null diseases; otherwise only the marker is shown.
    bool noData = CGameManager.game == null || diseases.Count < 2 || diseases[0] == null || diseases[1] == null;
    insufficientData.SetActive(noData);
    if (noData)
      return;
    Disease p1Disease = diseases[0];
    Disease p2Disease = diseases[1];
    GameStats[] p1History = CGameManager.game.GetHistory(p1Disease).ToArray();
    GameStats[] p2History = CGameManager.game.GetHistory(p2Disease).ToArray();
    // One maximum covers both players' cure progress and requirements, so both cure graphs share a
    // scale. The first p1 entry seeds it. For example, p1 requirement 50 and progress 20 with p2
    // requirement 80 gives 80.
    float maxRequirements = 0.0f;
    for (int index = 0; index < p1History.Length; ++index)
    {
      if (index == 0 || (double) p1History[index].cureRequirements > (double) maxRequirements)
        maxRequirements = (float) p1History[index].cureRequirements;
      if ((double) p1History[index].cureProgress > (double) maxRequirements)
        maxRequirements = (float) p1History[index].cureProgress;
    }
    for (int index = 0; index < p2History.Length; ++index)
    {
      if ((double) p2History[index].cureRequirements > (double) maxRequirements)
        maxRequirements = (float) p2History[index].cureRequirements;
      if ((double) p2History[index].cureProgress > (double) maxRequirements)
        maxRequirements = (float) p2History[index].cureProgress;
    }
    // Floors the divisor at 1 so an empty or all-zero history cannot divide by zero.
    float safeMaxRequirements = Mathf.Max(maxRequirements, 1f);
    // The containers must be at least history length before ProcessStats writes by index.
    RecycleStatsContainer(ref p1Processed, p1History.Length);
    ProcessStats(ref p1Processed, p1History, safeMaxRequirements, Population.Type.Multiplayer);
    RecycleStatsContainer(ref p2Processed, p2History.Length);
    ProcessStats(ref p2Processed, p2History, safeMaxRequirements, Population.Type.Multiplayer);
    float[] p1Infected = p1Processed.infected.ToArray();
    float[] p2Infected = p2Processed.infected.ToArray();
    float[] jointInfected = p1Processed.shared.ToArray();
    // Dead is summed across both players, indexing p2's list with p1's indices.
    List<float> combinedDead = new List<float>();
    for (int index = 0; index < p1Processed.dead.Count; ++index)
      combinedDead.Add(p1Processed.dead[index] + p2Processed.dead[index]);
    // Healthy, dead and joint series use p1's turns as X values.
    Graph populationGraph = graphRenderer.Graphs["MP_Population"];
    populationGraph.Datasets["Healthy"].XData = p1Processed.scale.ToArray();
    populationGraph.Datasets["Healthy"].YData = p1Processed.healthy.ToArray();
    populationGraph.Datasets["P1_Dead"].XData = p1Processed.scale.ToArray();
    populationGraph.Datasets["P1_Dead"].YData = combinedDead.ToArray();
    populationGraph.Datasets["P1_Infected"].XData = p1Processed.scale.ToArray();
    populationGraph.Datasets["P1_Infected"].YData = p1Infected;
    populationGraph.Datasets["P2_Infected"].XData = p2Processed.scale.ToArray();
    populationGraph.Datasets["P2_Infected"].YData = p2Infected;
    populationGraph.Datasets["Joint_Infected"].XData = p1Processed.scale.ToArray();
    populationGraph.Datasets["Joint_Infected"].YData = jointInfected;
    // Valid holds each Refresh result for the final check.
    populationGraph.Valid = populationGraph.Refresh();
    Graph p1DiseaseGraph = graphRenderer.Graphs["MP_P1_Disease"];
    p1DiseaseGraph.Datasets["Infectivity"].XData = p1Processed.scale.ToArray();
    p1DiseaseGraph.Datasets["Infectivity"].YData = p1Processed.infectivity.ToArray();
    p1DiseaseGraph.Datasets["Severity"].XData = p1Processed.scale.ToArray();
    p1DiseaseGraph.Datasets["Severity"].YData = p1Processed.severity.ToArray();
    p1DiseaseGraph.Datasets["Lethality"].XData = p1Processed.scale.ToArray();
    p1DiseaseGraph.Datasets["Lethality"].YData = p1Processed.lethality.ToArray();
    Graph p2DiseaseGraph = graphRenderer.Graphs["MP_P2_Disease"];
    p2DiseaseGraph.Datasets["P2Infectivity"].XData = p2Processed.scale.ToArray();
    p2DiseaseGraph.Datasets["P2Infectivity"].YData = p2Processed.infectivity.ToArray();
    p2DiseaseGraph.Datasets["P2Severity"].XData = p2Processed.scale.ToArray();
    p2DiseaseGraph.Datasets["P2Severity"].YData = p2Processed.severity.ToArray();
    p2DiseaseGraph.Datasets["P2Lethality"].XData = p2Processed.scale.ToArray();
    p2DiseaseGraph.Datasets["P2Lethality"].YData = p2Processed.lethality.ToArray();
    // Both disease graphs get one combined Y range so their lines are comparable.
    Dataseries.DataRange diseaseRange = new Dataseries.DataRange();
    foreach (KeyValuePair<string, Dataseries> dataset in p1DiseaseGraph.Datasets)
      diseaseRange.Include(dataset.Value.YRange);
    foreach (KeyValuePair<string, Dataseries> dataset in p2DiseaseGraph.Datasets)
      diseaseRange.Include(dataset.Value.YRange);
    ((LineGraph) p1DiseaseGraph).yRange = diseaseRange;
    ((LineGraph) p2DiseaseGraph).yRange = diseaseRange;
    p1DiseaseGraph.Valid = p1DiseaseGraph.Refresh();
    p2DiseaseGraph.Valid = p2DiseaseGraph.Refresh();
    Graph dominanceGraph = graphRenderer.Graphs["MP_GeneticDominance"];
    dominanceGraph.Datasets["Player"].XData = p1Processed.scale.ToArray();
    dominanceGraph.Datasets["Player"].YData = p1Processed.geneticDomination.ToArray();
    dominanceGraph.Datasets["Enemy"].XData = p2Processed.scale.ToArray();
    dominanceGraph.Datasets["Enemy"].YData = p2Processed.geneticDomination.ToArray();
    dominanceGraph.Valid = dominanceGraph.Refresh();
    Graph p1CureGraph = graphRenderer.Graphs["MP_Cure"];
    p1CureGraph.Datasets["P1_Cure_Progress"].XData = p1Processed.scale.ToArray();
    p1CureGraph.Datasets["P1_Cure_Progress"].YData = p1Processed.cureProgressValues.ToArray();
    p1CureGraph.Datasets["P1_Cure_Requirements"].XData = p1Processed.scale.ToArray();
    p1CureGraph.Datasets["P1_Cure_Requirements"].YData = p1Processed.cureRequirements.ToArray();
    Graph p2CureGraph = graphRenderer.Graphs["MP_P2_Cure"];
    p2CureGraph.Datasets["P2_Cure_Progress"].XData = p2Processed.scale.ToArray();
    p2CureGraph.Datasets["P2_Cure_Progress"].YData = p2Processed.cureProgressValues.ToArray();
    p2CureGraph.Datasets["P2_Cure_Requirements"].XData = p2Processed.scale.ToArray();
    p2CureGraph.Datasets["P2_Cure_Requirements"].YData = p2Processed.cureRequirements.ToArray();
    // The cure graphs share a Y range in the same way.
    Dataseries.DataRange cureRange = new Dataseries.DataRange();
    foreach (KeyValuePair<string, Dataseries> dataset in p1CureGraph.Datasets)
      cureRange.Include(dataset.Value.YRange);
    foreach (KeyValuePair<string, Dataseries> dataset in p2CureGraph.Datasets)
      cureRange.Include(dataset.Value.YRange);
    ((LineGraph) p1CureGraph).yRange = cureRange;
    ((LineGraph) p2CureGraph).yRange = cureRange;
    p1CureGraph.Valid = p1CureGraph.Refresh();
    p2CureGraph.Valid = p2CureGraph.Refresh();
    // Axis labels come from p1's first and last turn and are skipped when p1 has no history.
    if (p1History.Length > 0)
    {
      int lastTurn = p1History[p1History.Length - 1].turn;
      int firstTurn = p1History[0].turn;
      UpdateAxisLabels(firstTurn, lastTurn, xAxisLabels, fixedXAxisLabels);
    }
    // The marker is finally shown only when no graph in the renderer is valid, overriding the
    // earlier SetActive(false).
    bool anyValid = false;
    foreach (Graph renderedGraph in context.Graphs.Values)
      anyValid = anyValid || renderedGraph.Valid;
    insufficientData.SetActive(!anyValid);
  }

  /// <summary>
  /// Grows every list in step until scale reaches toSize and never shrinks them, so lists can hold
  /// entries from a longer earlier history.
  /// </summary>
  private void RecycleStatsContainer(ref BaseGraphScreen.ProcessedStats result, int toSize)
  {
    if (result == null)
      result = new BaseGraphScreen.ProcessedStats();
    while (result.scale.Count < toSize)
    {
      result.scale.Add(0.0f);
      result.cureProgressFullValues.Add(0.0f);
      result.cureProgressValues.Add(0.0f);
      result.cureRequirements.Add(0.0f);
      result.cureRequirementsFullValues.Add(0.0f);
      result.dead.Add(0.0f);
      result.healthy.Add(0.0f);
      result.infected.Add(0.0f);
      result.infectivity.Add(0.0f);
      result.lethality.Add(0.0f);
      result.severity.Add(0.0f);
      result.zombie.Add(0.0f);
      result.shared.Add(0.0f);
      result.geneticDomination.Add(0.0f);
    }
  }

  private void ProcessStats(
    ref BaseGraphScreen.ProcessedStats result,
    GameStats[] stats,
    float maxRequirements,
    Population.Type type)
  {
    // An empty history leaves the container as it was.
    if (stats.Length == 0)
      return;
    for (int index = 0; index < stats.Length; ++index)
    {
      GameStats gameStats = stats[index];
      result.scale[index] = (float) gameStats.turn;
      // Stats are clamped to 0 to 200.
      result.infectivity[index] = (float) Mathf.Clamp(gameStats.infectiousness, 0, 200);
      result.severity[index] = (float) Mathf.Clamp(gameStats.severity, 0, 200);
      result.lethality[index] = (float) Mathf.Clamp(gameStats.lethality, 0, 200);
      // Progress becomes a floored percentage of the shared maximum. For example, progress 30 with
      // maximum 80 gives floor(37.5) = 37.
      result.cureProgressValues[index] = (float) Mathf.FloorToInt(100f * gameStats.cureProgress / maxRequirements);
      result.cureProgressFullValues[index] = (float) Mathf.FloorToInt(gameStats.cureProgress);
      result.cureRequirements[index] = Mathf.Floor(100f * gameStats.cureRequirements / maxRequirements);
      result.cureRequirementsFullValues[index] = Mathf.Floor(gameStats.cureRequirements);
      result.geneticDomination[index] = (float) gameStats.geneticDomination;
      // Necroa and Default fill zombie; Multiplayer fills shared instead. Any other type, such as
      // Simian, leaves the population lists untouched.
      if (type == Population.Type.Necroa || type == Population.Type.Default)
      {
        Population population = new Population(gameStats, type);
        result.healthy[index] = (float) population.Fudged[Population.Demographic.Healthy];
        result.infected[index] = (float) population.Fudged[Population.Demographic.Infected];
        result.zombie[index] = (float) population.Fudged[Population.Demographic.Zombie];
        result.dead[index] = (float) population.Fudged[Population.Demographic.Dead];
      }
      else if (type != Population.Type.Simian && type == Population.Type.Multiplayer)
      {
        Population population = new Population(gameStats, type);
        result.healthy[index] = (float) population.Fudged[Population.Demographic.Healthy];
        result.infected[index] = (float) population.Fudged[Population.Demographic.Infected];
        result.dead[index] = (float) population.Fudged[Population.Demographic.Dead];
        result.shared[index] = (float) population.Fudged[Population.Demographic.Shared];
      }
    }
  }

  /// <summary>
  /// Destroys each passed dynamic label, then shows and numbers the fixed labels by relative turn.
  /// </summary>
  private void UpdateAxisLabels(
    int rangeStart,
    int rangeEnd,
    List<UILabel> xAxisLabels,
    List<UILabel> fixedXAxisLabels)
  {
    foreach (UnityEngine.Object xAxisLabel in xAxisLabels)
      UnityEngine.Object.Destroy(xAxisLabel);
    // Even spacing between fixed labels; for example, 5 labels give 0.25. Needs at least two
    // labels.
    float labelStep = 1f / (float) (fixedXAxisLabels.Count - 1);
    int turnSpan = rangeEnd - rangeStart;
    // The end labels appear only when more than one turn separates the range ends; the middle
    // labels need at least as many turns as labels.
    fixedXAxisLabels[0].gameObject.SetActive(turnSpan > 1);
    fixedXAxisLabels[fixedXAxisLabels.Count - 1].gameObject.SetActive(turnSpan > 1);
    for (int index = 1; index < fixedXAxisLabels.Count - 1; ++index)
      fixedXAxisLabels[index].gameObject.SetActive(turnSpan + 1 >= fixedXAxisLabels.Count);
    // Labels count from 1, not from rangeStart. For example, a span of 40 with 5 labels gives 1,
    // 11, 21, 31, 41.
    for (int index = 0; index < fixedXAxisLabels.Count; ++index)
      fixedXAxisLabels[index].text = Mathf.FloorToInt(index * labelStep * turnSpan + 1f).ToString();
  }
}
