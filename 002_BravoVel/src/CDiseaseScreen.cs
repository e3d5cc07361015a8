using UnityEngine;

/// <summary>
/// The disease's own screen: a tab per part of the tech tree (each toggle shows its sub-screen),
/// the DNA to spend, and the infectivity, severity and lethality bars, which preview the change
/// the selected tech would bring.
/// </summary>
public class CDiseaseScreen : IGameScreen
{
	/// <summary>The disease shown: the local player's, taken when the screen opens.</summary>
	public Disease disease;

	[Header("Tabs")]
	public UIToggle[] diseaseToggles;

	/// <summary>The sub-screen each toggle shows, in the same order.</summary>
	public IGameSubScreen[] tabSubScreens;

	[Header("Upgrade panel")]
	public CUpgradeSubScreen diseaseUpgradeScreen;
	public IGameSubScreen diseaseUpgradeDefault;

	[Header("Stats")]
	public UILabel dnaPoints;
	public UISlider infectivityBar;
	public UISlider severityBar;
	public UISlider lethalityBar;
	public UISlider infectivityPreviewBar;
	public UISlider severityPreviewBar;
	public UISlider lethalityPreviewBar;

	/// <summary>The stat total a full bar stands for.</summary>
	public float statMaximum = 50f;

	/// <summary>The tech being previewed, or null.</summary>
	public Technology previewTech { get; private set; }

	public override void Initialise()
	{
		base.Initialise();
		if (diseaseUpgradeScreen == null)
		{
			diseaseUpgradeScreen = subScreens.Find((IGameSubScreen s) => s is CUpgradeSubScreen) as CUpgradeSubScreen;
		}
		if (diseaseToggles != null)
		{
			for (int i = 0; i < diseaseToggles.Length; i++)
			{
				int tab = i;
				EventDelegate.Add(diseaseToggles[i].onChange, () => ToggleTab(tab));
			}
		}
		CActionManager.instance.AddListener("INPUT_DISEASE", GoToWorld, gameObject);
		CActionManager.instance.AddListener("INPUT_EXIT", GoToWorld, gameObject);
		CActionManager.instance.AddListener("INPUT_GOBACK", GoToWorld, gameObject);
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		if (b && CGameManager.localPlayerInfo != null)
		{
			disease = CGameManager.localPlayerInfo.disease;
		}
		base.SetActive(b);
		if (b)
		{
			PreviewTech(null);
			for (int i = 0; diseaseToggles != null && i < diseaseToggles.Length; i++)
			{
				if (diseaseToggles[i].value)
				{
					ToggleTab(i);
					break;
				}
			}
		}
	}

	private void Update()
	{
		if (disease != null && dnaPoints != null)
		{
			dnaPoints.text = disease.evoPoints.ToString();
		}
	}

	/// <summary>Shows the tab's sub-screen when its toggle turns on.</summary>
	private void ToggleTab(int tab)
	{
		if (!diseaseToggles[tab].value || tabSubScreens == null || tab >= tabSubScreens.Length || tabSubScreens[tab] == null)
		{
			return;
		}
		SetActiveSubScreen(tabSubScreens[tab]);
		Accessibility.AccessibilityMgr.OnTabSwitched(this);
	}

	/// <summary>The bars show the disease now, and the preview bars it with the tech evolved.</summary>
	public void PreviewTech(Technology tech)
	{
		previewTech = tech;
		if (tech != null)
		{
			Accessibility.AccessibilityMgr.OnTechPreviewed(this, tech);
		}
		if (disease == null)
		{
			return;
		}
		bool adds = tech != null && !disease.IsTechEvolved(tech);
		SetBars(infectivityBar, infectivityPreviewBar, disease.globalInfectiousnessMax, adds ? tech.changeToInfectiousness : 0f);
		SetBars(severityBar, severityPreviewBar, disease.globalSeverityMax, adds ? tech.changeToSeverity : 0f);
		SetBars(lethalityBar, lethalityPreviewBar, disease.globalLethalityMax, adds ? tech.changeToLethality : 0f);
	}

	private void SetBars(UISlider bar, UISlider preview, float value, float change)
	{
		if (bar != null)
		{
			bar.value = Mathf.Clamp01(value / statMaximum);
		}
		if (preview != null)
		{
			preview.value = Mathf.Clamp01((value + change) / statMaximum);
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		PreviewTech(previewTech);
	}

	/// <summary>Back to where the disease screen was opened from.</summary>
	private void GoToWorld(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START)
		{
			// Through the screen's Back button, where the scene has one: Back to the world (14B) waits for its click.
			CUIManager.instance.GoBack(this);
		}
	}
}
