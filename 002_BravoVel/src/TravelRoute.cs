using UnityEngine;

/// <summary>
/// Scheduled link between two countries. currentTime counts toward the next departure.
/// </summary>
public class TravelRoute
{
    public Country source;
    public Country destination;

    public float frequency;     // Nominal interval between vehicles (in turns)
    public float currentTime;   // nominal time that the next vehicle should leave (in turns)

    public ERouteType routeType;
    public bool initialised;
    public bool forward = true;

    public TravelRoute(float freq)
	{
		frequency = freq;
    }
}
