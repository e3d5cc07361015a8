using UnityEngine;

/// <summary>Morph amount of one bone of a disease model, 0 to 1; holds the value it is given.</summary>
public class GeometryTransformScaler : MonoBehaviour
{
    public float factor;

    public void SetFactor(float value)
    {
        factor = Mathf.Clamp01(value);
    }
}
