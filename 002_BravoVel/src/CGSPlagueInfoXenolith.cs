/*
 * Shows a merchandise image chosen by the active language, and on an info click hides all overlays
 * before opening a web page.
 */
using System.Collections.Generic;
using UnityEngine;

public class CGSPlagueInfoXenolith : IPlagueInfoPanel
{
    public UIImageButton infoButton;
    
    public UITexture merchandiseIcon;

    public List<Texture2D> languageTextures;

    public override void Initialise()
    {
        base.Initialise();
        EventDelegate.Add(infoButton.onClick, new EventDelegate.Callback(OnClickInfo));
    }

    void OnClickInfo()
    {
        CUIManager.instance.HideAllOverlays();
        Application.OpenURL("https://store.steampowered.com/app/4508320/Plague_Inc_Aliens__AntiVaxxers/");
    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);
        merchandiseIcon.mainTexture = GetTextureForLanguage(CLocalisationManager.ActiveLanguage);
    }

    /// <summary>
    /// Lower-cases the language, maps three names to the suffixes the texture names use, then looks
    /// for an exact name match, e.g. Chinese Simplified becomes the prefix plus schinese.
    /// </summary>
    public Texture2D GetTextureForLanguage(string language)
    {
        language = language.ToLowerInvariant();
        if (language == "chinese simplified") language = "schinese";
        if (language == "chinese traditional") language = "tchinese";
        if (language == "portuges") language = "brazilian";

        string akABaseName = "Aliens_And_Antivaxxers_DLC_Image_" + language;

        for (int i = 0; i < languageTextures.Count; i++)
        {
            var tex = languageTextures[i];
            if (tex.name == akABaseName)
                return tex;
        }

        // When nothing matches, the first texture is returned, so the list must hold at least one.
        return languageTextures[0];
    }
}
