/*
 * Plain data record with the same public fields as the dynamic news item type.
 */
using UnityEngine;

public class DynamicPopupItem
{
	public string id;

	public int @ref;

	public string title;

	public string content;

	public bool popup;

	public string icon;

	public int priority;

	public string group;

	public string moreinfo;
}
