/*
 * Wires the about menu's five buttons to handlers. Each handler saves the current breadcrumb,
 * hides the "Start" sub-screen and shows one named sub-screen. Initialise also builds a single
 * vertical focus group for directional navigation, and each activation rewrites the version label.
 */
using UnityEngine;

public class CMainAboutSubScreen : CMainSubScreen 
{
	public UIButton buttonCredits;
	public UIButton buttonLisences;
	public UIButton buttonReport;
	public UIButton buttonPrivacy;
	public UIButton buttonHowToPlay;
	public UILabel	labelVersion;

	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(buttonCredits.onClick, Credits);
		EventDelegate.Set(buttonLisences.onClick, Licenses);
		EventDelegate.Set(buttonReport.onClick, Report);
		EventDelegate.Set(buttonPrivacy.onClick, Privacy);
		EventDelegate.Set(buttonHowToPlay.onClick, HowToPlay);

		// One vertical group holds all five buttons plus the inherited back button, so directional
		// focus moves through them in the order listed here.
		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[]
		{
			new FocusGroup(EFocusGroupAxis.Vertical,new UIWidgetContainer[]
			{
				buttonReport,buttonHowToPlay,buttonCredits,buttonPrivacy,buttonLisences,buttonBack
			}),
		});
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		// Replaces %version in the localised info text with the options version, then appends the
		// multiplayer version read from the network object as CNetworkSteam.
		if (b)
			labelVersion.text = CLocalisationManager.GetText("FE_Info_Text").Replace("%version", COptionsManager.instance.version) + " Steam (MP: " + (CNetworkManager.network as CNetworkSteam).GameNetworkVersion + ")";
	}

	void Credits()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		gameScreen.HideSubScreen("Start");
		CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Credits"));
	}

	void Licenses()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		gameScreen.HideSubScreen("Start");
		CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Licenses"));
	}

	void Report()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		gameScreen.HideSubScreen("Start");
		// The report screen, unlike the other targets, gets SetDefaults before it becomes the
		// current sub-screen.
		CMainReportSubScreen sc = (gameScreen.GetSubScreen("Menu_Sub_ReportBug") as CMainReportSubScreen);
		sc.SetDefaults();
		CUIManager.instance.SetSubScreen(sc);
	}

	void Privacy()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		gameScreen.HideSubScreen("Start");
		CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Privacy"));
	}

	void HowToPlay()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		gameScreen.HideSubScreen("Start");
		CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_HowToPlay"));
	}
}
