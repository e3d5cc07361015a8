/*
 * Plain data record for a dynamic news entry, holding public fields only.
 */
using UnityEngine;

public class DynamicNewsItem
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
