using UnityEngine;

/// <summary>
/// One tunable stat of the disease simulator. The stat row is {min, current, max}; the slider shows
/// current as a share of max and writes it back, kept within min and max.
/// </summary>
public class DiseaseXSlider : UIWidgetContainer, IGamepadNavigate
{
    public UILabel statName;
    public UILabel statValue;
    public UISlider slider;
    public TooltipObject tooltip;

    /// <summary>How far one gamepad left or right press moves the slider.</summary>
    public float gamepadStep = 0.05f;

    /// <summary>The simulator's own row, so slider changes reach the simulator.</summary>
    private float[] values;

    public void SetupSlider(string text, string toolTipText, float[] statValues, int index)
    {
        values = statValues;
        if (statName != null)
        {
            statName.text = CLocalisationManager.GetText(text);
        }
        if (tooltip != null)
        {
            tooltip.localisationTag = toolTipText;
        }
        if (slider != null)
        {
            EventDelegate.Set(slider.onChange, OnSliderChange);
            slider.value = values[2] > 0f ? values[1] / values[2] : 0f;
        }
        ShowValue();
    }

    public void OnGamepadNavigate(EFocusGroupDirection dir)
    {
        if (slider == null)
        {
            return;
        }
        if (dir == EFocusGroupDirection.Right)
        {
            slider.value += gamepadStep;
        }
        else if (dir == EFocusGroupDirection.Left)
        {
            slider.value -= gamepadStep;
        }
    }

    private void OnSliderChange()
    {
        if (values == null)
        {
            return;
        }
        values[1] = Mathf.Clamp(values[2] * slider.value, values[0], values[2]);
        ShowValue();
    }

    private void ShowValue()
    {
        if (statValue != null && values != null)
        {
            statValue.text = (values[2] > 0f ? Mathf.RoundToInt(values[1] / values[2] * 100f) : 0) + "%";
        }
    }
}
