using UnityEngine;

/// <summary>
/// Selection on the world map: the local player's selected country, and in multiplayer the
/// country the other player picked or is considering. The selection is kept by CInterfaceManager.
/// </summary>
public class WorldMapController : MonoBehaviour
{
	public static WorldMapController instance;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>Selects the country for the local player; null clears the selection.</summary>
	public void SetSelectedCountry(CountryView countryView)
	{
		SetSelectedCountry(countryView, CountryView.EOverlayState.LOCAL);
	}

	/// <summary>Selects the country for whose overlay state says; null clears that selection.</summary>
	internal void SetSelectedCountry(CountryView countryView, CountryView.EOverlayState state)
	{
		CInterfaceManager map = CInterfaceManager.instance;
		if (map == null)
		{
			return;
		}
		switch (state)
		{
		case CountryView.EOverlayState.P2:
			map.P2SelectedCountryView = countryView;
			break;
		case CountryView.EOverlayState.P2_INTENT:
			map.P2IntentSelectedCountryView = countryView;
			break;
		default:
			map.SelectedCountryView = countryView;
			Country country = countryView != null ? countryView.GetCountry() : null;
			if (country != null && MiniMapController.instance != null)
			{
				MiniMapController.instance.FlashSelectedCountry(country);
			}
			break;
		}
	}
}
