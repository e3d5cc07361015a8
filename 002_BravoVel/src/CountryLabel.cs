/*
 * A clickable country name with single-click and double-click behaviour. The first click selects
 * the country on the world map and flashes it on the mini map, sets mbFirstClick and starts
 * CancelClick, which clears the flag after doubleClickTime. A second click before then opens the
 * country screen for the local player's disease, unless the tutorial's World/Cure section is
 * active.
 */
using UnityEngine;
using System.Collections;

using BravoVel;

public class CountryLabel : MonoBehaviour
{
    private Country country;
    /// <summary>
    /// Static, so every label shares the same 0.3 second double-click window.
    /// </summary>
    private static float doubleClickTime = 0.3f;
    private bool mbFirstClick = false;

    public Country Country
    {
        set
        {
            country = value;

            // A null country clears the name, and the tooltip also receives null.
            if (value == null)
                countryName.text = string.Empty;
            else
                countryName.text = CLocalisationManager.GetText(country.name, CLocalisationManager.ETextType.EAllText);

            tooltip.Country = value;
        }
        get
        {
            return country;
        }
    }

    public UIButton countryButton;
    public TooltipCountryStatusObject tooltip;
    public UILabel countryName;

    void Awake()
    {
        EventDelegate.Set(countryButton.onClick, OnClickCountry);
    }

    // Click the Country
    void OnClickCountry()
    {
        if (country == null) return;

        if (mbFirstClick)
        {
            // Stopping by name works because CancelClick was started with its string name.
            StopCoroutine("CancelClick");
            mbFirstClick = false;
        }
        else
        {
            CountryView countryView = CInterfaceManager.instance.GetCountryView(country.id);
            MiniMapController.instance.FlashSelectedCountry(country);
            WorldMapController.instance.SetSelectedCountry(countryView);
            mbFirstClick = true;
            StartCoroutine("CancelClick");
            return;
        }

        // During this tutorial section the double click is swallowed; the selection made by the
        // first click still stands.
        if (CGameManager.IsTutorialGame && TutorialSystem.IsModuleSectionActive("World/Cure"))
        {
            return;
        }

        CUIManager.instance.OpenCountryScreen(country, CGameManager.localPlayerInfo.disease);
    }

    private IEnumerator CancelClick()
    {
        yield return new WaitForSeconds(doubleClickTime);
        mbFirstClick = false;
    }
}
