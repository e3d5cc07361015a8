/*
 * Base behaviour for one subscreen: Initialise links accept and continue input to Forward and
 * go-back and exit input to Back. Showing and hiding toggle the GameObject and push or pop its
 * focus group. FadeIn and FadeOut are the hooks IGameScreen calls, and subclasses override
 * Forward, Setup and Refresh.
 */
using UnityEngine;

public class IGameSubScreen : MonoBehaviour
{
	/// <summary>
	/// Assigned by IGameScreen.Initialise just before this subscreen's own Initialise runs.
	/// </summary>
	internal IGameScreen gameScreen;

	public string category;

	public FocusGroupController FocusGroupController;

	public UIPanel panel;

	public virtual void Initialise()
	{
		if (!panel)
		{
			panel = GetComponent<UIPanel>();
		}
		CActionManager.instance.AddListener("INPUT_ACCEPT", Forward, base.gameObject);
		CActionManager.instance.AddListener("INPUT_CONTINUE", Forward, base.gameObject);
		CActionManager.instance.AddListener("INPUT_GOBACK", Back, base.gameObject, -1);
		CActionManager.instance.AddListener("INPUT_EXIT", Back, base.gameObject, -1);
	}

	protected virtual void Back(CActionManager.ActionType type)
	{
		// Acts only on action type value 0, and only while neither the confirm overlay nor the
		// settings overlay is active.
		if ((int)type == 0 && !CUIManager.instance.IsActiveOverlay("Red_Confirm_Overlay") && !CUIManager.instance.IsActiveOverlay("Red_Settings_Overlay"))
		{
			Back();
		}
	}

	protected virtual void Back()
	{
		CUIManager.instance.GoBack();
	}

	protected virtual void Forward(CActionManager.ActionType type)
	{
		if ((int)type == 0 && !CUIManager.instance.IsActiveOverlay("Red_Confirm_Overlay") && !CUIManager.instance.IsActiveOverlay("Red_Settings_Overlay"))
		{
			Forward();
		}
	}

	protected virtual void Forward()
	{
	}

	public virtual void Setup()
	{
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
	}

	public virtual bool isActive
	{
		get
		{
			return base.gameObject.activeInHierarchy;
		}
	}

	public virtual void Refresh()
	{
	}

	public virtual void FadeOut()
	{
		SetActive(false);
	}

	/// <summary>
	/// Refresh runs after activation, so overrides see the subscreen already visible.
	/// </summary>
	public virtual void FadeIn()
	{
		SetActive(true);
		Refresh();
	}

	public virtual void SetAlpha(float f)
	{
		if ((bool)panel)
		{
			panel.SetAlphaRecursive(f, false);
		}
	}
}
