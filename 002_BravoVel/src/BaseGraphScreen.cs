/*
 * Base screen for graph views. It holds the inspector-set colours for each kind of plotted
 * statistic, the groups of toggle buttons and the GraphRenderer. It gives subclasses helpers to
 * hide one dataset or a whole graph. SetDatasetHidden forwards the call only when the renderer
 * knows the graph name, so unknown names are ignored without a message. SetWholeGraphVisible
 * pushes one visibility value onto a set of toggles and then onto the renderer, and it guards
 * against re-entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseGraphScreen : IGameScreen
{
    /// <summary>
    /// These colours are public serialised fields, so values set in the inspector override the
    /// defaults written here.
    /// </summary>
    [Header("Graph Data Colours")]
    public Color P1cureProgressColor     = Color.cyan;
    public Color P2cureProgressColor     = Color.cyan;
    public Color P1cureRequirementColor  = Color.blue;
    public Color P2cureRequirementColor  = Color.blue;
    public Color infectivityColor        = Color.magenta;
    public Color severityColor           = Color.yellow;
    public Color lethalityColor          = Color.red;
    public Color p2infectivityColor      = Color.magenta;
    public Color p2severityColor         = Color.yellow;
    public Color p2lethalityColor        = Color.red;
    public Color healthyColor            = Color.green;
    public Color infectedColor           = new Color(1.0f, 0.5f, 0.0f);
    public Color p1InfectedColor         = Color.red;
    public Color p2InfectedColor         = Color.yellow;
    public Color jointInfectedColor      = new Color(1.0f, 0.7f, 0.0f);
    public Color deadColor               = Color.black;
    public Color p1DeadColor             = Color.black;
    public Color p2DeadColor             = Color.grey;
    public Color zombieColor             = Color.green;
    public Color healthyApeColor         = Color.green;
    public Color infectedApeColor        = Color.grey;
    public Color deadApeColor            = Color.black;

    [Header("Graph Data Colors - Cure Mode")]
    public Color noIntelColor            = Color.grey;
	[Space]
    public Color recoveredColor          = Color.green;
	[Space]
    public Color freePopulationColor     = Color.blue;
    public Color lockdownPopulationColor  = Color.black;
	[Space]
    public Color infectionRateColor      = Color.magenta;
    public Color mortalityRateColor      = Color.yellow;
    public Color nonComplianceColor      = Color.magenta;
	[Space]
    public Color authorityColor          = Color.blue;
    [Space]
    public Color cureResearchColor       = Color.blue;
    public Color cureProductionColor     = Color.blue;

    [Header("Toggle Buttons")]
    [SerializeField]
    protected UIToggle[] toggleButtons;
    [SerializeField]
    protected UIToggle[] populationToggles;
    [SerializeField]
    protected UIToggle[] diseaseToggles;
    [SerializeField]
    protected UIToggle[] cureToggles;
    [Header("Contextual Toggle Buttons")]
    [SerializeField]
    protected GameObject zombieToggleContainer;
    [SerializeField]
    protected GameObject xenolithToggleContainer;
    [SerializeField]
    protected UIToggle[] xenolithToggles;

    [SerializeField]
    protected PanelSizeToggle xenolithToggleSet;
    [Header("Toggle Button Groups")]
    [SerializeField]
    protected PanelSizeToggle cureToggle;
    [SerializeField]
    protected PanelSizeToggle diseaseToggle;
    [SerializeField]
    protected PanelSizeToggle populationToggle;



    /// <summary>
    /// A keyed collection of toggle arrays; the setter is protected, so subclasses assign it.
    /// </summary>
    protected Dictionary<string, UIToggle[]> GraphToggles { get; set; }


    [Header("side-panel root elements (top-level elements)")]
    [SerializeField]
    protected GameObject[] rootElements;

    [SerializeField]
    protected GraphRenderer graphRenderer;

    /// <summary>
    /// Holds one list of float samples per statistic, and each list starts empty.
    /// </summary>
    protected class ProcessedStats
    {
        public List<float> scale         = new List<float>();
        public List<float> healthy       = new List<float>();
        public List<float> infected      = new List<float>();
        public List<float> zombie        = new List<float>();
        public List<float> dead          = new List<float>();
        public List<float> shared        = new List<float>();
        public List<float> infectivity   = new List<float>();
        public List<float> severity      = new List<float>();
        public List<float> lethality     = new List<float>();
        public List<float> geneticDomination = new List<float>();
        public List<float> cureProgressValues  = new List<float>();
        public List<float> cureRequirements = new List<float>();
        public List<float> cureProgressFullValues  = new List<float>();
        public List<float> cureRequirementsFullValues = new List<float>();
    }

    /// <summary>
    /// Re-entry guard for SetWholeGraphVisible; it is true only while that method is updating the
    /// toggles and the renderer.
    /// </summary>
    private bool suppressPopulationToggle = false;

    /// <summary>
    /// Empty hook for subclasses to override; calling the base version does nothing.
    /// </summary>
    protected virtual void ResetGraphs()
    {

    }

    protected void SetDatasetHidden(string graph, string dataset, bool hidden)
    {
        if (graphRenderer.Graphs.ContainsKey(graph))
        {
            graphRenderer.Graphs[graph].SetDatasetHidden(dataset, hidden);
        }
    }

    protected void SetWholeGraphVisible(string graphName, bool visible, UIToggle[] toggles) 
    {
        // A nested call that arrives while the flag is set returns at once, so if assigning toggle
        // values below leads back into this method, it neither loops nor overrides the outer call.
        if (suppressPopulationToggle)
        {
            return;
        }
        suppressPopulationToggle = true;
        foreach (UIToggle populationToggle in toggles)
        {
            // Inactive toggles keep their current value.
            if (populationToggle.gameObject.activeSelf)
            {
                populationToggle.value = visible;
            }
        }

        graphRenderer.SetGraphVisible(graphName, visible);

        suppressPopulationToggle = false;
    }
}
