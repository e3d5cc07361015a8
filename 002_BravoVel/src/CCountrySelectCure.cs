/*
 * Sets the cure-mode country title to the localised country name, adding a dash and the localised
 * continent name when Country reports that the country uses a continent tag.
 */
using UnityEngine;

public class CCountrySelectCure : CCountrySelect
{
    public override void SetCountryTitle(Country country)
    {
        string name = CLocalisationManager.GetText(country.name, CLocalisationManager.ETextType.EAllText);
        if (Country.CheckUsesContinentTag(country.id))
        {
            string continent = CLocalisationManager.GetText(Country.GetContinentTag(country.continentType), CLocalisationManager.ETextType.EAllText);
            this.mpContextTitleText.text = name + " – " + continent;
        }
        else
        {
            this.mpContextTitleText.text = name ?? "";
        }
    }
}
