using UnityEngine;

/// <summary>
/// One row of the world status list: three country names (healthy, infected and dead columns) on
/// alternately shaded rows. Each column has a controller cursor anchor.
/// </summary>
public class StatusLabel : MonoBehaviour
{
    public UILabel[] countryLabels = new UILabel[3];
    public CControllerCursorAnchor[] cursorAnchors = new CControllerCursorAnchor[0];
    public GameObject shading;
    public Color textColour = Color.white;
    public Color highlightColour = Color.white;

    /// <summary>
    /// Fills the row. Empty columns are blank. With anchorsActive the cursor can stop on every
    /// filled column; highlightColumn (0 to 2) is drawn in highlightColour.
    /// </summary>
    public void SetCountries(Country first, Country second, Country third, bool shaded, bool anchorsActive, int highlightColumn)
    {
        Country[] countries = { first, second, third };
        for (int i = 0; i < countryLabels.Length && i < countries.Length; i++)
        {
            UILabel label = countryLabels[i];
            if (label == null)
            {
                continue;
            }
            label.text = countries[i] != null ? CLocalisationManager.GetText(countries[i].name) : string.Empty;
            label.color = i == highlightColumn ? highlightColour : textColour;
        }
        for (int i = 0; i < cursorAnchors.Length; i++)
        {
            if (cursorAnchors[i] != null)
            {
                cursorAnchors[i].gameObject.SetActive(anchorsActive && i < countries.Length && countries[i] != null);
            }
        }
        if (shading != null)
        {
            shading.SetActive(shaded);
        }
    }
}
