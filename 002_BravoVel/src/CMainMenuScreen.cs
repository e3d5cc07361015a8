/*
 * Runs the main menu screen. Initialise binds the promo buttons to click handlers. Each
 * SetActive(true) refreshes the overlay references and decides which promo buttons show. Only the
 * first activation runs the startup popup chain: ShowDynamicPopup, or failing that
 * ShowLocalisationPopup, then ShowVersionPopup. Most click handlers log an analytics event, hide
 * all overlays and open a confirm overlay whose action button opens a web page or creates a game
 * and switches screen. DynamicURL handles the dynamic popup's action by opening a link or
 * rebuilding a breadcrumb path from an app-link key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Accessibility;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class CMainMenuScreen : IGameScreen
{
	public UIButton buttonDiscord;

	public UIButton buttonMobile;

	public UIButton buttonSoundtrack;

	public UIButton buttonCureDLC;

	public UIButton buttonCovidInfo;

	public UIButton buttonOutbreak;

	public UIButton buttonXenolith;

	public UIButton buttonSurvey;

	public UIPromoRotation promoRotation;

	public UITable promoTable;

	[Header("Unused UI")]
	public UIButton buttonFacebook;

	public UIButton buttonTwitter;

	public UIButton buttonMerchandise;

	public UIButton buttonMerchandise2;

	public UIButton buttonBoardGame;

	private CConfirmOverlay mpConfirm;

	private CConfirmOverlay mpConfirmSingle;

	private CConfirmLocalisationOverlay mpLocalisation;

	public CMainStartSubScreen startSubScreen;

	private FocusGroup promoFocusGroup;

	/// <summary>
	/// Stays true until the first SetActive(true), so the startup popup chain and the lobby invite
	/// check run once per instance rather than on every return to the menu.
	/// </summary>
	private bool firstShow = true;

	/// <summary>
	/// Built lazily on first access as a vertical group of five buttons; the Outbreak, Xenolith and
	/// Survey buttons are not part of it.
	/// </summary>
	public FocusGroup PromoFocusGroup
	{
		get
		{
			if (promoFocusGroup == null)
			{
				promoFocusGroup = new FocusGroup(EFocusGroupAxis.Vertical, buttonDiscord, buttonMobile, buttonSoundtrack, buttonCureDLC, buttonCovidInfo);
			}
			return promoFocusGroup;
		}
	}

	/// <summary>
	/// Uses EventDelegate.Set rather than Add, so calling Initialise again replaces each button's
	/// click handler instead of stacking duplicates.
	/// </summary>
	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(buttonDiscord.onClick, Discord);
		EventDelegate.Set(buttonMobile.onClick, Mobile);
		EventDelegate.Set(buttonSoundtrack.onClick, ClickSoundtrack);
		EventDelegate.Set(buttonCureDLC.onClick, CureDLC);
		EventDelegate.Set(buttonOutbreak.onClick, ClickOutbreak);
		EventDelegate.Set(buttonXenolith.onClick, ClickXenolith);
		EventDelegate.Set(buttonSurvey.onClick, ClickSurvey);
	}

	/// <summary>
	/// Accessibility is notified before the base activation in both directions; deactivation stops
	/// right after the base call.
	/// </summary>
	public override void SetActive(bool b)
	{
		AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (!b)
		{
			return;
		}
		buttonBoardGame.gameObject.SetActive(value: false);
		CInterfaceManager.instance.SetPortRendererState(state: false);
		// The overlay references are fetched again on every activation; the explicit cast throws
		// if the translation overlay is not a CConfirmLocalisationOverlay.
		mpConfirm = CUIManager.instance.redConfirmOverlay;
		mpConfirmSingle = CUIManager.instance.redSingleButtonConfirmOverlay;
		mpLocalisation = (CConfirmLocalisationOverlay)CUIManager.instance.GetOverlay("Red_Translation_Overlay");
		if (firstShow)
		{
			firstShow = false;
			ShowDynamicPopup();
			// The "as" cast yields null on other network types, so the pre-startup invite check
			// only runs on that network.
			CNetworkSteam cNetworkSteam = CNetworkManager.network as CNetworkSteam;
			if (cNetworkSteam != null)
			{
				cNetworkSteam.CheckForPreStartupLobyInvite();
			}
		}
		// num counts how many of the Cure, Xenolith and Outbreak promos are visible, and a cap of
		// two decides the rest. Example: Cure owned with completion 0 is hidden; Xenolith not
		// owned is shown (num 1); earned XP 0 with num 1 shows Outbreak (num 2); Survey is then
		// hidden. With both DLCs completed and XP 5, num stays 0 and only Survey shows.
		int num = 0;
		// The Cure button hides only when the DLC is owned and the completion value is 0 or more;
		// a negative completion keeps it visible.
		if (Main.HasCureDLC() && CNetworkManager.network.LocalPlayerInfo.GetCureCompletion(Disease.ECureScenario.Cure_Standard) >= 0)
		{
			buttonCureDLC.gameObject.SetActive(value: false);
		}
		else
		{
			buttonCureDLC.gameObject.SetActive(value: true);
			num++;
		}
		if (Main.HasXenolithDLC() && CNetworkManager.network.LocalPlayerInfo.GetDiseaseCompletion(Disease.EDiseaseType.XENOLITH_TYPE) >= 0)
		{
			buttonXenolith.gameObject.SetActive(value: false);
		}
		else
		{
			buttonXenolith.gameObject.SetActive(value: true);
			num++;
		}
		// Outbreak is promoted only to players with fewer than 2 earned XP, and only while fewer
		// than two other promos are visible.
		if (MissionController.Instance.rewards.CalculateEarnedXP() < 2 && num < 2)
		{
			buttonOutbreak.gameObject.SetActive(value: true);
			num++;
		}
		else
		{
			buttonOutbreak.gameObject.SetActive(value: false);
		}
		if (num < 2)
		{
			buttonSurvey.gameObject.SetActive(value: true);
		}
		else
		{
			buttonSurvey.gameObject.SetActive(value: false);
		}
		// Asks the table to lay itself out again so the rows close up after the visibility changes
		// above.
		promoTable.repositionNow = true;
	}

	private void ShowDynamicPopup()
	{
		if (!string.IsNullOrEmpty(CGameManager.dynamicPopupText))
		{
			JSONNode jSONNode = JSON.Parse(CGameManager.dynamicPopupText);
			if (jSONNode != null)
			{
				// True when Player_FirstTime has never been set; in that case the popup is shown
				// even if its id is already recorded.
				bool flag = string.IsNullOrEmpty(PlayerPrefs.GetString("Player_FirstTime", string.Empty));
				string @string = PlayerPrefs.GetString("Dynamic_Popups_Shown", "");
				// An id already in the stored list suppresses the popup, and so does the rest of
				// the startup chain.
				if (@string.Contains(jSONNode["id"]) && !flag)
				{
					return;
				}
				// The new id is appended and the list is split and rebuilt without duplicates,
				// keeping first occurrences in order. Example: "a,b" plus id "a" gives "a,b,a",
				// which is rebuilt as "a,b".
				if (!string.IsNullOrEmpty(@string))
				{
					@string += ",";
				}
				@string += jSONNode["id"];
				string[] array = @string.Split(',');
				HashSet<string> hashSet = new HashSet<string>();
				// Marks the first kept entry so the rebuilt list gets no leading comma.
				bool flag2 = true;
				@string = "";
				string[] array2 = array;
				foreach (string item in array2)
				{
					if (!hashSet.Contains(item))
					{
						if (!flag2)
						{
							@string += ",";
						}
						@string += item;
						hashSet.Add(item);
						flag2 = false;
					}
				}
				PlayerPrefs.SetString("Dynamic_Popups_Shown", @string);
				PlayerPrefs.SetString("Player_FirstTime", "1");
				CConfirmOverlay overlay = CUIManager.instance.redConfirmOverlay;
				string text = jSONNode["icon"];
				IEnumerator imageLoader = null;
				// An icon switches to the image overlay, clears its sprite and starts the
				// download; imageLoader is kept so either button can stop a download still in
				// progress.
				if (!string.IsNullOrEmpty(text))
				{
					overlay = CUIManager.instance.redConfirmImageOverlay;
					CUIManager.instance.redConfirmImageOverlay.SpriteName = null;
					IEnumerator ctx;
					imageLoader = (ctx = LoadDynamicPopupImage(text, (CConfirmImageOverlay)overlay));
					StartCoroutine(ctx);
				}
				// Close stops the loader and hides the overlay; the action button stops the loader
				// and runs DynamicURL. The early return skips the localisation and version popups.
				CUIManager.instance.RawConfirmOverlay(overlay, jSONNode["title"], jSONNode["text"], jSONNode["close"], jSONNode["button"], delegate
				{
					if (imageLoader != null)
					{
						StopCoroutine(imageLoader);
					}
					CUIManager.instance.HideOverlay(overlay);
				}, delegate
				{
					if (imageLoader != null)
					{
						StopCoroutine(imageLoader);
					}
					DynamicURL();
				});
				return;
			}
		}
		// Reached when the popup text is empty or does not parse.
		ShowLocalisationPopup();
	}

	/// <summary>
	/// Coroutine that downloads the icon as a non-readable texture and assigns it only when the
	/// request ends without error and the texture is non-null; failures are logged with the URL.
	/// </summary>
	private IEnumerator LoadDynamicPopupImage(string url, CConfirmImageOverlay overlay)
	{
		using UnityWebRequest www = UnityWebRequestTexture.GetTexture(url, nonReadable: true);
		yield return www.SendWebRequest();
		if (www.isDone && string.IsNullOrEmpty(www.error))
		{
			Texture2D content = DownloadHandlerTexture.GetContent(www);
			if ((bool)content)
			{
				overlay.CustomImage = content;
			}
		}
		else
		{
			Debug.LogError("ERROR LOADING CUSTOM POPUP FROM '" + url + "' - " + www.error);
		}
	}

	/// <summary>
	/// Parses the popup text again. A non-empty "link" takes precedence over "applink", and with
	/// neither nothing happens.
	/// </summary>
	private void DynamicURL()
	{
		JSONNode jSONNode = JSON.Parse(CGameManager.dynamicPopupText);
		JSONNode jSONNode2 = jSONNode["link"];
		JSONNode jSONNode3 = jSONNode["applink"];
		if (jSONNode2 != null && !string.IsNullOrEmpty(jSONNode2.Value))
		{
			// The link is appended as the query of a redirect URL, and then the version popup
			// continues the chain.
			Application.OpenURL("http://l.studio.example/?" + jSONNode2);
			ShowVersionPopup();
		}
		else
		{
			if (jSONNode3 == null || string.IsNullOrEmpty(jSONNode3.Value))
			{
				return;
			}
			// The app-link key maps to a list of screen names. An unknown key leaves value null,
			// but the UI history is still cleared on the next line.
			UIFlowData.aurochUIHistoryMap.TryGetValue(jSONNode3.Value, out var value);
			CUIManager.instance.ClearHistory();
			IGameScreen screen = CUIManager.instance.GetScreen("MainMenuScreen");
			IGameScreen screen2 = CUIManager.instance.GetScreen("GameSetupScreen");
			bool flag = false;
			// Needs at least two names. Every name but the last is saved as a main-menu
			// breadcrumb, except "GameSetupScreen"; the last name becomes the active sub screen.
			// Example: ["A","B","C"] saves A and B and activates C.
			if (value != null && value.Count > 1)
			{
				if (value.Contains("GameSetupScreen"))
				{
					flag = true;
				}
				for (int num = 0; num < value.Count - 1; num++)
				{
					string screenName = value[num];
					List<IGameSubScreen> list = new List<IGameSubScreen>();
					if (!(screenName == "GameSetupScreen"))
					{
						list.Add(screen.GetSubScreen(screenName));
						CUIManager.instance.SaveBreadcrumb(screen, list);
					}
				}
				// A path that contains GameSetupScreen creates a classic game and opens the setup
				// screen instead of activating the last sub screen.
				if (flag)
				{
					CGameManager.gameType = IGame.GameType.Classic;
					CGameManager.CreateGame(null);
					CUIManager.instance.SetActiveScreen(screen2);
					return;
				}
				// "speedruns" and "scenarios" set the matching game type; any other key leaves
				// gameType unchanged.
				if (jSONNode3.Value == "speedruns")
				{
					CGameManager.gameType = IGame.GameType.SpeedRun;
				}
				else if (jSONNode3.Value == "scenarios")
				{
					CGameManager.gameType = IGame.GameType.Official;
				}
				CUIManager.instance.SetActiveScreen(screen);
				// The current sub screen is cleared first so the target is activated from an empty
				// state.
				screen.SetActiveSubScreen(null);
				screen.SetActiveSubScreen(screen.GetSubScreen(value[value.Count - 1]));
			}
		}
	}

	/// <summary>
	/// The active language is read and discarded; control passes straight to the version popup.
	/// </summary>
	private void ShowLocalisationPopup()
	{
		_ = CLocalisationManager.ActiveLanguage;
		ShowVersionPopup();
	}

	/// <summary>
	/// The translation overlay is hidden only while localisation is not yet accepted; the version
	/// popup follows in both cases.
	/// </summary>
	private void AcceptLocalisationMessage()
	{
		if (!COptionsManager.instance.IsLocalisationAccepted())
		{
			CUIManager.instance.HideOverlay("Red_Translation_Overlay");
		}
		ShowVersionPopup();
	}

	/// <summary>
	/// The Outbreak modal is shown once, flagged by OutbreakModalSeen = 1, and only after the VIRUS
	/// type is unlocked. Otherwise an outdated stored version is updated. At most one of these runs
	/// per call.
	/// </summary>
	private void ShowVersionPopup()
	{
		if (MissionController.Instance.OutbreakSettings.GetInt("OutbreakModalSeen", 0) != 1 && CNetworkManager.network.LocalPlayerInfo.GetDiseaseUnlocked(Disease.EDiseaseType.VIRUS))
		{
			OutbreakOverlay();
			MissionController.Instance.OutbreakSettings.SetInt("OutbreakModalSeen", 1);
		}
		else if (!COptionsManager.instance.IsCurrentVersion())
		{
			COptionsManager.instance.SetVersion();
		}
	}

	private void BoardGame()
	{
		Analytics.Event("Click BoardGame", true);
		CUIManager.instance.HideAllOverlays();
		CConfirmOverlay kickstarterConfirmOverlay = CUIManager.instance.kickstarterConfirmOverlay;
		CUIManager.instance.LocalisedConfirmOverlay(kickstarterConfirmOverlay, "FE_Board_Game_Popup_Header", "FE_Board_Game_Popup_Text", "Close", "FE_Getitnow", null, OpenBoardGameWebsite);
	}

	private void OpenBoardGameWebsite()
	{
		ElvotixAnalytics.OpenURL("www.game.example/gettheboardgame");
	}

	/// <summary>
	/// Both branches show the same overlay text; owners get a Play button that starts a Cure game,
	/// and everyone else gets a button that opens the store page.
	/// </summary>
	private void CureDLC()
	{
		Analytics.Event("Click CureDLC", true);
		CUIManager.instance.HideAllOverlays();
		if (Main.HasCureDLC())
		{
			CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.cureDLCOverlay, "FE_Cure_DLC_Popup_Header", "FE_Cure_DLC_Popup_Text", "Close", "Play", null, JumpToCureGame);
		}
		else
		{
			CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.cureDLCOverlay, "FE_Cure_DLC_Popup_Header", "FE_Cure_DLC_Popup_Text", "Close", "FE_Getitnow", null, OpenCureDLCWebsite);
		}
	}

	private void OutbreakOverlay()
	{
		CUIManager.instance.HideAllOverlays();
		CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.outbreakOverlay, "Outbreak Mode", "Daily diseases come to Plague Inc! Infect the world with new outbreaks, game mechanics and powerful pathogen upgrades.", "Close", "Play", null, JumpToOutbreakGame);
	}

	private void ClickOutbreak()
	{
		Analytics.Event("Click Outbreak", true);
		CUIManager.instance.HideAllOverlays();
		OutbreakOverlay();
	}

	/// <summary>
	/// As in the other jump methods, gameType is assigned before CreateGame and before switching to
	/// the mode's setup screen.
	/// </summary>
	private void JumpToOutbreakGame()
	{
		IGameScreen screen = CUIManager.instance.GetScreen("GameSetupScreen_Outbreak");
		CGameManager.gameType = IGame.GameType.Outbreak;
		CGameManager.CreateGame(null);
		CUIManager.instance.SetActiveScreen(screen);
	}

	private void JumpToXenolithGame()
	{
		// Stores the Xenolith type's name under CGSDisease-last before creating a classic game.
		PlayerPrefs.SetString("CGSDisease-last", Disease.EDiseaseType.XENOLITH_TYPE.ToString());
		IGameScreen screen = CUIManager.instance.GetScreen("GameSetupScreen");
		CGameManager.gameType = IGame.GameType.Classic;
		CGameManager.CreateGame(null);
		CUIManager.instance.SetActiveScreen(screen);
	}

	private void XenolithOverlay()
	{
		CUIManager.instance.HideAllOverlays();
		CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.xenolithOverlay, "DLC: Aliens & Anti-Vaxxers", "An alien crystal meteorite starts transforming the planet into an alien landscape. It doesn't even notice the humans living on the surface...", "Close", "FE_Getitnow", null, OpenXenolithDLCWebsite);
	}

	/// <summary>
	/// Reuses the social-media warning keys with No/Yes buttons; Yes opens the survey page.
	/// </summary>
	private void SurveyOverlay()
	{
		CUIManager.instance.HideAllOverlays();
		CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.redConfirmOverlay, "IG_Social_Media_warning_Title", "IG_Social_Media_warning_Text", "No", "Yes", null, OpenSurveyWebsite);
	}

	public void OpenSurveyWebsite()
	{
		Application.OpenURL("http://www.game.example/plaguepoll");
	}

	public void OpenXenolithDLCWebsite()
	{
		Application.OpenURL("https://store.steampowered.com/app/4508320/Plague_Inc_Aliens__AntiVaxxers/");
	}

	/// <summary>
	/// Owners go straight into a Xenolith game, while everyone else sees the store overlay.
	/// </summary>
	private void ClickXenolith()
	{
		Analytics.Event("Click Xenolith", true);
		CUIManager.instance.HideAllOverlays();
		if (Main.HasXenolithDLC())
		{
			JumpToXenolithGame();
		}
		else
		{
			XenolithOverlay();
		}
	}

	private void ClickSurvey()
	{
		Analytics.Event("Click Survey", true);
		CUIManager.instance.HideAllOverlays();
		SurveyOverlay();
	}

	public void JumpToCureGame()
	{
		IGameScreen screen = CUIManager.instance.GetScreen("GameSetupScreen_Cure");
		CGameManager.gameType = IGame.GameType.Cure;
		CGameManager.CreateGame(null);
		CUIManager.instance.SetActiveScreen(screen);
	}

	public void OpenCureDLCWebsite()
	{
		Application.OpenURL("http://game.example/getcureevolved");
	}

	private void CovidInfo()
	{
		Analytics.Event("Click Covid", true);
		CUIManager.instance.HideAllOverlays();
		CUIManager.instance.LocalisedConfirmOverlay(CUIManager.instance.cureConfirmOverlay, "FE_Covid_Popup_Header", "FE_Covid_Popup_Text", "Close", "Find out more", null, OpenCovidInfoWebsite);
	}

	private void OpenCovidInfoWebsite()
	{
		Application.OpenURL("http://game.example/cureinfo");
	}

	private void Mobile()
	{
		Analytics.Event("Click Mobile", true);
		CUIManager.instance.HideAllOverlays();
		CConfirmOverlay mobileConfirmOverlay = CUIManager.instance.mobileConfirmOverlay;
		CUIManager.instance.LocalisedConfirmOverlay(mobileConfirmOverlay, "FE_Mobile_Phone_Title", "FE_Mobile_Phone_Text", "FE_Mobile_Phone_Cancel", "FE_Mobile_Phone_Open", null, OpenPlagueWebsite);
	}

	private void OpenPlagueWebsite()
	{
		Analytics.Event("Visit Mobile", true);
		Application.OpenURL("http://l.studio.example/?http://www.game.example");
	}

	/// <summary>
	/// Opens the store URI directly, without a confirm overlay.
	/// </summary>
	private void ClickSoundtrack()
	{
		Analytics.Event("Visit Soundtrack", true);
		Application.OpenURL("steam://store/315960");
	}

	private void Facebook()
	{
		CSocialShare.instance.OpenFacebook();
	}

	private void Twitter()
	{
		CSocialShare.instance.OpenTwitter();
	}

	private void Discord()
	{
		CSocialShare.instance.OpenDiscord();
	}

	/// <summary>
	/// The current breadcrumb is saved before the sub screen switches, so going back returns to the
	/// present view.
	/// </summary>
	private void Merchandise()
	{
		Analytics.Event("Click Merchandise", true);
		CUIManager.instance.HideAllOverlays();
		IGameScreen screen = CUIManager.instance.GetScreen("MainMenuScreen");
		CUIManager.instance.SaveBreadcrumbCurrent();
		CUIManager.instance.SetSubScreen(screen.GetSubScreen("Menu_Sub_Merchandise"));
	}

	/// <summary>
	/// The single-button overlay is captured in a local variable so the OK delegate hides that same
	/// instance; the two version-error handlers below follow the same pattern.
	/// </summary>
	public void OnNetworkConnectionError()
	{
		CConfirmOverlay confirmOverlay = CUIManager.instance.redSingleButtonConfirmOverlay;
		CUIManager.instance.LocalisedConfirmOverlay(confirmOverlay, "FE_Multiplayer_PopUp_Network_Connection_Error_Title", "FE_Multiplayer_PopUp_Network_Connection_Error_Text", "OK", null, delegate
		{
			CUIManager.instance.HideOverlay(confirmOverlay);
		});
	}

	public void OnFriendMultiplayerMismatchVersionError()
	{
		CConfirmOverlay confirmOverlay = CUIManager.instance.redSingleButtonConfirmOverlay;
		CUIManager.instance.LocalisedConfirmOverlay(confirmOverlay, "FE_Multiplayer_PopUp_Network_Friend_Mismatch_Version_Title", "FE_Multiplayer_PopUp_Network_Friend_Mismatch_Version_Text", "OK", null, delegate
		{
			CUIManager.instance.HideOverlay(confirmOverlay);
		});
	}

	public void OnMultiplayerVersionError()
	{
		CConfirmOverlay confirmOverlay = CUIManager.instance.redSingleButtonConfirmOverlay;
		CUIManager.instance.LocalisedConfirmOverlay(confirmOverlay, "FE_Multiplayer_PopUp_Version_Error_Title", "FE_Multiplayer_PopUp_Version_Error_Text", "OK", null, delegate
		{
			CUIManager.instance.HideOverlay(confirmOverlay);
		});
	}
}
