/*
 * Overlay base whose SetActive shows or hides the object and pushes or pops its optional focus
 * group with the UI manager.
 */
using UnityEngine;

public class CGameOverlay : MonoBehaviour {

	public float mfFadeInTime = -1;
	public float mfFadeOutTime = -1;

	public FocusGroupController FocusGroupController;

	public virtual void SetActive(bool b){
		gameObject.SetActive (b);

		if (FocusGroupController != null) {
			if (b) {
				CUIManager.instance.PushFocusGroup (FocusGroupController);
			} else if (CUIManager.instance.ActiveFocusGroup == FocusGroupController) {
				CUIManager.instance.PopFocusGroup ();
			}
		}

	}

	public virtual void Initialise(){

	}

	public virtual void Setup(){

	}

}
