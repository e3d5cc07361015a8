/*
 * Map marker that scales a child transform to show a flight radius, can be shown or hidden, and
 * unregisters from the interface manager's scale objects before destroying itself.
 */
using UnityEngine;

public class VampireFlightRadiusObject : MapObject
{
    public Transform radiusObject;

    

    public void Remove()
    {
        Cleanup();
        Object.Destroy(gameObject);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetFlightRadius(float f)
    {
        // Uniform scale of 1.4 times the argument, e.g. f = 10 gives 14 on every axis.
        radiusObject.localScale = Vector3.one * f * 1.4f;
    }

    public override void SetScaleFactor(float factor)
    {
        // Ignores the requested factor and always passes 1 to the base class.
        base.SetScaleFactor(1f);
    }

    public void Cleanup()
    {
        CInterfaceManager.instance.RemoveScaleObject(this);
    }

}
