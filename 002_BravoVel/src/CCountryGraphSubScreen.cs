/*
 * Draws one "Disease" line graph of the selected country's local history per turn. Initialise
 * creates the graph with three named series and their colours. Refresh then rebuilds the series
 * from CGameManager.game and pushes them to the graph. The series keys in AddGraph and
 * UpdateDatasets must match exactly.
 */
using System.Collections.Generic;
using UnityEngine;

public class CCountryGraphSubScreen : IGameSubScreen
{
	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(this.buttonGraph.onClick, new EventDelegate.Callback(this.GraphExpandClick));
		// Non-compliance uses lethalityGraphColour, Mortality Rate uses severityGraphColour and
		// Infection Rate uses infectGraphColour. The y range is fixed at 0 to 100.
		this.diseaseGraph = this.graphRenderer.AddGraph("Disease", this.graphRenderer.lineGraphPrefab, new Dictionary<string, Color>
		{
			{
				"Non-compliance",
				this.lethalityGraphColour
			},
			{
				"Mortality Rate",
				this.severityGraphColour
			},
			{
				"Infection Rate",
				this.infectGraphColour
			}
		}, new Vector2(0f, 100f));
		this.graphRenderer.SetLabels(CLocalisationManager.GetText("DAYS", CLocalisationManager.ETextType.EAllText, null), CLocalisationManager.GetText("IG_Effect", CLocalisationManager.ETextType.EAllText, null));
	}

	private void GraphExpandClick()
	{
		CUIManager.instance.OpenGraphScreen("Disease");
	}

	/// <summary>
	/// Without a local disease, the graph keeps its previous data. Each history entry adds one
	/// point per series, at its turn.
	/// </summary>
	public override void Refresh()
	{
		base.Refresh();
		LocalDisease localDisease = (this.gameScreen as CCountryScreen).LocalDisease;
		if (localDisease != null)
		{
			List<LocalGameStats> localHistory = CGameManager.game.GetLocalHistory(localDisease);
			float[] turns = new float[localHistory.Count];
			float[] infectionRates = new float[localHistory.Count];
			float[] mortalityRates = new float[localHistory.Count];
			float[] nonCompliances = new float[localHistory.Count];
			for (int i = 0; i < localHistory.Count; i++)
			{
				turns[i] = localHistory[i].turn;
				// Values are clamped to the graph's 0 to 100 range, so 112.5 is drawn as 100 and
				// −3 as 0.
				infectionRates[i] = Mathf.Clamp(localHistory[i].infectionRate, 0f, 100f);
				mortalityRates[i] = Mathf.Clamp(localHistory[i].mortalityRate, 0f, 100f);
				nonCompliances[i] = Mathf.Clamp(localHistory[i].nonCompliance, 0f, 100f);
			}
			this.diseaseGraph.UpdateDatasets(turns, new Dictionary<string, float[]>
			{
				{
					"Mortality Rate",
					mortalityRates
				},
				{
					"Non-compliance",
					nonCompliances
				},
				{
					"Infection Rate",
					infectionRates
				}
			});
		}
	}

	public GraphRenderer graphRenderer;

	[Header("UI Elements")]
	public GameObject graphParent;

	public GameObject bodyParent;

	public UIButton buttonGraph;

	[Header("Colours")]
	public Color infectColour;

	public Color severityColour;

	public Color lethalityColour;

	[Header("Graph Data Colours")]
	public Color infectGraphColour;

	public Color severityGraphColour;

	public Color lethalityGraphColour;

	private Graph diseaseGraph;

	public bool isCure;
}
