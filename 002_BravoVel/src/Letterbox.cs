using UnityEngine;

/// <summary>
/// Fits every listed camera into a centred viewport of the target aspect ratio, adding bars top and
/// bottom or at the sides, and redoes this whenever the screen size changes.
/// </summary>
public class Letterbox : MonoBehaviour
{
    public Vector2 targetAspect;
    public Camera[] cameras;

    float lastWidth = 0;
    float lastHeight = 0;
    void Awake()
    {
        Resize();

    }

    void Resize()
    {
        float targetortho = targetAspect.x / targetAspect.y;
        float currentortho = (float)Screen.width * 1.0f / (float)Screen.height;

        lastWidth = (float)Screen.width;
        lastHeight = (float)Screen.height;

        float widthortho = currentortho / targetortho;

        Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        // With a 16:9 target on a 4:3 screen, widthortho is 1.333/1.778 = 0.75, giving height 0.75
        // and y 0.125 with bars above and below; wider screens are inverted into a narrower width
        // instead.
        if (widthortho < 1.0f)
        {

            rect.height = widthortho;
            rect.y = (1.0f - widthortho) / 2.0f;
        }
        else
        {
            widthortho = 1.0f / widthortho;
            rect.width = widthortho;
            rect.x = (1.0f - widthortho) / 2.0f;
        }
        for (int i = 0; i < cameras.Length; i++)
        cameras[i].rect = rect;
    }

    void Update()
    {
        if (lastWidth != (float)Screen.width || lastHeight != (float)Screen.height)
        {
            Resize();
        }
    }
}
