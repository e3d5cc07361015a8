/*
 * Drives one hexagonal tech tile. SetTech shows a technology, styling its backgrounds, icon,
 * number and overlay by researched and affordable state. SetTechEmpty and SetAlmostAvailable show
 * placeholder looks. A click forwards the technology to techScreen while the tile is visible. A
 * technology uses either its custom texture and overlay on per-tile material copies, or sprite
 * names built from its base graphic.
 */
using UnityEngine;

public class MPTechHex : MonoBehaviour 
{
	internal Technology technology;

	public UISprite background, expensiveBackground, futureBackground;
	public UISprite icon;
	public UITexture customIcon;
	public UISprite overlay;
	public UITexture customOverlay;
	public UISprite number;
	public UISprite selected;

	public bool	visible;

	internal CTechTreeSubScreen	techScreen;
	public Color expensiveIconColor;

	Material customIconMaterialCopy;
	Material customOverlayMaterialCopy;

	/// <summary>
	/// Icon colour saved in Awake, so affordable tiles can return to it after expensiveIconColor
	/// has been applied.
	/// </summary>
	Color baseIconColor;

	void Awake()
	{
		if ( icon )
			baseIconColor = icon.color;
	}

	public void SetTechEmpty(Disease disease)
	{
		if (background)
		{
			NGUITools.SetActive(background.gameObject, true);
			background.spriteName = CGameManager.GetDiseaseTechBackground(disease.diseaseType, true);
		}

		NGUITools.SetActive(icon.gameObject, false);
		NGUITools.SetActive(overlay.gameObject, false);
		NGUITools.SetActive(number.gameObject, false);
		NGUITools.SetActive(customIcon.gameObject, false);
		NGUITools.SetActive(customOverlay.gameObject, false);
	}
	public void SetTech(Disease disease, int playerId, Technology technology, bool researched, bool canAfford)
	{
		this.technology = technology;
		NGUITools.SetActive(gameObject, true);

		if (background)
			NGUITools.SetActive(background.gameObject, (canAfford | researched));
		
		if (expensiveBackground)
			NGUITools.SetActive(expensiveBackground.gameObject, !(canAfford | researched));
		
		if ( futureBackground )
			NGUITools.SetActive(futureBackground.gameObject, false);

		visible = true;
		// Researched tiles add "_0" to sprite names, so a base graphic "X" becomes "X_0".
		string suffix = researched ? "_0" : "";
		
		if (background)
			background.spriteName = playerId == 0 ? "Hex_Evolved" : "Hex_Evolved_Pota_Humans";
		
		if (technology.customGraphic != null)
		{
			NGUITools.SetActive(customIcon.gameObject, true);
			NGUITools.SetActive(icon.gameObject, false);

			// The material is copied once per tile, so setting _MaskInvert below changes only this
			// hex and not others that share the source material.
			if (!customIconMaterialCopy)
			{
				customIconMaterialCopy = new Material(customIcon.material);
				customIcon.material = customIconMaterialCopy;
			}
			
			customIcon.mainTexture = technology.customGraphic;
			customIcon.color = (!researched && !canAfford) ? expensiveIconColor : baseIconColor;
			customIcon.material.SetFloat("_MaskInvert", researched ? 1 : 0);
		}
		else
		{
			NGUITools.SetActive(customIcon.gameObject, false);
			NGUITools.SetActive(icon.gameObject, true);
			icon.spriteName = technology.baseGraphic + suffix;
			icon.color = (!researched && !canAfford) ? expensiveIconColor : baseIconColor;
		}
		
		string sNumber = technology.GetNumber();
		// The number sprite shows only when GetNumber returns a sprite name.
		NGUITools.SetActive(number.gameObject, sNumber != null);
		if (sNumber != null)
			number.spriteName = sNumber;
		if (technology.customOverlay != null)
		{
			NGUITools.SetActive(overlay.gameObject, false);
			NGUITools.SetActive(customOverlay.gameObject, true);
			
			if (!customOverlayMaterialCopy)
			{
				customOverlayMaterialCopy = new Material(customIcon.material);
				customOverlay.material = customOverlayMaterialCopy;
			}
			
			customOverlay.mainTexture = technology.customOverlay;
		}
		else
		{
			string overlay = technology.GetOverlay();
			NGUITools.SetActive(this.overlay.gameObject, overlay != null);
			NGUITools.SetActive(customOverlay.gameObject, false);
			if (overlay != null)
				this.overlay.spriteName = overlay + suffix;
		}

		// Techs that are neither researched nor affordable draw their number at half opacity.
		if (!(researched || canAfford))
			number.alpha = 0.5f;
		else
			number.alpha = 1;

	}
	public void SetAlmostAvailable()
	{
		// Hides all content and both normal backgrounds, leaving only futureBackground active.
		gameObject.SetActive(true);
		
		icon.gameObject.SetActive(false);
		
		overlay.gameObject.SetActive(false);
		customIcon.gameObject.SetActive(false);
		customOverlay.gameObject.SetActive(false);
		
		number.gameObject.SetActive(false);
		
		if (selected)
			NGUITools.SetActive(selected.gameObject, false);
		if (background)
			NGUITools.SetActive(background.gameObject, false);
		
		if (expensiveBackground)
			NGUITools.SetActive(expensiveBackground.gameObject, false);

		if ( futureBackground )
			NGUITools.SetActive(futureBackground.gameObject, true);
	}
	
	public void SetSelected(bool b)
	{
		if (selected)
			NGUITools.SetActive(selected.gameObject, b);
	}
	
	public void SetVisibility(bool isVisible)
	{
		gameObject.SetActive(isVisible);
		visible = isVisible;
	}
	
	public void OnClick()
	{
		if (visible == true)
			techScreen.TechSelected(technology, null);

	}

}
