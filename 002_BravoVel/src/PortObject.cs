/*
 * Shows a port as open, closed or faded. SetState swaps the on and off markers, and Update
 * replaces a closed marker with the faded one after the interface manager's delay has run out.
 */
using UnityEngine;

public class PortObject : ScaleObject
{
    public GameObject on;
    public GameObject off;
    public GameObject faded;

    private bool isOn = true;
    private float fadeTimer = 0f;

    void Start()
    {
        fadeTimer = CInterfaceManager.instance.closedDestroyedFadedDelay;
    }

    public void SetState(bool isOn)
    {
        on.SetActive(isOn);
        // A port that is already closed and faded stays faded when it is closed again, rather than
        // showing the off marker.
        off.SetActive(!isOn && !(!this.isOn && faded.activeSelf));

        if (isOn || this.isOn)//no override if it was closed earlier.
        {
            faded.SetActive(false);
            fadeTimer = CInterfaceManager.instance.closedDestroyedFadedDelay;
        }

        this.isOn = isOn;
    }

    private void Update()
    {
        if(!isOn && fadeTimer > 0f)
        {
            fadeTimer -= Time.deltaTime;
            if(fadeTimer <= 0f)
            {
                on.SetActive(false);
                off.SetActive(false);
                faded.SetActive(true);
            }
        }
    }
}
