using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scenario in the official scenario list: icon, title, stars per difficulty and a lock. Buttons
/// are pooled: Create takes one from the pool (or copies the template) and Recycle returns it.
/// </summary>
public class ScenarioButton : MonoBehaviour
{
    public UILabel title;
    public UISprite icon;
    public GameObject lockIcon;
    /// <summary>Star count labels, one per difficulty.</summary>
    public UILabel[] difficultyStars = new UILabel[0];
    public CControllerCursorAnchor cursorAnchor;

    [HideInInspector]
    public ScenarioInformation scenario;

    public bool IsLocked { get; private set; }

    private static readonly Stack<ScenarioButton> pool = new Stack<ScenarioButton>();

    /// <summary>A button from the pool or a copy of template, shown only when active is true.</summary>
    public static ScenarioButton Create(ScenarioButton template, bool active)
    {
        ScenarioButton button = null;
        while (pool.Count > 0 && button == null)
        {
            button = pool.Pop();
        }
        if (button == null)
        {
            button = Instantiate(template);
        }
        button.gameObject.SetActive(active);
        return button;
    }

    /// <summary>Hides the button and keeps it for reuse, or destroys it.</summary>
    public static void Recycle(ScenarioButton button, bool destroy)
    {
        if (button == null)
        {
            return;
        }
        if (destroy)
        {
            Destroy(button.gameObject);
            return;
        }
        button.scenario = null;
        button.gameObject.SetActive(false);
        pool.Push(button);
    }

    /// <summary>
    /// Shows the scenario and returns the player's stars on it, summed over the difficulties
    /// (each difficulty counts 0 to 3).
    /// </summary>
    public int SetScenario(ScenarioInformation info, string scenName, bool isLocked)
    {
        scenario = info;
        IsLocked = isLocked;
        string text = CLocalisationManager.GetText(info.scenTitle);
        title.text = string.IsNullOrEmpty(text) ? scenName : text;
        if (icon != null)
        {
            icon.spriteName = info.scenIcon;
        }
        if (lockIcon != null)
        {
            lockIcon.SetActive(isLocked);
        }

        int total = 0;
        int difficulty = 0;
        IPlayerInfo player = CNetworkManager.network != null ? CNetworkManager.network.LocalPlayerInfo : null;
        if (player != null)
        {
            foreach (int stars in player.GetScenarioStars(info))
            {
                total += stars;
                if (difficulty < difficultyStars.Length && difficultyStars[difficulty] != null)
                {
                    difficultyStars[difficulty].text = stars.ToString();
                }
                difficulty++;
            }
        }
        for (; difficulty < difficultyStars.Length; difficulty++)
        {
            if (difficultyStars[difficulty] != null)
            {
                difficultyStars[difficulty].text = "0";
            }
        }
        return total;
    }
}
