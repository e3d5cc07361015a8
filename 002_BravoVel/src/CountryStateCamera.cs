using UnityEngine;

/// <summary>
/// The camera behind the country panel's preview picture. It is told which country the panel
/// shows and frames that country's view; nothing is rendered here.
/// </summary>
public class CountryStateCamera : MonoBehaviour
{
    public static CountryStateCamera instance;

    /// <summary>Offset from the country's centre to the camera.</summary>
    public Vector3 offset = new Vector3(0f, 0f, -10f);

    public Country country { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public void UpdateCountryState(Country c)
    {
        country = c;
        CountryView view = (c != null && CInterfaceManager.instance != null) ? CInterfaceManager.instance.GetCountryView(c.id) : null;
        if (view != null)
        {
            transform.position = view.transform.position + offset;
        }
    }
}
