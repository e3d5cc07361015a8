using UnityEngine;

/// <summary>
/// Base of the extra information panels shown for some diseases on the game setup screens.
/// </summary>
public class IPlagueInfoPanel : MonoBehaviour
{
    /// <summary>Called once when the screen is built.</summary>
    public virtual void Initialise()
    {
    }

    /// <summary>Called each time the setup flow starts again.</summary>
    public virtual void Setup()
    {
    }

    public virtual void SetActive(bool b)
    {
        gameObject.SetActive(b);
    }
}
