/*
 * Opens social media pages and share links in the system browser, but only from a localised
 * confirmation overlay. Each public method picks a stored page URL or builds a share URL with
 * escaped query values, then hands it to SocialMediaPopup. SocialMediaPopup shows the overlay and
 * opens the URL from the delegate passed next to the "Yes" label. The static instance is assigned
 * in Awake, so the most recently awakened component is the one reachable through it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CSocialShare : MonoBehaviour
{
    public static CSocialShare instance = null;

    public string imageBaseURL;
    public string facebookPage;
    public string twitterPage;
    public string discordPage;

    private void Awake()
    {
        instance = this;
    }

    #region Social Accounts

    public void OpenFacebook()
    {
        SocialMediaPopup(facebookPage);
    }

    public void OpenTwitter()
    {
        SocialMediaPopup(twitterPage);
    }

    public void OpenDiscord()
    {
        SocialMediaPopup(discordPage);
    }

    void SocialMediaPopup(string url)
    {
        // The red overlay is used when no game is running (CGameManager.game is null), and the
        // standard overlay is used during a game.
        CConfirmOverlay overlay = (CGameManager.game == null) ? CUIManager.instance.redConfirmOverlay : CUIManager.instance.standardConfirmOverlay;
        overlay.ShowLocalised(
        "IG_Social_Media_warning_Title",
        "IG_Social_Media_warning_Text",
        "No",
        "Yes",
        null,
        delegate()
        {
            // The lambda captures both the chosen overlay and the url, so each popup opens the URL
            // it was created with.
            OpenedBrowser(overlay, url);
        });
    }

    void OpenedBrowser(CConfirmOverlay confirm, string url)
    {
        Application.OpenURL(url);
    }
    #endregion

    #region Message Sharing

    public void ShareMessageFacebook(string message, string shareLink)
    {
        string appName = CLocalisationManager.GetText("Plague Inc.");
        // Each value is escaped separately so that spaces, '&' or '=' inside the message or link
        // cannot split the query; the share link is also sent as the redirect target.
        string url = "https://www.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&display=popup" +
        "&description=" + UnityWebRequest.EscapeURL(message) +
        "&link=" + UnityWebRequest.EscapeURL(shareLink) +
        "&redirect_uri=" + UnityWebRequest.EscapeURL(shareLink);
        
        url += "&caption=" + UnityWebRequest.EscapeURL(appName);
        url += "&picture=" + UnityWebRequest.EscapeURL("http://cdn.studio.example/plague/logo.jpg");
        SocialMediaPopup(url);
    }

    public void ShareMessageTwitter(string message, string shareLink)
    {
        string url = "http://twitter.com/intent/tweet?" +
            "url=" + UnityWebRequest.EscapeURL(shareLink) +
            "&text=" + UnityWebRequest.EscapeURL(message);

        SocialMediaPopup(url);
    }

    public void ShareMessageEmail(string message, string shareLink)
    {
        string appName = CLocalisationManager.GetText("Plague Inc.");

        // EscapeURL turns spaces into '+', which mail clients show literally in a mailto body, so
        // '+' is swapped for %20, e.g. "Hi there" → "Hi+there" → "Hi%20there"; a real '+' was
        // already escaped as %2B and is untouched.
        string url = "mailto:?subject=" + UnityWebRequest.EscapeURL(appName).Replace("+", "%20") +
            "&body=" + UnityWebRequest.EscapeURL(message + "\n\n" + shareLink).Replace("+", "%20");

        SocialMediaPopup(url);
    }
    #endregion
}
