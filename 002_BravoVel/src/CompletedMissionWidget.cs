using UnityEngine;

/// <summary>
/// Marks a finished mission on the level-select map: the icon shows the reward bar it counted
/// towards, under one of a few cover pictures.
/// </summary>
public class CompletedMissionWidget : MonoBehaviour
{
    public UISprite icon;
    public UISprite cover;
    /// <summary>Icon sprite per reward bar.</summary>
    public string[] barSprites = new string[0];
    /// <summary>Cover sprite per cover type.</summary>
    public string[] coverSprites = new string[0];

    public void Setup(int bar, int coverType)
    {
        if (icon != null && bar >= 0 && bar < barSprites.Length)
        {
            icon.spriteName = barSprites[bar];
        }
        if (cover != null && coverType >= 0 && coverType < coverSprites.Length)
        {
            cover.spriteName = coverSprites[coverType];
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
