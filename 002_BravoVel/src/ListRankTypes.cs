/*
 * Fills a dropdown with local, global and friends ranking choices and logs the selected value.
 */
using System.Collections;
using UnityEngine;

public class ListRankTypes : MonoBehaviour
{
	public UIDropdownPopupList list;

	private IEnumerator Start()
	{
		EventDelegate.Add(list.onSelect, DoSomethingCool);
		list.AddElement(CLocalisationManager.GetText("FE_Ranking_Local"));
		list.AddElement(CLocalisationManager.GetText("FE_Ranking_Global"));
		list.AddElement(CLocalisationManager.GetText("FE_Ranking_Friends"));
		// Reposition is deferred to the end of the first frame.
		yield return new WaitForEndOfFrame();
		list.Reposition();
	}

	private void DoSomethingCool()
	{
		Debug.Log("This is cool: " + UIDropdownPopupList.current.value);
	}
}
