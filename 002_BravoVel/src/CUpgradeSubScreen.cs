using BravoVel;
using UnityEngine;

/// <summary>
/// The panel of the tech selected on the disease screen: name, description, evolve cost and
/// whether it can be evolved or devolved now. Its buttons evolve or devolve that tech.
/// </summary>
public class CUpgradeSubScreen : IGameSubScreen
{
	public UILabel techTitle;
	public UILabel techDescription;
	public UILabel techCost;
	public UIButton evolveButton;
	public UIButton deEvolveButton;

	private TechHex mHex;
	private Technology mTech;
	private Disease mDisease;

	/// <summary>
	/// Whether the tutorial lets a tech be picked now. In the cure tutorial picking waits while a
	/// lesson is showing, unless the lesson frees the choice.
	/// </summary>
	public static bool CanSelectTech(Technology tech)
	{
		if (tech == null || !CGameManager.IsCureTutorialGame)
		{
			return true;
		}
		return TutorialSystem.CureTutorialFreeTechSelection || TutorialSystem.CureTutorialDisableTechRestrictions || !TutorialSystem.IsModuleActive("");
	}

	public override void Initialise()
	{
		base.Initialise();
		if (evolveButton != null)
		{
			EventDelegate.Add(evolveButton.onClick, () => OnClickEvolve(gameObject));
		}
		if (deEvolveButton != null)
		{
			EventDelegate.Add(deEvolveButton.onClick, () => OnClickDeEvolve(gameObject));
		}
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
	}

	/// <summary>Shows the tech (null shows nothing) as the disease sees it.</summary>
	public void SetUpgrade(TechHex hex, Technology tech, Disease disease)
	{
		mHex = hex;
		mTech = tech;
		mDisease = disease;
		Accessibility.AccessibilityMgr.OnUpgradePanel(this, hex, tech, disease);
		Refresh();
	}

	public override void Refresh()
	{
		base.Refresh();
		bool shown = mTech != null && mDisease != null;
		bool evolved = shown && mDisease.IsTechEvolved(mTech);
		if (techTitle != null)
		{
			techTitle.text = shown ? CLocalisationManager.GetText(mTech.name) : "";
		}
		if (techDescription != null)
		{
			techDescription.text = shown ? CLocalisationManager.GetText(mTech.description) : "";
		}
		if (techCost != null)
		{
			techCost.text = !shown ? "" : (evolved ? mDisease.GetDeEvolveCost(mTech) : mDisease.GetEvolveCost(mTech)).ToString();
		}
		if (evolveButton != null)
		{
			evolveButton.isEnabled = shown && !evolved && !mTech.padlocked && mDisease.CanEvolve(mTech) && mDisease.GetEvolveCost(mTech) <= mDisease.evoPoints;
		}
		if (deEvolveButton != null)
		{
			deEvolveButton.isEnabled = shown && evolved && mDisease.CanDeEvolve(mTech) && mDisease.GetDeEvolveCost(mTech) <= mDisease.evoPoints;
		}
	}

	/// <summary>Evolves the shown tech when the disease can and has the DNA; go is the clicked object.</summary>
	public void OnClickEvolve(GameObject go)
	{
		if (mTech == null || mDisease == null || mDisease.IsTechEvolved(mTech))
		{
			return;
		}
		int cost = mDisease.GetEvolveCost(mTech);
		if (!mDisease.CanEvolve(mTech) || mTech.padlocked || cost > mDisease.evoPoints)
		{
			Sfx("aafail");
			return;
		}
		mDisease.EvolveTech(mTech, false);
		if (!mDisease.IsTechEvolved(mTech))
		{
			Sfx("aafail");
			return;
		}
		Sfx("evolve");
		Accessibility.AccessibilityMgr.OnTechEvolved(this, mHex, mTech, false, cost);
		RefreshScreen();
	}

	/// <summary>Devolves the shown tech when the disease can and has the DNA.</summary>
	public void OnClickDeEvolve(GameObject go)
	{
		if (mTech == null || mDisease == null || !mDisease.IsTechEvolved(mTech))
		{
			return;
		}
		int cost = mDisease.GetDeEvolveCost(mTech);
		if (!mDisease.CanDeEvolve(mTech) || cost > mDisease.evoPoints)
		{
			Sfx("aafail");
			return;
		}
		mDisease.DeEvolveTech(mTech, false);
		if (mDisease.IsTechEvolved(mTech))
		{
			Sfx("aafail");
			return;
		}
		Accessibility.AccessibilityMgr.OnTechEvolved(this, mHex, mTech, true, cost);
		RefreshScreen();
	}

	private static void Sfx(string sound)
	{
		if (CSoundManager.instance != null)
		{
			CSoundManager.instance.PlaySFX(sound);
		}
	}

	/// <summary>The whole disease screen shows the change (the tree, the DNA and this panel).</summary>
	private void RefreshScreen()
	{
		if (gameScreen != null)
		{
			gameScreen.Refresh();
		}
		Refresh();
	}
}
