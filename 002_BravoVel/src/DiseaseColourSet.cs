/*
 * A plain holder: the constructor stores both colours in public fields, which callers can still
 * change later.
 */
using UnityEngine;

/// <summary>Map colours of one player's disease.</summary>
public class DiseaseColourSet
{
    public Color infectedColour;
    public Color deadColour;

    public DiseaseColourSet(Color infectedColour, Color deadColour)
    {
        this.infectedColour = infectedColour;
        this.deadColour = deadColour;
    }
}
