using UnityEngine;

public class CDiseaseCureCountrySubScreen : IGameSubScreen 
{
	public float countryChangeSpeed; // determines the delay between provinces getting cured on the map
	private float countryChange = 0;

	private void Update()
	{
		// Update the map view on the timer specified by countryChangeSpeed
		countryChange -= Time.unscaledDeltaTime;
		if (countryChange < 0)
		{
			// Adding the interval instead of resetting it keeps the average period at
			// countryChangeSpeed when a frame overshoots. Unscaled time ignores timeScale.
			countryChange += countryChangeSpeed;
			
			if (CInterfaceManager.instance) // only update when the interface manager exists
			{
				CInterfaceManager.instance.UpdateCountryState(); // update the map graphics
			}
		}
	}
}
