/*
 * Sets a uniform scale between min and max: factor 0.5 with min 1 and max 3 gives 2.
 */
using UnityEngine;

public class ScaleObject : MonoBehaviour
{
    public float min;
    public float max;

    public virtual void SetScaleFactor(float factor)
    {
        float scale = min + ((max - min) * factor);

        transform.localScale = Vector3.one * scale;
    }
}
