/*
 * Lists the gem abilities in a help popup. AddGem clones one GemInformation per ability, and each
 * showing re-lays out the table, sets the localised title and refreshes every cost. The close
 * button hides the "popup" sub screen and then calls onClose.
 */
using System.Collections.Generic;
using UnityEngine;

public class CHUDGemsHelpSubScreen : IGameSubScreen
{
	public delegate void OnClose();

	public UIButton close;

	public OnClose onClose;

	public UITable abilityParent;

	public GemInformation abilityTemplate;

	public UILabel abilityTitle;

	private List<GemInformation> abilities = new List<GemInformation>();

	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(close.onClick, OnMessageClose);
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (b)
		{
			abilityParent.Reposition();
			abilityTitle.text = CLocalisationManager.GetText("MP_Gems_Help_Title");
			for (int i = 0; i < abilities.Count; i++)
			{
				// Costs are refreshed on every showing rather than only once in AddGem.
				abilities[i].UpdateCost();
			}
		}
	}

	public override void Setup()
	{
		base.Setup();
		Cleanup();
	}

	private void OnMessageClose()
	{
		Debug.Log((object)"CLOSE ME");
		// The sub screen is hidden before onClose runs, so the callback sees the popup closed.
		gameScreen.HideSubScreen("popup");
		if (onClose != null)
		{
			onClose();
		}
	}

	public void AddGem(GemAbility g)
	{
		GemInformation component = NGUITools.AddChild(((Component)abilityParent).gameObject, ((Component)abilityTemplate).gameObject).GetComponent<GemInformation>();
		component.SetGem(g);
		abilities.Add(component);
		abilityParent.Reposition();
	}

	public void Cleanup()
	{
		while (abilities.Count > 0)
		{
			// Entries are destroyed from the front until none remain.
			Object.Destroy((Object)((Component)abilities[0]).gameObject);
			abilities.RemoveAt(0);
		}
	}
}
