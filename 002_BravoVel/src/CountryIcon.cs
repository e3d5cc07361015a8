/*
 * Shows a country's traits as icons, using each trait's enum name as the sprite name.
 */
using System.Collections.Generic;

using UnityEngine;

public class CountryIcon : MonoBehaviour
{
    #region members
    public UISprite icon;
    public Country.Trait trait;
    #endregion

    #region public methods
    public static void SetIcons(List<CountryIcon> icons, Country country)
    {
        Country.Trait[] countryIcons = country.Traits;

        // Exactly the first four icons and the first four traits are used, so both the list and
        // Traits need at least four entries or indexing throws; icons past the fourth are left
        // untouched.
        for (int i = 0; i < 4; i++)
        {
            icons[i].SetStatusIcon(countryIcons[i]);
            icons[i].gameObject.SetActive(true);
        }
    }

    public static void HideIcons(List<CountryIcon> icons)
    {
        foreach (CountryIcon icon in icons)
        {
            icon.gameObject.SetActive(false);
        }
    }

    public void SetStatusIcon(Country.Trait trait)
    {
        this.trait = trait;

        icon.gameObject.SetActive(true);

        // The atlas must contain a sprite named exactly like the trait's enum member.
        icon.spriteName = trait.ToString();

        // MarkAsChanged makes NGUI rebuild the widget with the new sprite.
        icon.MarkAsChanged();
    }
    #endregion
}
