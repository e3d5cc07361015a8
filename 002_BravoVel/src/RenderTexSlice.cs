using UnityEngine;

/// <summary>
/// Shows part of a camera's render texture. AspectRatios gives the part as (width, height, x, y)
/// in 0..1 of the texture, for mapping a point on the shown picture back to the camera.
/// </summary>
public class RenderTexSlice : MonoBehaviour
{
    public Rect slice = new Rect(0f, 0f, 1f, 1f);

    public Vector4 AspectRatios
    {
        get { return new Vector4(slice.width, slice.height, slice.x, slice.y); }
    }
}
