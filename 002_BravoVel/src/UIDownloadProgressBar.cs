using UnityEngine;

/// <summary>
/// UI Script to display download progress of downloaded items whose metadata are already known
/// </summary>
public class UIDownloadProgressBar : MonoBehaviour
{
    /// <summary>
    /// Reference to child label which shows the preview title of the downlaoded scenario
    /// </summary>
    public UILabel titleLabel;

    /// <summary>
    /// Reference to child sprite which shows the downlaod progress as slider fill
    /// </summary>
    public UISprite foregroundSprite;

    /// <summary>
    /// Reference to child sprite which shows the progress bar sprite image
    /// </summary>
    public UISprite backgroundSprite;

    /// <summary>
    /// Function used to set the preview title of the download progress bar
    /// </summary>
    /// <param name="titleText">scenario title as shown in the Downloads Panel</param>
    /// <param name="autoLocalise">option to autolocalize based on current language of the game</param>
    public void SetTitle(string titleText, bool autoLocalise = true)
    {
        if(titleLabel != null)
        {
           // titleText is always used as a localisation key here, and the label shows whatever the
           // localisation manager returns for it.
           string localisedTitle = CLocalisationManager.GetText(titleText);
           titleLabel.text = localisedTitle;
        }
        else
        {
            // A missing label only logs an error. The title is left unchanged and nothing is
            // thrown.
            Debug.LogError("Title Label not valid");
        }
    }

    /// <summary>
    /// Function used to update the downloa progress bar
    /// </summary>
    /// <param name="progressValue">progress between 0 and 1</param>
    public void SetProgress(float progressValue)
    {
        if(foregroundSprite != null)
        {
            // progressValue is expected in 0..1, so 0.25 fills a quarter of the bar.
            foregroundSprite.fillAmount = progressValue;
        }
        else
        {
            Debug.LogError("Foreground sprite for progress bar not valid");
        }
    }

}
