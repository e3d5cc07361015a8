/*
 * OnClick defers its work to the end of the frame. If the component is still enabled, it saves a
 * breadcrumb when asked and sets each subscreen in array order; onClickCallback then receives the
 * enabled state either way.
 */
using UnityEngine;
using System;
using System.Collections;

public class ButtonChooseSubScreen : MonoBehaviour
{
	public bool saveBreadcrumb = false;
	public IGameSubScreen[] subScreens;
	public Action<bool> onClickCallback;
	
	public void OnClick()
	{
		StartCoroutine(DoClick());
	}
	
	IEnumerator DoClick()
	{	
		yield return new WaitForEndOfFrame();
			
		if (enabled == true) {
			if(saveBreadcrumb)
			{
				CUIManager.instance.SaveBreadcrumbCurrent();
			}
			for(int i =0; i < subScreens.Length; i++)
			{
				CUIManager.instance.SetSubScreen(subScreens[i]);
			}
		}

		if( onClickCallback != null )
			onClickCallback (enabled);
	}
}
