using UnityEngine;

/// <summary>
/// The cover over an ability button while it recharges: the fill runs down from full to empty and
/// the label counts the seconds left.
/// </summary>
public class Cooldown : MonoBehaviour
{
    public UISprite fill;
    public UILabel timeLabel;

    private float total;
    private float remaining;

    public void SetCooldownTime(float seconds)
    {
        total = seconds;
        remaining = seconds;
        Show();
    }

    private void Update()
    {
        if (remaining > 0f)
        {
            // Scaled time, as the button waits with WaitForSeconds.
            remaining = Mathf.Max(0f, remaining - Time.deltaTime);
            Show();
        }
    }

    private void Show()
    {
        if (fill != null)
        {
            fill.fillAmount = total > 0f ? remaining / total : 0f;
        }
        if (timeLabel != null)
        {
            timeLabel.text = remaining > 0f ? Mathf.CeilToInt(remaining).ToString() : string.Empty;
        }
    }
}
