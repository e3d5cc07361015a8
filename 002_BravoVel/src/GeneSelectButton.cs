/*
 * Shows one gene entry in a gene selection sub-screen: its localised name, a locked marker and, in
 * outbreak games, an upgrade badge with the gene's reward level. Clicking the entry opens the gene
 * in the sub-screen, while the badge button opens a confirmation overlay describing that level.
 */
using UnityEngine;

public class GeneSelectButton : MonoBehaviour
{
	private void Awake()
	{
		this.button = base.GetComponent<UIImageButton>();
		if (this.outbreakButton != null)
		{
			// Set replaces the badge button's existing click handlers with this one.
			EventDelegate.Set(this.outbreakButton.onClick, new EventDelegate.Callback(this.OnClickOutbreakMissionReward));
		}
	}

	public void SetActive(bool b)
	{
		NGUITools.SetActive(base.gameObject, b);
	}

	public void SetLocked(bool b)
	{
		NGUITools.SetActive(this.locked, b);
		// Locking also hides the badge; unlocking leaves it hidden until SetGene runs again.
		if (b && this.outbreakUpgrade != null)
		{
			this.outbreakUpgrade.SetActive(false);
		}
	}

	public void SetGene(Gene g)
	{
		this.gene = g;
		this.nameLabel.text = CLocalisationManager.GetText(g.geneName, CLocalisationManager.ETextType.EAllText, null);
		if (CGameManager.IsOutbreakGame)
		{
			int geneLevel = MissionController.Instance.rewards.meta.GetGeneLevel(g.id);
			if (this.outbreakUpgrade != null)
			{
				// Only a positive level shows the badge, e.g. level 2 shows it with the text "2".
				if (geneLevel > 0)
				{
					this.outbreakUpgrade.SetActive(true);
					this.outbreakLevel.text = geneLevel.ToString();
				}
				else
				{
					this.outbreakUpgrade.SetActive(false);
				}
			}
		}
		else if (this.outbreakUpgrade != null)
		{
			this.outbreakUpgrade.SetActive(false);
		}
	}

	public void OnClick()
	{
		// Clicks made before SetGene has assigned a gene do nothing.
		if (this.gene != null)
		{
			this.subScreen.ViewGene(this.gene);
		}
	}

	public void SetSelected(bool b)
	{
		if (this.button == null)
		{
			this.button = base.GetComponent<UIImageButton>();
		}
		this.button.OnSelected(b);
	}

	private void OnClickOutbreakMissionReward()
	{
		CConfirmOverlay confirm;
		confirm = CUIManager.instance.redConfirmOverlayOutbreak;
		string[] geneLevelPopup = MissionController.Instance.rewards.GetGeneLevelPopup(this.gene.id);
		// Entries 1 and 2 of the popup array fill the overlay, and its callback hides that same
		// overlay.
		confirm.ShowLocalised(geneLevelPopup[1], geneLevelPopup[2], null, "OK", null, delegate()
		{
			CUIManager.instance.HideOverlay(confirm, -1f);
		}, null, null, true, false, false, true, true);
	}

	public Gene gene;
	public UILabel nameLabel;
	public GameObject locked;
	public GameObject outbreakUpgrade;
	public UILabel outbreakLevel;
	public UIButton outbreakButton;
	internal UIImageButton button;
	private Color baseColor;
	internal CGSGeneSubScreen subScreen;
}
