using UnityEngine;

/// <summary>
/// Tints the outbreak level-select widgets with one colour per reward bar (0 for the calendar).
/// </summary>
public class LevelSelectColourSwapper : MonoBehaviour
{
    public static LevelSelectColourSwapper Instance { get; private set; }

    public Color[] colours = new Color[0];
    public UIWidget[] widgets = new UIWidget[0];

    private void Awake()
    {
        Instance = this;
    }

    public void SetColour(int index)
    {
        if (colours.Length == 0)
        {
            return;
        }
        Color colour = colours[Mathf.Clamp(index, 0, colours.Length - 1)];
        for (int i = 0; i < widgets.Length; i++)
        {
            if (widgets[i] != null)
            {
                widgets[i].color = colour;
            }
        }
    }
}
