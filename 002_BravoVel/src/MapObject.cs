/*
 * A map marker attached to a country view with on, off and faded visuals. Initialise parents it to
 * the country, resets its local transform, scales it to the current camera zoom and applies the
 * initial state one frame later. After the marker is switched off, Update counts down
 * closedDestroyedFadedDelay and then swaps to the faded visual. Switching it on again, or
 * switching off from on, leaves the faded state and restarts the countdown.
 */
using UnityEngine;
using System.Collections;

public class MapObject : ScaleObject
{
    public GameObject stateOn;
    public GameObject stateOff;
    public GameObject stateFaded;

    public CountryView country;

    protected float fadeTimer;
    protected bool isOn = true;
    protected bool isFaded;

    public virtual void Initialise(bool initialState, CountryView parent)
    {
        // Clears any faded look and resets the fade timer before the marker is reused.
        ExitFadedState();

        country = parent;
        transform.parent = country.transform;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;

        SetScaleFactor(Camera_Zoom.instance.currentZoomFactor);

        // The state is applied one frame later through CoSetState.
        StartCoroutine(CoSetState(initialState));
    }

    protected IEnumerator CoSetState(bool state)
    {
        yield return null;
        SetState(state);
    }

    public virtual void SetState(bool state)
    {
        if (stateOn != null)
        {
            stateOn.SetActive(state);
        }

        if (stateOff != null)
        {
            // While already faded and off, the off visual stays hidden, so repeating
            // SetState(false) does not bring it back over the faded one.
            stateOff.SetActive(!state && !(isFaded && !isOn));
        }

        // Example: on to off resets the timer, so the fade starts after the full delay; off to off
        // leaves both the timer and any faded state alone.
        if (state || isOn)
        {
            ExitFadedState();
        }

        isOn = state;
    }

    protected virtual void Update()
    {
        // Fading
        if (!isOn && fadeTimer > 0)
        {
            // Counts down only while off; once the timer reaches zero or below, EnterFadedState
            // runs a single time because the timer is no longer positive.
            fadeTimer -= Time.deltaTime;
            if (fadeTimer <= 0)
            {
                EnterFadedState();
            }
        }
    }

    protected virtual void EnterFadedState()
    {
        if (stateOn != null)
        {
            stateOn.SetActive(false);
        }

        if (stateOff != null)
        {
            stateOff.SetActive(false);
        }

        if (stateFaded != null)
        {
            stateFaded.SetActive(true);
        }

        isFaded = true;
    }

    protected virtual void ExitFadedState()
    {
        if (stateFaded != null)
        {
            stateFaded.SetActive(false);
        }

        // The countdown is reset to the interface manager's delay.
        fadeTimer = CInterfaceManager.instance.closedDestroyedFadedDelay;
        isFaded = false;
    }
}
