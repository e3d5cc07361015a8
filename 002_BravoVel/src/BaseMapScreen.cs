using UnityEngine;

/// <summary>
/// A screen shown over the world map. CInterfaceManager hands it the clicks on countries; by
/// default a click selects the country (null, a click on the sea, clears the selection).
/// </summary>
public class BaseMapScreen : IGameScreen
{
	/// <summary>
	/// cv is the country clicked (or null), hit the point on the map, and downCountrySameAsUp
	/// whether the press began on the same country.
	/// </summary>
	public virtual void OnCountryClick(CountryView cv, Vector3 hit, bool downCountrySameAsUp)
	{
		if (WorldMapController.instance != null)
		{
			WorldMapController.instance.SetSelectedCountry(cv);
		}
	}
}
