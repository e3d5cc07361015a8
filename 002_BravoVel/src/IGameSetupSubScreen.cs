/*
 * Base class for one step of game setup. Setup clears the completion flag, hides the extra info
 * box and deactivates every background-mode object, and ChooseOption marks the step complete. The
 * other virtual methods give defaults for steps to override: not locked, going back allowed, zero
 * progress.
 */
using UnityEngine;

public class IGameSetupSubScreen : IGameSubScreen
{
	public string title;
	public bool showTitle;

    public GameObject[] backgroundMode;
    public GameObject[] activeMode;

    public GameObject additionalInfoBox;
    public int screenIndex;

    public bool setupComplete = false;
    public bool progressBar = false;
    public string progressTitle;

    public override void Setup()
    {
        base.Setup();

        setupComplete = false;

        if (additionalInfoBox)
            additionalInfoBox.gameObject.SetActive(false);

        for (int i = 0; i < backgroundMode.Length; i++)
            NGUITools.SetActive(backgroundMode[i], false);
    }

    public virtual bool CheckScreenLocked()
    {
        return false;
    }

    public virtual bool ChooseOption()
    {
        setupComplete = true;
        return true;
    }

    public virtual bool CheckClickPrevious()
    {
        return true;
    }

    /// <summary>Going back from a setup step goes to the step before it, as the Previous button does.</summary>
    protected override void Back()
    {
        // Only when the owning screen is a CGSScreen does Back go through its Previous handler,
        // and then the base Back is skipped.
        CGSScreen setup = gameScreen as CGSScreen;
        if (setup != null)
        {
            setup.OnClickPrevious();
            return;
        }
        base.Back();
    }

    public virtual float GetProgress()
    {
        return 0.0f;
    }
}
