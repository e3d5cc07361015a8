/*
 * Shows a contact-tracing percentage and tints the background from colorA at 0 percent to colorB
 * at 100 percent.
 */
using UnityEngine;

public class ContactTracingObject : MonoBehaviour
{
    #region colors
    [SerializeField] private UILabel textValue;
    [SerializeField] private UISprite backgroundSprite;

    [SerializeField] private Color colorA;
    [SerializeField] private Color colorB;
    #endregion

    #region public methods
    public void SetContactTracingValue(float tracingPercentage)
    {
        // Out-of-range values are clamped, for example 120 becomes 100 and -5 becomes 0.
        tracingPercentage = Mathf.Clamp(tracingPercentage, 0.0f, 100.0f);

        // The float is formatted as is, so a fraction such as 42.5 shows as 42.5%.
        textValue.SetText(string.Format("{0}%", tracingPercentage));

        float factor = tracingPercentage / 100.0f;
        Color backgroundColor = Color.Lerp(colorA, colorB, factor);
        // The sprite's existing alpha is kept; only the red, green and blue channels follow the
        // blend.
        backgroundColor.a = backgroundSprite.color.a;

        backgroundSprite.color = backgroundColor;
    }
    #endregion
}
