/*
 * Shows whether a country has a land, sea or air link and whether that link is closed. Assigning
 * Country refreshes the display, and a null country hides the whole object.
 */
using UnityEngine;

public class CountryBorder : MonoBehaviour
{
	public enum Type
	{
		Land,
		Sea,
		Air
	}

	public Type type;
	public UISprite boarderIcon;
	public UISprite boarderClosed;
    public bool unknown;

	private Country _country;

	public Country Country
	{
		get
		{
			return _country;
		}
		set
		{
			_country = value;
			Refresh();
		}
	}

	public void Refresh()
	{
		gameObject.SetActive(Country != null);

		if (Country != null)
		{
			bool hasService = false;
			bool isOpen = true;

			if (type == Type.Land)
			{
				// A land border always counts as present; only its open state follows
				// borderStatus.
				hasService = true;
				isOpen = Country.borderStatus;
			}
			else if (type == Type.Sea)
			{
				hasService = Country.hasPorts;
				isOpen = Country.portStatus;
			}
			else if (type == Type.Air)
			{
				hasService = Country.hasAirport;
				isOpen = Country.airportStatus;
			}

		    // unknown forces the link to be treated as open, so the closed marker never appears
		    // while the service icon still follows hasService.
		    if (unknown)
		    {
		        isOpen = true;
		    }

			boarderIcon.gameObject.SetActive(hasService);
			// The closed marker appears only for a link that exists and is closed.
			boarderClosed.gameObject.SetActive(!isOpen && hasService);
		}
	}
}
