using UnityEngine;

/// <summary>
/// A 0..1 slider shown as a whole percentage. The screen listens to slider.onChange; SetValue moves
/// the slider (running onChange when the value changes) and rewrites the percentage label.
/// </summary>
public class PercentageSlider : UIWidgetContainer, IGamepadNavigate
{
    public UISlider slider;
    public UILabel percentage;

    /// <summary>How far one gamepad left or right press moves the slider.</summary>
    public float gamepadStep = 0.05f;

    public void SetValue(float value)
    {
        value = Mathf.Clamp01(value);
        if (slider != null)
        {
            slider.value = value;
        }
        if (percentage != null)
        {
            percentage.text = Mathf.RoundToInt(value * 100f) + "%";
        }
    }

    public void OnGamepadNavigate(EFocusGroupDirection dir)
    {
        if (slider == null)
        {
            return;
        }
        if (dir == EFocusGroupDirection.Right)
        {
            SetValue(slider.value + gamepadStep);
        }
        else if (dir == EFocusGroupDirection.Left)
        {
            SetValue(slider.value - gamepadStep);
        }
    }
}
