/*
 * Fills a dropdown with localised game mode names and logs the selected value on each choice.
 */
using System.Collections;
using UnityEngine;

public class ListGameModeTypes : MonoBehaviour
{
	public UIDropdownPopupList list;

	private IEnumerator Start()
	{
		EventDelegate.Add(list.onSelect, DoSomethingCool);
		list.AddElement(CLocalisationManager.GetText("FE_Game_Mode_Classic"));
		list.AddElement(CLocalisationManager.GetText("Speed Run"));
		list.AddElement(CLocalisationManager.GetText("FE_Game_Mode_Official_Scenarios"));
		list.AddElement(CLocalisationManager.GetText("FE_Game_Mode_Custom_Scenarios"));
		// Reposition waits until the end of the first frame after all four entries are added.
		yield return new WaitForEndOfFrame();
		list.Reposition();
	}

	private void DoSomethingCool()
	{
		Debug.Log("This is cool: " + UIDropdownPopupList.current.value);
	}
}
