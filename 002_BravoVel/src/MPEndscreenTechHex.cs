/*
 * Draws one hex of an end-screen evolution history: SetHistory dispatches on the runtime history
 * type to either a technology or an ability layout. Each layout sets the name and day labels,
 * picks a background sprite by evolved state and by whether the disease is the viewer's, and
 * switches between sprite and texture variants of the icon and overlay. Texture variants get a
 * private material copy the first time, so per-hex shader values stay off the shared material.
 * SetTechEmpty hides everything but an evolved background.
 */
using UnityEngine;

public class MPEndscreenTechHex : MonoBehaviour
{
	/// <summary>
	/// Appended to base sprite names, so a base graphic "X" becomes sprite "X_0".
	/// </summary>
	private static string iconSuffix = "_0";

	public UILabel techName;

	public UILabel techDate;

	public UISprite background;

	public UISprite icon;

	public UITexture customIcon;

	public UISprite overlay;

	public UITexture customOverlay;

	public UISprite number;

	private Material customIconMaterialCopy;

	private Material customOverlayMaterialCopy;

	public void SetTechEmpty(Disease disease)
	{
		background.spriteName = "Hex_Evolved";
		NGUITools.SetActive(icon.gameObject, false);
		NGUITools.SetActive(overlay.gameObject, false);
		NGUITools.SetActive(number.gameObject, false);
		NGUITools.SetActive(customIcon.gameObject, false);
		NGUITools.SetActive(customOverlay.gameObject, false);
		NGUITools.SetActive(techName.gameObject, false);
		NGUITools.SetActive(techDate.gameObject, false);
	}

	public void SetHistory(History history, bool isMyDisease)
	{
		// Any history that is neither kind leaves the hex unchanged.
		if (history is TechHistory)
		{
			SetTechnology(history as TechHistory, isMyDisease);
		}
		else if (history is AbilityHistory)
		{
			SetAbility(history as AbilityHistory, isMyDisease);
		}
	}

	public void SetTechnology(TechHistory history, bool isMyDisease)
	{
		Technology technology = history.disease.GetTechnology(history.id);
		NGUITools.SetActive(techName.gameObject, true);
		string text = string.Empty;
		// Devolved entries put the localised tech name into the devolved template at "%s"; evolved
		// entries show the name alone.
		text = ((!history.evolved) ? CLocalisationManager.GetText("MP_Evolution_History_Devolved").Replace("%s", CLocalisationManager.GetText(technology.name)) : CLocalisationManager.GetText(technology.name));
		techName.text = text;
		NGUITools.SetActive(techDate.gameObject, true);
		// For example turn 42 gives "42 " followed by the localised day word.
		techDate.text = history.turn + " " + CLocalisationManager.GetText("IG_Days");
		if (history.evolved)
		{
			// Four backgrounds: evolved or devolved, crossed with the player's own disease or the
			// other one.
			background.spriteName = ((!isMyDisease) ? "Hex_Evolved_Pota_Humans" : "Hex_Evolved");
		}
		else
		{
			background.spriteName = ((!isMyDisease) ? "MP_Hex_Devolve_P2" : "MP_Hex_Devolve_P1");
		}
		if (technology.customGraphic != null)
		{
			NGUITools.SetActive(customIcon.gameObject, true);
			NGUITools.SetActive(icon.gameObject, false);
			// The material is copied once and reused, so later calls only change the texture and
			// the _MaskInvert value on this hex's copy.
			if (!customIconMaterialCopy)
			{
				customIconMaterialCopy = new Material(customIcon.material);
				customIcon.material = customIconMaterialCopy;
			}
			customIcon.mainTexture = technology.customGraphic;
			customIcon.material.SetFloat("_MaskInvert", 1f);
		}
		else
		{
			NGUITools.SetActive(customIcon.gameObject, false);
			NGUITools.SetActive(icon.gameObject, true);
			icon.spriteName = technology.baseGraphic + iconSuffix;
		}
		string number = technology.GetNumber();
		// The number sprite is shown only when the technology reports a number, and that value is
		// used as the sprite name.
		NGUITools.SetActive(this.number.gameObject, number != null);
		if (number != null)
		{
			this.number.spriteName = number;
		}
		if (technology.customOverlay != null)
		{
			NGUITools.SetActive(this.overlay.gameObject, false);
			NGUITools.SetActive(customOverlay.gameObject, true);
			if (!customOverlayMaterialCopy)
			{
				customOverlayMaterialCopy = new Material(customIcon.material);
				customOverlay.material = customOverlayMaterialCopy;
			}
			customOverlay.mainTexture = technology.customOverlay;
			// Returns early so the sprite overlay logic below does not re-enable the plain
			// overlay.
			return;
		}
		string overlay = technology.GetOverlay();
		// With no custom overlay, the sprite overlay appears only when GetOverlay is non-null, and
		// the texture overlay is always hidden.
		NGUITools.SetActive(this.overlay.gameObject, overlay != null);
		NGUITools.SetActive(customOverlay.gameObject, false);
		if (overlay != null)
		{
			this.overlay.spriteName = overlay + iconSuffix;
		}
	}

	public void SetAbility(AbilityHistory history, bool isMyDisease)
	{
		// The ability is looked up in the current game's ability table using the history's ability
		// value.
		ActiveAbility activeAbility = CGameManager.game.Abilities[history.ability];
		NGUITools.SetActive(techName.gameObject, true);
		techName.text = CLocalisationManager.GetText("MP_Evolution_History_Used").Replace("%s", CLocalisationManager.GetText(activeAbility.aaTitle));
		NGUITools.SetActive(techDate.gameObject, true);
		techDate.text = history.turn + " " + CLocalisationManager.GetText("IG_Days");
		background.spriteName = ((!isMyDisease) ? "MP_AA_Tech_P2" : "MP_AA_Tech_P1");
		// Abilities always use the sprite icon and hide the number and both overlays, clearing
		// anything left by an earlier technology layout.
		NGUITools.SetActive(customIcon.gameObject, false);
		NGUITools.SetActive(icon.gameObject, true);
		icon.spriteName = activeAbility.aaGraphicPc + iconSuffix;
		NGUITools.SetActive(number.gameObject, false);
		NGUITools.SetActive(overlay.gameObject, false);
		NGUITools.SetActive(customOverlay.gameObject, false);
	}
}
