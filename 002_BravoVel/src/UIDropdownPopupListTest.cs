/*
 * On start, fills the assigned dropdown with two headers, active and inactive rows and duplicate
 * names, logs each pick's value, and repositions once the frame ends.
 */
using System.Collections;
using UnityEngine;

public class UIDropdownPopupListTest : MonoBehaviour
{
	public UIDropdownPopupList list;

	private IEnumerator Start()
	{
		EventDelegate.Add(list.onSelect, DoSomethingCool);
		list.AddHeader("Header 1");
		list.AddElement("Choice 1");
		list.AddElement("False Choice", active: false);
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddHeader("Header 2");
		list.AddElement("False Choice", active: false);
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddElement("Woot");
		yield return new WaitForEndOfFrame();
		list.Reposition();
	}

	private void DoSomethingCool()
	{
		// current is set only while onSelect runs, so it must be read here.
		Debug.Log("This is cool: " + UIDropdownPopupList.current.value);
	}
}
