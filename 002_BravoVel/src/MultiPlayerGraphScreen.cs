/*
 * Builds a two-player statistics screen by registering six graphs with the renderer and mapping
 * each graph id to the group of toggles that controls it. The graphs are a population area graph
 * plus line graphs for each player's disease stats, genetic dominance and each player's cure.
 * Graph creation is lazy: Setup clears a flag, and DoLazyGraphInit must run before GraphToggles is
 * read by SetGraphExclusive or by the toggle replay in SetActive. RefreshData passes both players'
 * diseases to the renderer along with MultiPlayerGraphUpdate. That callback turns each disease's
 * history into cached ProcessedStats lists and writes them into the graph datasets. The two
 * disease graphs share one Y range, and so do the two cure graphs, so both players' lines are
 * scaled alike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MultiPlayerGraphScreen : BaseGraphScreen
{
    [Header("Additional toggles for Multiplayer")]
    [SerializeField]
    protected UIToggle[] p2DiseaseToggles;
    [SerializeField]
    protected UIToggle[] geneticDominationToggles;
    [SerializeField]
    protected UIToggle[] cureP2Toggles;
    [SerializeField]
    protected PanelSizeToggle p2DiseaseToggle;
    [SerializeField]
    protected PanelSizeToggle geneticDominationToggle;
    [SerializeField]
    protected PanelSizeToggle cureP2Toggle;

    /// <summary>
    /// Cached per-player conversion buffers reused across refreshes; ResetGraphs sets them to null,
    /// and RecycleStatsContainer recreates and grows them as needed.
    /// </summary>
    private ProcessedStats p1Processed;
    private ProcessedStats p2Processed;

    /// <summary>
    /// False after Setup; DoLazyGraphInit sets it to true once the graphs have been added.
    /// </summary>
    private bool graphsInitialised;

    public override void Setup()
    {
        // Clearing the flag before ResetGraphs means the next activation or SetGraphExclusive call
        // rebuilds every graph and the GraphToggles map.
        graphsInitialised = false;
        ResetGraphs();
    }

    public override void Initialise()
    {
        base.Initialise();
        // Clearing onChange first leaves HandleMPSeriesToggleChange as the only handler on each
        // toggle, so no earlier handler runs alongside it.
        foreach (UIToggle toggle in toggleButtons)
        {
            toggle.onChange.Clear();
            EventDelegate.Add(toggle.onChange, new EventDelegate.Callback(HandleMPSeriesToggleChange));
        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        // Order matters: the graphs must exist before the current toggle values are replayed onto
        // them, and the data refresh comes last so Refresh runs with visibility already applied.
        if (active)
        {
            DoLazyGraphInit();
            SetTogglesState(toggleButtons);
            RefreshData();
        }
    }

    protected override void ResetGraphs()
    {
        graphRenderer.ResetGraphs();

        p1Processed = null;
        p2Processed = null;
    }

    public void SetGraphExclusive(string graph)
    {
        DoLazyGraphInit();
        // Every active toggle in toggleButtons is switched off and its dataset hidden before the
        // chosen group is switched back on.
        SetTogglesState(toggleButtons, false);

        // Single-player style names are translated to multiplayer ids, and any other name is used
        // as it stands. For example, "Disease" becomes "MP_P1_Disease" and "MP_P2_Cure" passes
        // through unchanged. A name missing from GraphToggles makes the dictionary indexer throw
        // KeyNotFoundException.
        string id = graph;
        if (graph == "Population") id = "MP_Population";
        else if (graph == "Disease") id = "MP_P1_Disease";
        else if (graph == "Cure") id = "MP_Cure";

        UIToggle[] toggles = GraphToggles[id];
        SetTogglesState(toggles, true);

        OpenAllAccordianGroups(true);
        RefreshData();
    }

    protected void OpenAllAccordianGroups(bool b)
    {
        populationToggle.SetOpen(b);
        diseaseToggle.SetOpen(b);
        p2DiseaseToggle.SetOpen(b);
        cureToggle.SetOpen(b);
        cureP2Toggle.SetOpen(b);
    }

    protected void DoLazyGraphInit()
    {
        // Runs its body once per Setup; later calls do nothing until Setup clears the flag again.
        if (!graphsInitialised)
        {
            InitMultiPlayerGraph();

            // The root elements are activated only after every graph has been added.
            foreach (var rootElement in rootElements)
            {
                rootElement.SetActive(true);
            }
            graphsInitialised = true;
        }
    }

    protected void RefreshData()
    {
        List<Disease> diseases = GetPlayerDiseases();
        // Whether the zombie toggles appear depends only on the local player's disease at index 0.
        bool isZombie = diseases[0].diseaseType == Disease.EDiseaseType.NECROA;
        zombieToggleContainer.SetActive(isZombie);
        graphRenderer.RefreshData(diseases, MultiPlayerGraphUpdate);
    }

    /// <summary>
    /// Order is significant: index 0 is the local player and index 1 the opponent, and
    /// MultiPlayerGraphUpdate reads them in that order as p1 and p2.
    /// </summary>
    protected List<Disease> GetPlayerDiseases()
    {
        List<Disease> diseases = new List<Disease>();
        diseases.Add(CGameManager.game.GetMyDisease());
        diseases.Add(CGameManager.game.GetTheirDisease());
        return diseases;
    }

    protected void InitMultiPlayerGraph()
    {
        // A fresh map is built on each initialisation, replacing whatever the base class or an
        // earlier init stored.
        GraphToggles = new Dictionary<string, UIToggle[]>();

        graphRenderer.SetLabels("Time", "");

        //  MP Population
        graphRenderer.AddGraph("MP_Population", graphRenderer.areaGraphPrefab, new Dictionary<string, Color>()
        {
            { "P1_Dead", p1DeadColor },
            { "P1_Infected", p1InfectedColor },
            { "Joint_Infected", jointInfectedColor },
            { "P2_Infected", p2InfectedColor },
            { "Healthy", healthyColor },
        });
        GraphToggles["MP_Population"] = populationToggles;

        //  MP P1 Disease
        graphRenderer.AddGraph("MP_P1_Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
        {
            { "Infectivity", infectivityColor },
            { "Severity", severityColor },
            { "Lethality", lethalityColor }
        });
        GraphToggles["MP_P1_Disease"] = diseaseToggles;

        //  MP P2 Disease
        graphRenderer.AddGraph("MP_P2_Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
        {
            { "P2Infectivity", p2infectivityColor},
            { "P2Severity", p2severityColor},
            { "P2Lethality", p2lethalityColor}
        });
        GraphToggles["MP_P2_Disease"] = p2DiseaseToggles;

        //  MP Genetic Dominance
        graphRenderer.AddGraph("MP_GeneticDominance", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
        {
            { "Player", infectivityColor },
            { "Enemy", severityColor }
        });
        GraphToggles["MP_GeneticDominance"] = geneticDominationToggles;

        //  MP P1 Cure
        graphRenderer.AddGraph("MP_Cure", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
        {
            { "P1_Cure_Progress", P1cureProgressColor },
            { "P1_Cure_Requirements", P1cureRequirementColor }
        });
        GraphToggles["MP_Cure"] = cureToggles;

        //  MP P2 Cure
        graphRenderer.AddGraph("MP_P2_Cure", graphRenderer.lineGraphPrefab, new Dictionary<string, Color>()
        {
            { "P2_Cure_Progress", P2cureProgressColor },
            { "P2_Cure_Requirements", P2cureRequirementColor }
        });
        GraphToggles["MP_P2_Cure"] = cureP2Toggles;
    }

    /// <summary>
    /// Works out which graph a toggle belongs to from its own name, its parent's name, or its
    /// great-grandparent's name, then shows or hides that graph or dataset. A toggle matching none
    /// of the branches changes nothing. UIToggle.current must be set, and its transform must have
    /// three ancestor levels, or reading the names throws a NullReferenceException.
    /// </summary>
    private void HandleMPSeriesToggleChange()
    {
        string name = UIToggle.current.name;
        string parentName = UIToggle.current.transform.parent.name;
        // transform.parent.parent.parent is the great-grandparent, the panel that groups a graph's
        // data toggles.
        string grandparentName = UIToggle.current.transform.parent.parent.parent.name;
        bool value = UIToggle.current.value;

        // Since && binds tighter than ||, each name is paired with its own parent. The same toggle
        // name under different parents therefore still maps to the population graph. Healthy and
        // Zombie match on their name alone.
        if (name == "Toggle_Graph_Population_Healthy" ||
            name == "Toggle_Graph_Population_Infected" && parentName == "01 Graph_Data_P1_Population_Infected" ||
            name == "Toggle_Graph_Population_Infected" && parentName == "02 Graph_Data_P2_Population_Infected" ||
            name == "Toggle_Graph_Population_Infected" && parentName == "03 Graph_Data_Joint_Infected" ||
            name == "Toggle_Graph_Population_Dead" && parentName == "04 Graph_Data_P1_Disease_Dead" ||
            name == "Toggle_Graph_Population_Dead" && parentName == "05 Graph_Data_P2_Disease_Dead" ||
            name == "Toggle_Graph_Population_Zombie")
        {
            SetWholeGraphVisible("MP_Population", value, populationToggles);
        }
        else if (grandparentName == "2MP_Graph_P1_Disease_Data")
        {
            SetWholeGraphVisible("MP_P1_Disease", value, diseaseToggles);
        }
        else if (grandparentName == "3MP_Graph_P2_Disease_Data")
        {
            SetWholeGraphVisible("MP_P2_Disease", value, p2DiseaseToggles);
        }
        else if (name == "Toggle_Graph_GenDom_Player")
        {
            // The toggle value means shown, so it is inverted to pass as the hidden flag.
            SetDatasetHidden("MP_GeneticDominance", "Player", !value);
        }
        else if (name == "Toggle_Graph_GenDom_Enemy")
        {
            SetDatasetHidden("MP_GeneticDominance", "Enemy", !value);
        }
        else if (grandparentName == "5MP_Graph_P1_Cure_Data")
        {
            SetWholeGraphVisible("MP_Cure", value, cureToggles);
        }
        else if (grandparentName == "6MP_Graph_P2_Cure_Data")
        {
            SetWholeGraphVisible("MP_P2_Cure", value, cureP2Toggles);
        }


    }

    /// <summary>
    /// Replays each active toggle's current value through the change handler. It sets
    /// UIToggle.current temporarily, because the handler reads only that static, and then resets it
    /// to null. Inactive toggles are skipped.
    /// </summary>
    private void SetTogglesState(UIToggle[] group)
    {
        foreach (UIToggle toggle in group)
        {
            if (toggle.gameObject.activeSelf)
            {
                UIToggle.current = toggle;
                HandleMPSeriesToggleChange();
                UIToggle.current = null;
            }
        }
    }

    /// <summary>
    /// Writes the given state to every active toggle in the group and hides or shows the matching
    /// dataset by the toggle's name.
    /// </summary>
    protected void SetTogglesState(UIToggle[] group, bool state)
    {
        foreach (UIToggle toggle in group)
        {
            if (toggle.gameObject.activeSelf)
            {
                toggle.value = state;
                ToggleDataset(toggle.name, !state);
            }
        }
    }

    /// <summary>
    /// Maps a toggle name to one dataset on the "Cure" or "Disease" graph id; any name not listed
    /// here is ignored.
    /// </summary>
    protected void ToggleDataset(string name, bool hidden)
    {
        if (name == "Toggle_Graph_Cure_Requirement")
        {
            SetDatasetHidden("Cure", "Cure Requirements", hidden);
        }
        else if (name == "Toggle_Graph_Cure_Research")
        {
            SetDatasetHidden("Cure", "Cure Progress", hidden);
        }
        else if (name == "Toggle_Graph_Infectivity")
        {
            SetDatasetHidden("Disease", "Infectivity", hidden);
        }
        else if (name == "Toggle_Graph_Severity")
        {
            SetDatasetHidden("Disease", "Severity", hidden);
        }
        else if (name == "Toggle_Graph_Lethality")
        {
            SetDatasetHidden("Disease", "Lethality", hidden);
        }
    }
    /// <summary>
    /// Rebuilds every multiplayer graph from both players' game history. If the game or either
    /// disease is missing, it shows the insufficient-data object and returns.
    /// </summary>
    private void MultiPlayerGraphUpdate(List<Disease> diseases, GameObject insufficientData, List<UILabel> xAxisLabels, List<UILabel> fixedXAxisLabels, GraphRenderer context)
    {
        bool canDrawGraph = true;
        canDrawGraph = CGameManager.game != null && diseases.Count >= 2 && diseases[0]!=null && diseases[1]!=null;

        insufficientData.SetActive(!canDrawGraph);

        if (!canDrawGraph)
            return;

        Disease p1Disease = diseases[0];
        Disease p2Disease = diseases[1];

        List<GameStats> p1stats = CGameManager.game.GetHistory(p1Disease);
        List<GameStats> p2stats = CGameManager.game.GetHistory(p2Disease);

        //  Determine maximum cure requirements across both sets of stats
        //  Saves triple iteration
        float cureRequirementMax = 0.0f;

        // The first p1 entry seeds the maximum with its requirement even when that is below zero.
        // After that, the running maximum covers both requirements and progress for both players.
        // Example: p1 requirements [50, 80] with progress [10, 90], and p2 requirement [70] with
        // progress [30], give 90. If p1 has no entries, the p2 loop starts from 0.
        for (int i = 0; i < p1stats.Count; i++)
        {
            if(i == 0 || p1stats[i].cureRequirements > cureRequirementMax)
            {
                cureRequirementMax = p1stats[i].cureRequirements;
            }
            if(p1stats[i].cureProgress > cureRequirementMax)
            {
                cureRequirementMax = p1stats[i].cureProgress;
            }
        }

        for (int i = 0; i < p2stats.Count; i++)
        {
            if(p2stats[i].cureRequirements > cureRequirementMax)
            {
                cureRequirementMax = p2stats[i].cureRequirements;
            }
            if (p2stats[i].cureProgress > cureRequirementMax)
            {
                cureRequirementMax = p2stats[i].cureProgress;
            }
        }

        // Raising the maximum to at least 1 keeps the divisions in ProcessStats finite. With all
        // zeros the maximum is 1 and every percentage is 0.
        cureRequirementMax = Mathf.Max(cureRequirementMax, 1);

        //  Convert stats into graph data
        RecycleStatsContainer(ref p1Processed, p1stats.Count);
        // ProcessStats writes by index, so the container must already hold at least stats.Count
        // entries, which the RecycleStatsContainer call just above ensures.
        ProcessStats(ref p1Processed, p1stats, cureRequirementMax);

        RecycleStatsContainer(ref p2Processed, p2stats.Count);
        ProcessStats(ref p2Processed, p2stats, cureRequirementMax);

        //  Destructuring
        float[] p1Infected = p1Processed.infected.ToArray();
        float[] p2Infected = p2Processed.infected.ToArray();
        // The joint-infected series comes from the local player's shared population figures only.
        float[] jointInfected = p1Processed.shared.ToArray();
        float[] p1Dead = p1Processed.dead.ToArray();

        //  MP Population Graph
        Graph mpPopulation = graphRenderer.Graphs["MP_Population"];

        // Every population dataset uses p1's turns as X except P2_Infected, which uses p2's turns.
        mpPopulation.Datasets["Healthy"].XData = p1Processed.scale.ToArray();
        mpPopulation.Datasets["Healthy"].YData = p1Processed.healthy.ToArray();

        mpPopulation.Datasets["P2_Infected"].XData = p2Processed.scale.ToArray();
        mpPopulation.Datasets["P2_Infected"].YData = p2Infected;

        mpPopulation.Datasets["Joint_Infected"].XData = p1Processed.scale.ToArray();
        mpPopulation.Datasets["Joint_Infected"].YData = jointInfected;

        mpPopulation.Datasets["P1_Infected"].XData = p1Processed.scale.ToArray();
        mpPopulation.Datasets["P1_Infected"].YData = p1Infected;

        mpPopulation.Datasets["P1_Dead"].XData = p1Processed.scale.ToArray();
        mpPopulation.Datasets["P1_Dead"].YData = p1Dead;

        mpPopulation.Valid = mpPopulation.Refresh();

        //  MP P1 Disease Graph
        LineGraph mpp1Disease = (LineGraph)graphRenderer.Graphs["MP_P1_Disease"];

        mpp1Disease.Datasets["Infectivity"].XData = p1Processed.scale.ToArray();
        mpp1Disease.Datasets["Infectivity"].YData = p1Processed.infectivity.ToArray();

        mpp1Disease.Datasets["Severity"].XData = p1Processed.scale.ToArray();
        mpp1Disease.Datasets["Severity"].YData = p1Processed.severity.ToArray();

        mpp1Disease.Datasets["Lethality"].XData = p1Processed.scale.ToArray();
        mpp1Disease.Datasets["Lethality"].YData = p1Processed.lethality.ToArray();

        //  MP P2 Disease Graph
        LineGraph mpp2Disease = (LineGraph)graphRenderer.Graphs["MP_P2_Disease"];

        mpp2Disease.Datasets["P2Infectivity"].XData = p2Processed.scale.ToArray();
        mpp2Disease.Datasets["P2Infectivity"].YData = p2Processed.infectivity.ToArray();

        mpp2Disease.Datasets["P2Severity"].XData = p2Processed.scale.ToArray();
        mpp2Disease.Datasets["P2Severity"].YData = p2Processed.severity.ToArray();

        mpp2Disease.Datasets["P2Lethality"].XData = p2Processed.scale.ToArray();
        mpp2Disease.Datasets["P2Lethality"].YData = p2Processed.lethality.ToArray();

        //  Set range of aggregated the two datasets
        var diseaseRange = new Dataseries.DataRange();

        // Setting yRange before Refresh makes LineGraph.Refresh skip building its own range from
        // the visible lines. Refresh also sets yRange back to null afterwards, so it must be
        // assigned again before every Refresh. Both graphs get the same range object, so their
        // lines share one scale.
        foreach (KeyValuePair<string, Dataseries> pair in mpp1Disease.Datasets)
        {
            diseaseRange.Include(pair.Value.YRange);
        }
        foreach (KeyValuePair<string, Dataseries> pair in mpp2Disease.Datasets)
        {
            diseaseRange.Include(pair.Value.YRange);
        }
        mpp1Disease.yRange = diseaseRange;
        mpp2Disease.yRange = diseaseRange;

        mpp1Disease.Valid = mpp1Disease.Refresh();
        mpp2Disease.Valid = mpp2Disease.Refresh();

        //  Genetic Domination
        Graph geneticDomination = graphRenderer.Graphs["MP_GeneticDominance"];

        geneticDomination.Datasets["Player"].XData = p1Processed.scale.ToArray();
        geneticDomination.Datasets["Player"].YData = p1Processed.geneticDomination.ToArray();

        geneticDomination.Datasets["Enemy"].XData = p2Processed.scale.ToArray();
        geneticDomination.Datasets["Enemy"].YData = p2Processed.geneticDomination.ToArray();

        // No shared range is set for genetic dominance, so its Refresh works from its own
        // datasets.
        geneticDomination.Valid = geneticDomination.Refresh();

        //  MP Cure
        LineGraph mpCure = (LineGraph)graphRenderer.Graphs["MP_Cure"];

        mpCure.Datasets["P1_Cure_Progress"].XData = p1Processed.scale.ToArray();
        mpCure.Datasets["P1_Cure_Progress"].YData = p1Processed.cureProgressValues.ToArray();

        mpCure.Datasets["P1_Cure_Requirements"].XData = p1Processed.scale.ToArray();
        mpCure.Datasets["P1_Cure_Requirements"].YData = p1Processed.cureRequirements.ToArray();

        //  MP P2 Cure
        LineGraph mpP2Cure = (LineGraph)graphRenderer.Graphs["MP_P2_Cure"];

        mpP2Cure.Datasets["P2_Cure_Progress"].XData = p2Processed.scale.ToArray();
        mpP2Cure.Datasets["P2_Cure_Progress"].YData = p2Processed.cureProgressValues.ToArray();

        mpP2Cure.Datasets["P2_Cure_Requirements"].XData = p2Processed.scale.ToArray();
        mpP2Cure.Datasets["P2_Cure_Requirements"].YData = p2Processed.cureRequirements.ToArray();

        //  Set cure range of aggregated the two datasets
        var cureRange = new Dataseries.DataRange();

        foreach (KeyValuePair<string, Dataseries> pair in mpCure.Datasets)
        {
            cureRange.Include(pair.Value.YRange);
        }
        foreach (KeyValuePair<string, Dataseries> pair in mpP2Cure.Datasets)
        {
            cureRange.Include(pair.Value.YRange);
        }
        // As with the disease graphs, one combined range scales both players' cure lines alike.
        mpCure.yRange = cureRange;
        mpP2Cure.yRange = cureRange;

        mpCure.Valid = mpCure.Refresh();
        mpP2Cure.Valid = mpP2Cure.Refresh();

        //  Update x-axis labels
        if (p1stats.Count == 0) return;
        // The axis span uses only p1's first and last turns, and is skipped when p1 has no
        // history.
        int rangeEnd = p1stats[p1stats.Count - 1].turn;
        int rangeStart = p1stats[0].turn;

        UpdateAxisLabels(rangeStart, rangeEnd, xAxisLabels, fixedXAxisLabels);
    }

    //  Local processed stat cache
    private void RecycleStatsContainer(ref ProcessedStats result, int toSize)
    {
        // Created lazily; each list only grows, reaching the largest size requested so far.
        if (result == null) result = new ProcessedStats();

        // All lists are grown together, so every list keeps the same length as scale.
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
            result.geneticDomination.Add(0.0f);

            result.shared.Add(0.0f);
        }
    }

    private void ProcessStats(ref ProcessedStats result, List<GameStats> stats, float maxRequirements)
    {
        if (stats.Count == 0) return;

        for (int i = 0; i < stats.Count; i++)
        {
            // Each history entry must be an MPGameStats, or the cast throws InvalidCastException.
            MPGameStats stat = (MPGameStats)stats[i];

            result.scale[i] = stat.turn;
            // Disease stats are clamped to the range 0 to 200 before plotting.
            result.infectivity[i] = Mathf.Clamp(stat.infectiousness, 0, 200);
            result.severity[i] = Mathf.Clamp(stat.severity, 0, 200);
            result.lethality[i] = Mathf.Clamp(stat.lethality, 0, 200);

            // Cure values become a percentage of the shared maximum, rounded down. For example,
            // progress 45 with a maximum of 90 gives 50. The Full lists keep the floored raw
            // amounts.
            result.cureProgressValues[i] = Mathf.FloorToInt(100.0f * stat.cureProgress / maxRequirements);
            result.cureProgressFullValues[i] = Mathf.FloorToInt(stat.cureProgress);

            result.cureRequirements[i] = Mathf.Floor(100.0f * stat.cureRequirements / maxRequirements);
            result.cureRequirementsFullValues[i] = Mathf.Floor(stat.cureRequirements);

            result.geneticDomination[i] = stat.geneticDomination;

            // The population split comes from the multiplayer Population model, using its Fudged
            // figures for each demographic.
            Population pop = new Population(stat, Population.Type.Multiplayer);
            result.healthy[i] = pop.Fudged[Population.Demographic.Healthy];
            result.infected[i] = pop.Fudged[Population.Demographic.Infected];
            result.dead[i] = pop.Fudged[Population.Demographic.Dead];
            result.shared[i] = pop.Fudged[Population.Demographic.Shared];
        }
    }

    private void UpdateAxisLabels(int rangeStart, int rangeEnd, List<UILabel> xAxisLabels, List<UILabel> fixedXAxisLabels)
    {
        //  Destroy old dynamic labels
        foreach (UILabel label in xAxisLabels)
        {
            Destroy(label);
        }

        // The fixed labels are spaced evenly across the span. For example, 5 labels give an
        // increment of 0.25, and with a range of 40 turns the texts are 1, 11, 21, 31 and 41.
        float increment = 1.0f / (fixedXAxisLabels.Count - 1);
        int range = rangeEnd - rangeStart;

        // The first and last labels appear only when the history spans more than one turn.
        fixedXAxisLabels[0].gameObject.SetActive(range > 1);
        fixedXAxisLabels[fixedXAxisLabels.Count - 1].gameObject.SetActive(range > 1);

        for (int i = 1; i < fixedXAxisLabels.Count - 1; i++)
        {
            // The middle labels are hidden when there are fewer turn steps than labels. For
            // example, a range of 3 with 5 labels gives 4 < 5, so they are hidden.
            if (range + 1 < fixedXAxisLabels.Count)
            {
                fixedXAxisLabels[i].gameObject.SetActive(false);
            }
            else
            {
                fixedXAxisLabels[i].gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < fixedXAxisLabels.Count; i++)
        {
            // The texts count from 1 relative to the start of the range rather than from
            // rangeStart, and are floored to whole numbers.
            fixedXAxisLabels[i].text = Mathf.FloorToInt(i * increment * range + 1).ToString();
        }
    }
}
