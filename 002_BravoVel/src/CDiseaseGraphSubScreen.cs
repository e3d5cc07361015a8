/*
 * Plots a disease's per-turn history as a line graph through a GraphRenderer. Initialise registers
 * one graph whose series names depend on isCure. Refresh reads the disease from the owning
 * CDiseaseScreen and rebuilds the graph with a fourth series whenever the disease's xenolith flag
 * changes. It then copies every GameStats entry into parallel arrays and pushes them by series
 * name. The dataset keys passed to UpdateDatasets must match the names registered with AddGraph,
 * so the two places have to change together.
 */
using UnityEngine;
using System.Collections.Generic;

public class CDiseaseGraphSubScreen : IGameSubScreen 
{
	public GraphRenderer graphRenderer; // main script that renders the graph
	
	[Header("UI Elements")]
	public GameObject graphParent; // parent object for graph UI graphics - can be turned on or off depending on user's selected view 
	public GameObject bodyParent;  // parent object for disease body UI graphics - can be turned on or off depending on user's selected view 
	public UIButton buttonGraph;
	
	[Header("Colours")]
	public Color infectColour;
	public Color severityColour;
	public Color lethalityColour;
	
	[Header("Graph Data Colours")]
	public Color infectGraphColour;
	public Color severityGraphColour;
	public Color lethalityGraphColour;
	public Color xenoformingGraphColour;

	public GameObject graphBackground;
	public GameObject graphBackgroundXeno;
	public GameObject labelXeno;
	public GameObject keyXeno;

	/// <summary>
	/// Reassigned by Refresh each time the xenolith mode flips, after graphRenderer.ResetGraphs has
	/// been called.
	/// </summary>
	private Graph diseaseGraph; // disease graph object
	
	/// <summary>
	/// Xenolith state the current graph was built for. It starts false, matching the three-series
	/// graph that Initialise creates for the non-cure case, so a non-xenolith disease causes no
	/// rebuild on the first Refresh.
	/// </summary>
	private bool isXenolith;

	// If this is the screen for a cure, this will be true
	public bool isCure;
	
	public override void Initialise()
	{
		base.Initialise();
		
		if (isCure)
		{
			// The cure variant relabels the same three series and passes an explicit Vector2(0,
			// 100), which the non-cure three-series graph leaves out.
			diseaseGraph = graphRenderer.AddGraph("Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color> { {"Non-compliance", lethalityGraphColour}, {"Mortality Rate", severityGraphColour}, {"Infection Rate", infectGraphColour} }, new Vector2(0, 100));
		}
		else
		{
			diseaseGraph = graphRenderer.AddGraph("Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color> { {"Lethality", lethalityGraphColour}, {"Severity", severityGraphColour}, {"Infectivity", infectGraphColour} }); 
		}

		// Only labelXeno is null-checked, so keyXeno and both backgrounds must be assigned
		// whenever labelXeno is.
		if (labelXeno != null)
		{
			labelXeno.SetActive(false);
			keyXeno.SetActive(false);
			graphBackgroundXeno.SetActive(false);
			graphBackground.SetActive(true);
		}

		// Set labels
		graphRenderer.SetLabels(CLocalisationManager.GetText("DAYS"), CLocalisationManager.GetText("IG_Effect"));
	}
	
	public override void Refresh()
	{
		base.Refresh();
		
		// Requires the owning gameScreen to be a CDiseaseScreen; with any other type the as-cast
		// yields null and reading disease throws.
		Disease d = (gameScreen as CDiseaseScreen).disease;
		if (d != null)
		{
			// Cure screens never switch to the xenolith layout. The rebuild runs only when the
			// flag changes, so repeated refreshes keep reusing the same graph object.
			if (!isCure && d.isXenolithType != isXenolith)
			{
				isXenolith = d.isXenolithType;
				graphRenderer.ResetGraphs();

				if (isXenolith)
				{
					diseaseGraph = graphRenderer.AddGraph("Xenolith", graphRenderer.lineGraphPrefab, new Dictionary<string, Color> { {"Lethality", lethalityGraphColour}, {"Severity", severityGraphColour}, {"Infectivity", infectGraphColour}, {"Xeno-forming", xenoformingGraphColour} }, new Vector2(0, 100) ); 
					
					if (labelXeno != null)
					{
						labelXeno.SetActive(true);
						keyXeno.SetActive(true);
						graphBackgroundXeno.SetActive(true);
						graphBackground.SetActive(false);
					}
				}
				else
				{
					diseaseGraph = graphRenderer.AddGraph("Disease", graphRenderer.lineGraphPrefab, new Dictionary<string, Color> { {"Lethality", lethalityGraphColour}, {"Severity", severityGraphColour}, {"Infectivity", infectGraphColour} }); 
					
					if (labelXeno != null)
					{
						labelXeno.SetActive(false);
						keyXeno.SetActive(false);
						graphBackgroundXeno.SetActive(false);
						graphBackground.SetActive(true);
					}
				}
			}

			// Entry i of the history fills index i of each array, so the arrays stay aligned by
			// turn.
			List<GameStats> history = CGameManager.game.GetHistory(d);
			
			float[] turns = new float[history.Count];
			float[] infectivity = new float[history.Count];
			float[] severity = new float[history.Count];
			float[] lethality = new float[history.Count];
			float[] xenoprogress = new float[history.Count];

			for (int i = 0; i < history.Count; i++)
			{
				turns[i] = history[i].turn;
				infectivity[i] = history[i].infectiousness;
				severity[i] = history[i].severity;
				lethality[i] = history[i].lethality;
				// Crystal terrain progress is gathered on every refresh, but it is only plotted in
				// xenolith mode.
				xenoprogress[i] = history[i].crystalTerrainWeightedAvg;
			}
			
			if (isCure)
			{
				// Cure mapping: severity feeds "Mortality Rate", lethality feeds "Non-compliance"
				// and infectivity feeds "Infection Rate".
				diseaseGraph.UpdateDatasets(turns, new Dictionary<string, float[]> { {"Mortality Rate", severity}, {"Non-compliance", lethality}, {"Infection Rate", infectivity} });
			}
			else
			{
				if (isXenolith)
				{
					diseaseGraph.UpdateDatasets(turns, new Dictionary<string, float[]> { {"Infectivity", infectivity}, {"Severity", severity}, {"Lethality", lethality}, {"Xeno-forming", xenoprogress} });
				}
				else
				{
					diseaseGraph.UpdateDatasets(turns, new Dictionary<string, float[]> { {"Infectivity", infectivity}, {"Severity", severity}, {"Lethality", lethality}});
				}
			}
		}
	}
}
