/*
 * Shows one MapMod as a button: Setup fills its icon and optional overlay and makes it visible,
 * and SetSelected swaps the icon between a plain name and a "_0" variant while toggling the
 * selected and unselected sprites.
 */
using System;


using UnityEngine;

public class OutbreakDiseaseModifierButton : MonoBehaviour
{
    public UISprite sprite;
    public UISprite overlay;
    public UISprite selected;
    public UISprite unselected;
    public MapMod mod;
    public UIButton button;

    public void Setup(MapMod mod) {
    	this.mod = mod;
    	sprite.spriteName = mod.GetSpriteName();
    	string overlayName = mod.GetOverlayName();
    	if (string.IsNullOrEmpty(overlayName)) {
    		overlay.enabled = false;
    	} else {
    		overlay.enabled = true;
    		overlay.spriteName = overlayName;
    	}
    	selected.gameObject.SetActive(false);
    	gameObject.SetActive(true);
    	SetSelected(false);
    }

    public void Hide() {
    	gameObject.SetActive(false);
    }

    public void SetSelected(bool isSelected) {
    	if (mod != null) {
    		// Removing every "_0" first keeps the suffix from doubling, so "icon_0" becomes "icon"
    		// and then "icon_0" again when unselected.
    		string spriteNameNoState = mod.GetSpriteName().Replace("_0", "");
    		sprite.spriteName = spriteNameNoState + (isSelected ? "" : "_0");
    	}
    	if (selected != null) {
    		selected.gameObject.SetActive(isSelected);
    	}
    	if (unselected != null) {
    		unselected.gameObject.SetActive(!isSelected);
    	}
    }
}
