/*
 * Turns comma-separated red, green and blue text into an opaque Color; Initialise does nothing.
 */
using System.Globalization;
using UnityEngine;

public static class CStatsManager
{
	public static void Initialise()
	{

	}

        public static Color GetColorFromText(string colorText)
    {
        string[] values = colorText.Split(',');
        // Invariant culture keeps '.' as the decimal point, e.g. "1,0.5,0" → (1, 0.5, 0, 1).
        float r = float.Parse(values[0], CultureInfo.InvariantCulture);
        float g = float.Parse(values[1], CultureInfo.InvariantCulture);
        float b = float.Parse(values[2], CultureInfo.InvariantCulture);

        return new Color(r,g,b,1);
    }
}
