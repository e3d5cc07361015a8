using UnityEngine;

/// <summary>
/// One line of the chat log: "sender: message". While the chat is closed, a line fades out
/// fadeDelay seconds after the message arrived.
/// </summary>
public class ChatMessageItem : MonoBehaviour
{
    public UILabel chatMessageLbl;
    public GameObject background;

    public float fadeDelay = 6f;
    public float fadeDuration = 1f;

    private ChatEntry entry;
    private bool fade;

    public void Populate(ChatEntry chatEntry, bool fadeOut, bool showBackground)
    {
        entry = chatEntry;
        fade = fadeOut;
        string sender = (chatEntry.player != null) ? chatEntry.player.name : string.Empty;
        chatMessageLbl.text = string.IsNullOrEmpty(sender) ? chatEntry.message : sender + ": " + chatEntry.message;
        if (background != null)
        {
            background.SetActive(showBackground);
        }
        UpdateAlpha();
    }

    public void Clear()
    {
        entry = null;
        fade = false;
        chatMessageLbl.text = string.Empty;
        chatMessageLbl.alpha = 1f;
    }

    private void Update()
    {
        UpdateAlpha();
    }

    private void UpdateAlpha()
    {
        if (entry == null)
        {
            return;
        }
        float age = Time.time - entry.createdAt;
        chatMessageLbl.alpha = fade ? 1f - Mathf.Clamp01((age - fadeDelay) / fadeDuration) : 1f;
    }
}
