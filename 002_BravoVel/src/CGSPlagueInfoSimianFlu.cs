/*
 * Drives an info panel with a main content view and two subviews, synopsis and developer, that
 * take its place. Initialise hooks every button's click to its handler, and Setup, activation and
 * the close buttons all return to the main view with both subviews hidden. Activation also loads a
 * title texture matching the active language. The trailer, info and tickets handlers pass their
 * link through a confirmation overlay before opening it.
 */
using UnityEngine;

public class CGSPlagueInfoSimianFlu : IPlagueInfoPanel
{
    /// <summary>
    /// Arrays let any number of buttons share one handler; Initialise hooks every element, so an
    /// empty array adds nothing.
    /// </summary>
    public UIImageButton[] watchTrailerButton;
    public UIImageButton[] closeButton;

    public UIImageButton buyTicketsButton;
    public UIImageButton synopsisButton;
    public UIImageButton infoButton;

    public UIImageButton developerButton;

    public GameObject content;
    public GameObject synopsis;
    public GameObject developer;

    public UITexture potaTexture;

    /// <summary>
    /// Resets the three views before hooking handlers, so the panel starts on the main content
    /// whatever state the scene left it in.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();
        content.SetActive(true);
        synopsis.SetActive(false);
        developer.SetActive(false);
        for (int i = 0; i < watchTrailerButton.Length; i++)
        {
            EventDelegate.Add(watchTrailerButton[i].onClick, new EventDelegate.Callback(OnClickTrailer));
        }
        for (int i = 0; i < closeButton.Length; i++)
        {
            EventDelegate.Add(closeButton[i].onClick, new EventDelegate.Callback(OnClickClose));
        }

        EventDelegate.Add(buyTicketsButton.onClick, new EventDelegate.Callback(OnClickTickets));
        EventDelegate.Add(infoButton.onClick, new EventDelegate.Callback(OnClickInfo));

        EventDelegate.Add(synopsisButton.onClick, new EventDelegate.Callback(OnClickSynopsis));
        EventDelegate.Add(developerButton.onClick, new EventDelegate.Callback(OnClickDeveloper));
    }

    public override void Setup()
    {
        base.Setup();
        content.SetActive(true);
        synopsis.SetActive(false);
        developer.SetActive(false);
    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);
        // Hiding the panel only reaches the base; the view reset, the ticket button hiding and the
        // texture swap run only when it is shown.
        if (b)
        {
            content.SetActive(true);
            synopsis.SetActive(false);
            developer.SetActive(false);

            CLocalisationManager.GetLanguageCode(CLocalisationManager.ActiveLanguage);

            // Hidden each time the panel is shown, while its click handler stays registered from
            // Initialise.
            buyTicketsButton.gameObject.SetActive(false);

            // The resource name is built from the active language with spaces turned into
            // underscores, e.g. Chinese Simplified becomes POTA_Title_Chinese_Simplified; a failed
            // load or cast gives null.
            Texture2D tex = Resources.Load("Textures/Titles/POTA_Title_" + CLocalisationManager.ActiveLanguage.Replace(" ", "_")) as Texture2D;
            if (tex != null)
            {
                potaTexture.mainTexture = tex;
            }
            else
            {
                // Languages without their own title texture fall back to the English one.
                potaTexture.mainTexture = Resources.Load("Textures/Titles/POTA_Title_English") as Texture2D;
            }
        }
    }

    void OnClickTrailer()
    {
        var link = "http://links.example/pota_trailer";
        Debug.Log(link);
        if (!CLocalisationManager.IsValidString(link)) return;
        
        // The red overlay is used when no game is running, the standard one while a game exists.
        var confirm =
            CGameManager.game == null
                ? CUIManager.instance.redConfirmOverlay
                : CUIManager.instance.standardConfirmOverlay;
        
        // The URL is opened only inside the callback handed to the overlay, not here; OnClickInfo
        // and OnClickTickets repeat this same call with their own links.
        confirm.ShowLocalised(
            "IG_Social_Media_warning_Title",
            "IG_Social_Media_warning_Text",
            "No",
            "Yes",
            null,
            () => { Application.OpenURL(link); },
            null,
            null,
            true,
            false,
            false,
            false,
            false
        );
    }

    void OnClickInfo()
    {
        var link = "http://links.example/pota_info";
        if (!CLocalisationManager.IsValidString(link)) return;
        
        var confirm =
            CGameManager.game == null
                ? CUIManager.instance.redConfirmOverlay
                : CUIManager.instance.standardConfirmOverlay;
        
        confirm.ShowLocalised(
            "IG_Social_Media_warning_Title",
            "IG_Social_Media_warning_Text",
            "No",
            "Yes",
            null,
            () => { Application.OpenURL(link); },
            null,
            null,
            true,
            false,
            false,
            false,
            false
        );
    }

    void OnClickTickets()
    {
        var link = "http://links.example/pota_buy_tickets";
        if (!CLocalisationManager.IsValidString(link)) return;
        
        var confirm =
            CGameManager.game == null
                ? CUIManager.instance.redConfirmOverlay
                : CUIManager.instance.standardConfirmOverlay;
        
        confirm.ShowLocalised(
            "IG_Social_Media_warning_Title",
            "IG_Social_Media_warning_Text",
            "No",
            "Yes",
            null,
            () => { Application.OpenURL(link); },
            null,
            null,
            true,
            false,
            false,
            false,
            false
        );
    }

    void OnClickSynopsis()
    {
        // Swaps the main view for the synopsis; OnClickClose undoes it.
        content.SetActive(false);
        synopsis.SetActive(true);
    }

    void OnClickDeveloper()
    {
        content.SetActive(false);
        developer.SetActive(true);
    }

    /// <summary>
    /// Restores the same view state that Setup and SetActive set.
    /// </summary>
    void OnClickClose()
    {
        content.SetActive(true);
        synopsis.SetActive(false);
        developer.SetActive(false);
    }
}
