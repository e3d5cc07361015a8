/*
 * Colours and filters a small country marker using the infection state of a given disease in the
 * country whose id matches this GameObject's name. The country is looked up lazily on first use
 * and cached. Filter decides whether the renderer is enabled and, when it is, calls UpdateColour,
 * which only recolours enabled renderers.
 */
using UnityEngine;

public class MiniCountryView : MonoBehaviour
{
    Country country;
    public void Setup()
    {

    }

    public Color healthyColour;
    public void UpdateColour(Disease d)
    {
        // Lazy lookup by GameObject name; stays null, and nothing is drawn, until World.instance
        // exists and knows that name.
        if (country == null && World.instance != null)
            country = World.instance.GetCountry(name);

        if (GetComponent<Renderer>().enabled && country != null)
        {
            Color infectionColour = healthyColour;
            LocalDisease ld = country.GetLocalDisease(d);
            // Without local disease data the material keeps its previous colour.
            if (ld != null)
            {
                if (ld.infectedPopulation > 0)
                {
                    infectionColour = CGameManager.game.GetColourSet(d).infectedColour;
                    Debug.Log("INFECTED COLOR: " + infectionColour);
                }
                else if (country.healthyPopulation < 1)
                {
                    infectionColour = CGameManager.game.GetColourSet(d).deadColour;
                }

                // Every state, healthy, infected or dead, is drawn at half opacity.
                infectionColour.a = 0.5f;

                GetComponent<Renderer>().material.color = infectionColour;
            }
        }
    }
  
    public void Filter(Disease d, int mask, bool infected, bool dead,bool healthy)
    {
        
        if (country == null && World.instance != null)
            country = World.instance.GetCountry(name);
        if (country == null)
            return;
        bool visible = false;

        LocalDisease ld =country.GetLocalDisease(d);
        if (ld != null)
        {
            if (ld.infectedPopulation > 0)
                visible = infected;
            else if (country.healthyPopulation<1)
                visible = dead;
            else
                visible = healthy;


            // A mask of 0 means no trait filter.
            if (visible && mask != 0)
            {
                int image_mask =(0
                            | (country.hot ? 1 : 0)
                            | (country.cold ? 2 : 0)
                            | (country.wealthy ? 4 : 0)
                            | (country.poverty ? 8 : 0)
                            | (country.arid ? 16 : 0)
                            | (country.humid ? 32 : 0)
                            | (country.urban ? 64 : 0)
                            | (country.rural ? 128 : 0)
                            );

                // The AND can only reach mask when every requested bit is set: mask 5 (hot and
                // wealthy) against a hot-only country gives 1 & 5 = 1, which is below 5, so the
                // marker is hidden.
                visible &= (image_mask & mask) >= mask;

            }
        }
        // Set before UpdateColour, which skips disabled renderers.
        GetComponent<Renderer>().enabled = visible;
        if (visible)
            UpdateColour(d);
    }
}
