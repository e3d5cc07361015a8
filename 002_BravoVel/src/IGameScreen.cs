/*
 * Manages a screen made of subscreens, at most one shown per category. Initialise must run first:
 * it finds the main panel, indexes subscreens by GameObject name, links each back to this screen
 * and deactivates it. SetActive then shows either a one-shot override list or the initial list,
 * through SetActiveSubScreen. SetActiveSubScreen fades out whatever held that category and records
 * the new one in currentSubScreen, which Refresh, HideSubScreen and GetActiveSubScreen also read.
 * GetSubScreen resolves names through a substitution table that Setup clears each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accessibility;
using UnityEngine;

public class IGameScreen : MonoBehaviour
{
	[Header("Subscreens")]
	public List<IGameSubScreen> subScreens = new List<IGameSubScreen>();

	public List<IGameSubScreen> initialSubScreens = new List<IGameSubScreen>();

	/// <summary>
	/// Filled by Initialise and keyed by GameObject name, so a later subscreen with a duplicate
	/// name replaces the earlier entry.
	/// </summary>
	private IDictionary<string, IGameSubScreen> subScreenLookup = new Dictionary<string, IGameSubScreen>();

	/// <summary>
	/// Holds the shown subscreen per category, with a null or empty category stored under "main".
	/// </summary>
	private IDictionary<string, IGameSubScreen> currentSubScreen = new Dictionary<string, IGameSubScreen>();

	[Header("Camera Settings")]
	public List<string> enabledRenderEffectCameras = new List<string>();

	public bool enableZoomCamera = false;

	public float mfFadeOutTime = -1f;

	public float mfFadeInTime = -1f;

	public FocusGroupController FocusGroupController;

	/// <summary>
	/// Maps a requested subscreen name to another; GetSubScreen applies it once, so chains of
	/// substitutions are not followed.
	/// </summary>
	private IDictionary<string, string> subScreenSubstitutions = new Dictionary<string, string>();

	/// <summary>
	/// A one-shot list for the next SetActive(true), which resets it to null after use.
	/// </summary>
	internal List<IGameSubScreen> overrideSubScreens;

	/// <summary>
	/// When set, the next activation goes back in history instead of showing any subscreen.
	/// </summary>
	internal bool reloadHistory;

	public UIPanel mainPanel;

	/// <summary>
	/// Reads and writes mainPanel directly, so Initialise must have found a panel first.
	/// </summary>
	public virtual float Alpha
	{
		get
		{
			return mainPanel.alpha;
		}
		set
		{
			mainPanel.SetAlphaRecursive(value, false);
		}
	}

	public virtual void Initialise()
	{
		if (!mainPanel)
		{
			mainPanel = GetComponent<UIPanel>();
			if (!mainPanel)
			{
				// Falls back to the first child's panel; if the object has no children,
				// GetChild(0) throws rather than reaching the log below.
				mainPanel = base.transform.GetChild(0).GetComponent<UIPanel>();
				if (!mainPanel)
				{
					Debug.Log(base.name + " has no main panel");
				}
			}
		}
		foreach (IGameSubScreen subScreen in subScreens)
		{
			if ((bool)subScreen)
			{
				// Missing entries are logged and skipped, so the lookup holds only live
				// subscreens.
				subScreenLookup[subScreen.name] = subScreen;
				subScreen.gameScreen = this;
				subScreen.Initialise();
				// Every subscreen starts hidden; only SetActive or ShowInitialSubScreen makes one
				// visible.
				subScreen.gameObject.SetActive(false);
			}
			else
			{
				Debug.LogError(base.name + " has a missing subscreen.");
			}
		}
	}

	public virtual void Setup()
	{
		ClearSubScreenSubstitutions();
		foreach (IGameSubScreen subScreen in subScreens)
		{
			if ((bool)subScreen)
			{
				subScreen.Setup();
			}
		}
	}

	public void RefreshSubScreens()
	{
		foreach (KeyValuePair<string, IGameSubScreen> item in currentSubScreen)
		{
			if ((bool)item.Value)
			{
				item.Value.Refresh();
			}
		}
	}

	public virtual void Refresh()
	{
		RefreshSubScreens();
	}

	public virtual void SetActive(bool b)
	{
		NGUITools.SetActive(base.gameObject, b);
		if (this.FocusGroupController != null)
		{
			if (b)
			{
				CUIManager.instance.PushFocusGroup(this.FocusGroupController);
			}
			else if (CUIManager.instance.ActiveFocusGroup == this.FocusGroupController)
			{
				CUIManager.instance.PopFocusGroup();
			}
		}
		if (b)
		{
			// The flag is cleared before GoBack so it fires only once; the early return leaves
			// overrideSubScreens in place for a later activation.
			if (reloadHistory)
			{
				reloadHistory = false;
				CUIManager.instance.GoBack();
				return;
			}
			if (overrideSubScreens == null)
			{
				overrideSubScreens = initialSubScreens;
			}
			// Passing null fades out every current subscreen and empties the table, so nothing
			// from the previous visit stays shown.
			SetActiveSubScreen(null);
			foreach (IGameSubScreen overrideSubScreen in overrideSubScreens)
			{
				SetActiveSubScreen(overrideSubScreen);
			}
			// The next activation falls back to initialSubScreens unless a caller sets a new
			// override list.
			overrideSubScreens = null;
		}
		else
		{
			UITooltip.ShowText(null);
		}
	}

	public virtual void SetActiveSubScreen(IGameSubScreen subScreen)
	{
		// The accessibility manager is told of every request, including null and requests that are
		// ignored below.
		AccessibilityMgr.OnSubScreenRequested(subScreen);
		if (subScreen != null)
		{
			string text = subScreen.category;
			if (string.IsNullOrEmpty(text))
			{
				text = "main";
			}
			if (currentSubScreen.ContainsKey(text) && (bool)currentSubScreen[text])
			{
				// Asking for the subscreen already shown does nothing, so it is neither faded in
				// again nor refreshed.
				if (currentSubScreen[text] == subScreen)
				{
					return;
				}
				currentSubScreen[text].FadeOut();
			}
			subScreen.FadeIn();
			currentSubScreen[text] = subScreen;
			return;
		}
		// Null request: fade out every category, then forget them all.
		foreach (KeyValuePair<string, IGameSubScreen> item in currentSubScreen)
		{
			if ((bool)item.Value)
			{
				item.Value.FadeOut();
			}
		}
		currentSubScreen.Clear();
	}

	public virtual void HideSubScreen(string category)
	{
		if (string.IsNullOrEmpty(category))
		{
			category = "main";
		}
		if (currentSubScreen.ContainsKey(category) && (bool)currentSubScreen[category])
		{
			currentSubScreen[category].FadeOut();
			currentSubScreen.Remove(category);
		}
	}

	public virtual IGameSubScreen GetActiveSubScreen(string category)
	{
		if (string.IsNullOrEmpty(category))
		{
			category = "main";
		}
		if (currentSubScreen.ContainsKey(category))
		{
			return currentSubScreen[category];
		}
		return null;
	}

	/// <summary>
	/// Returns whichever entry the dictionary enumerates first, or null when nothing is shown,
	/// because FirstOrDefault yields a default pair.
	/// </summary>
	public IGameSubScreen GetActiveSubScreen()
	{
		return currentSubScreen.FirstOrDefault().Value;
	}

	/// <summary>
	/// Shows every subscreen that is in initialSubScreens and hides the rest. Unlike SetActive, it
	/// does not first clear the subscreens already shown.
	/// </summary>
	public virtual void ShowInitialSubScreen()
	{
		foreach (IGameSubScreen subScreen in subScreens)
		{
			if ((bool)subScreen)
			{
				if (initialSubScreens.Contains(subScreen))
				{
					SetActiveSubScreen(subScreen);
				}
				else
				{
					subScreen.SetActive(false);
				}
			}
			else
			{
				Debug.LogError(base.name + " has a missing subscreen.");
			}
		}
	}

	public virtual IGameSubScreen GetSubScreen(string name)
	{
		// Example: after AddSubScreenSubstitution("A", "B"), GetSubScreen("A") returns the
		// subscreen named "B", or null if none has that name.
		if (subScreenSubstitutions.ContainsKey(name))
		{
			name = subScreenSubstitutions[name];
		}
		if (subScreenLookup.ContainsKey(name))
		{
			return subScreenLookup[name];
		}
		return null;
	}

	public void AddSubScreenSubstitution(string screen1, string screen2)
	{
		subScreenSubstitutions[screen1] = screen2;
	}

	public void ClearSubScreenSubstitutions()
	{
		subScreenSubstitutions.Clear();
	}

	public void HideAllSubScreens()
	{
		// The keys are copied first because HideSubScreen removes entries, and removing from a
		// dictionary while enumerating it throws.
		List<string> list = new List<string>(currentSubScreen.Keys);
		foreach (string item in list)
		{
			HideSubScreen(item);
		}
	}

	public void DestroySelf()
	{
		UnityEngine.Object.DestroyImmediate(base.gameObject);
	}
}
