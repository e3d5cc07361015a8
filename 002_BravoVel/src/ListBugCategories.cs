/*
 * Fills a dropdown with two headed groups of sample entries and logs each selected value.
 */
using System.Collections;
using UnityEngine;

public class ListBugCategories : MonoBehaviour
{
	public UIDropdownPopupList list;

	private IEnumerator Start()
	{
		EventDelegate.Add(list.onSelect, DoSomethingCool);
		list.AddHeader("Header 1");
		list.AddElement("Choice 1");
		list.AddElement("False Choice", false);
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddHeader("Header 2");
		list.AddElement("False Choice", false);
		list.AddElement("Woot");
		list.AddElement("Woot");
		list.AddElement("Woot");
		// Reposition runs only after the coroutine resumes at the end of the first frame, not in
		// the same step as the additions.
		yield return new WaitForEndOfFrame();
		list.Reposition();
	}

	private void DoSomethingCool()
	{
		Debug.Log("This is cool: " + UIDropdownPopupList.current.value);
	}
}
