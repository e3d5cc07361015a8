using UnityEngine;

/// <summary>
/// Button for one gem in the multiplayer HUD: it shows the gem's cost and shortcut key and is
/// enabled only while the local disease can pay for it.
/// </summary>
public class GemButton : MonoBehaviour
{
    public UIButton button;
    public UISprite icon;
    public GameObject highlight;
    public UILabel cost;
    public UILabel shortcutKey;

    /// <summary>The gem's key in the game's gem list.</summary>
    [HideInInspector]
    public string gemType;
    [HideInInspector]
    public GemAbility gem;
    [HideInInspector]
    public float cooldownTime;

    public int Cost
    {
        get { return gem != null ? gem.cost : 0; }
    }

    public void SetAbility(string type, GemAbility g, float cooldownSeconds, string key)
    {
        gemType = type;
        gem = g;
        cooldownTime = cooldownSeconds;
        if (icon != null)
        {
            icon.spriteName = g.graphic;
        }
        if (shortcutKey != null)
        {
            shortcutKey.text = key;
        }
        highlight.SetActive(false);
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (cost != null)
        {
            cost.text = Cost.ToString();
        }
        Disease disease = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
        if (button != null && disease != null)
        {
            button.isEnabled = disease.evoPoints >= Cost;
        }
    }
}
