/*
 * NGUI dropdown that clones hidden prefab header and element rows into a table, opens and closes a
 * container, and reports picks through onSelect. A static registry of every initialised list lets
 * opening one close the rest. While the list is open, a focus group over its elements is pushed
 * onto CUIManager. Init runs once, from Awake or from the first Add or Clear, so rows can be added
 * before the object wakes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDropdownPopupList : UIWidgetContainer
{
	private List<UIDropdownPopupElement> elements = new List<UIDropdownPopupElement>();

	private List<UIDropdownPopupHeader> headers = new List<UIDropdownPopupHeader>();

	private List<GameObject> contents = new List<GameObject>();

	public UIDropdownPopupElement prefabElement;

	public UIDropdownPopupHeader prefabHeader;

	public UILabel titleLabel;

	public UILabelAutotranslate titleLabelTranslate;

	public UITable containerTable;

	public UIDraggablePanel dragPanel;

	public UIPanel panel;

	public GameObject dropdownContainer;

	public UIButton toggleButton;

	public bool autoTranslate;

	public List<EventDelegate> onSelect = new List<EventDelegate>();

	/// <summary>
	/// The list whose container was most recently opened; cleared when that list closes or is
	/// destroyed.
	/// </summary>
	public static UIDropdownPopupList activeList;

	private static List<UIDropdownPopupList> popups = new List<UIDropdownPopupList>();

	private FocusGroup focusGroup;

	private FocusGroupController focusGroupController;

	private bool isInitialised;

	/// <summary>
	/// Running counter that names rows "00", "01" and so on, in the order they are added.
	/// </summary>
	private int ids;

	private UIDropdownPopupElement lastSelected;

	/// <summary>
	/// Non-null only while onSelect runs inside OnSelectElement.
	/// </summary>
	public static UIDropdownPopupElement current;

	private void Awake()
	{
		Init();
	}

	/// <summary>
	/// Every enable starts with the dropdown closed.
	/// </summary>
	private void OnEnable()
	{
		SetActive(false);
	}

	/// <summary>
	/// When no prefab is assigned, the first child element or header found becomes the hidden
	/// template and the other children of that kind are destroyed.
	/// </summary>
	private void Init()
	{
		if (!isInitialised)
		{
			isInitialised = true;
			if (titleLabelTranslate == null)
			{
				Debug.LogWarning(string.Format("titleLabelTranslate=null on {0}", base.name), this);
			}
			else
			{
				titleLabelTranslate.enabled = autoTranslate;
			}
			AddToList(this);
			if ((bool)prefabElement)
			{
				prefabElement.gameObject.SetActive(value: false);
			}
			else
			{
				UIDropdownPopupElement[] childElements = GetComponentsInChildren<UIDropdownPopupElement>();
				if (childElements.Length > 0)
				{
					prefabElement = childElements[0];
				}
				for (int i = 0; i < childElements.Length; i++)
				{
					if (i == 0)
					{
						childElements[i].gameObject.SetActive(value: false);
						childElements[i].gameObject.name = "Prefab Element";
					}
					else
					{
						UnityEngine.Object.Destroy(childElements[i].gameObject);
					}
				}
			}
			if ((bool)prefabHeader)
			{
				prefabHeader.gameObject.SetActive(value: false);
			}
			else
			{
				UIDropdownPopupHeader[] childHeaders = GetComponentsInChildren<UIDropdownPopupHeader>();
				if (childHeaders.Length > 0)
				{
					prefabHeader = childHeaders[0];
				}
				for (int i = 0; i < childHeaders.Length; i++)
				{
					if (i == 0)
					{
						childHeaders[i].gameObject.SetActive(value: false);
						childHeaders[i].gameObject.name = "Prefab Header";
					}
					else
					{
						UnityEngine.Object.Destroy(childHeaders[i].gameObject);
					}
				}
			}
			// toggleButton must be assigned; the focus controller wraps the single vertical group
			// of elements.
			EventDelegate.Add(toggleButton.onClick, OnClickToggle);
			NGUITools.SetActive(dropdownContainer, state: false);
			focusGroup = new FocusGroup(EFocusGroupAxis.Vertical);
			focusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[1]
			{
				focusGroup
			});
			focusGroup.OnFocus += OnElementFocused;
		}
	}

	private void OnElementFocused(UIWidgetContainer button)
	{
		if (dragPanel != null)
		{
			dragPanel.ScrollToShowElement(button.transform);
		}
	}

	public void AddHeader(string title)
	{
		Init();
		GameObject headerObject = NGUITools.AddChild(containerTable.gameObject, prefabHeader.gameObject);
		headerObject.name = contents.Count + 1 + " - Header - " + title;
		headerObject.SetActive(value: true);
		UIDropdownPopupHeader header = headerObject.GetComponent<UIDropdownPopupHeader>();
		header.SetTitle(title, autoTranslate);
		// Overwrites the descriptive object name set above with the zero-padded id.
		header.name = ids.ToString("00");
		contents.Add(header.gameObject);
		headers.Add(header);
		ids++;
	}

	/// <summary>
	/// value defaults to name; inactive rows are still added to the focus group.
	/// </summary>
	public void AddElement(string name, bool active = true, string value = null)
	{
		if (value == null)
		{
			value = name;
		}
		Init();
		GameObject elementObject = NGUITools.AddChild(containerTable.gameObject, prefabElement.gameObject);
		elementObject.name = contents.Count + 1 + " - Element - " + value;
		elementObject.SetActive(value: true);
		UIDropdownPopupElement element = elementObject.GetComponent<UIDropdownPopupElement>();
		element.SetName(name, autoTranslate);
		element.SetValue(value);
		element.SetActive(active);
		element.list = this;
		element.name = ids.ToString("00");
		contents.Add(element.gameObject);
		elements.Add(element);
		ids++;
		focusGroup.AddWidget(element);
	}

	public void OnClickToggle()
	{
		SetActive(!dropdownContainer.activeInHierarchy);
	}

	/// <summary>
	/// Opening first closes every registered list, this one included, and then claims activeList;
	/// closing clears activeList only if it points to this list.
	/// </summary>
	public void SetActive(bool b)
	{
		if (b)
		{
			CloseLists();
			containerTable.Reposition();
			activeList = this;
		}
		else if (activeList == this)
		{
			activeList = null;
		}
		NGUITools.SetActive(dropdownContainer, b);
		if (focusGroupController != null)
		{
			if (b)
			{
				CUIManager.instance.PushFocusGroup(focusGroupController);
				focusGroupController.ClearFocus();
				// IndexOf yields -1 when nothing has been selected or the selection was cleared.
				focusGroup.FocusedIndex = focusGroup.Widgets.IndexOf(lastSelected);
				focusGroupController.Refocus();
				if (lastSelected != null && dragPanel != null)
				{
					dragPanel.ScrollToShowElement(lastSelected.transform);
				}
			}
			else if (CUIManager.instance.ActiveFocusGroup == focusGroupController)
			{
				// The group is popped only when it is on top, so closing an already closed or
				// covered list leaves the stack alone.
				focusGroupController.ClearFocus();
				CUIManager.instance.PopFocusGroup();
			}
		}
		// Tooltips stay suppressed only while a list is open; the CloseLists call made while
		// opening resets this before this line sets it again.
		UITooltip.Suppressed = b;
	}

	public void Clear()
	{
		// ids keep counting, so later rows still sort after the removed ones.
		Init();
		for (int i = 0; i < contents.Count; i++)
		{
			UnityEngine.Object.Destroy(contents[i].gameObject);
		}
		contents.Clear();
		elements.Clear();
		headers.Clear();
		focusGroup.Widgets.Clear();
		lastSelected = null;
	}

	/// <summary>
	/// Lays out the rows and leaves the container closed, without touching activeList or the focus
	/// stack.
	/// </summary>
	public void Reposition()
	{
		containerTable.Reposition();
		NGUITools.SetActive(dropdownContainer, state: false);
	}

	/// <summary>
	/// The title shows the element's text, routed through the translating label when autoTranslate
	/// is set; the list then closes.
	/// </summary>
	public void OnSelectElement(UIDropdownPopupElement element)
	{
		current = element;
		lastSelected = element;
		EventDelegate.Execute(onSelect);
		if (autoTranslate)
		{
			titleLabelTranslate.SetInitialText(element.elementText, true);
		}
		else
		{
			titleLabel.text = element.elementText;
		}
		current = null;
		SetActive(b: false);
	}

	/// <summary>
	/// Does nothing for a null or empty name list; when elementValues is given, it must have at
	/// least as many entries as elementNames.
	/// </summary>
	public void AddListElements(string header, List<string> elementNames, List<string> elementValues = null)
	{
		if (elementNames == null || elementNames.Count == 0)
		{
			return;
		}
		if (!string.IsNullOrEmpty(header))
		{
			AddHeader(header);
		}
		for (int i = 0; i < elementNames.Count; i++)
		{
			AddElement(elementNames[i], active: true, elementValues?[i]);
		}
	}

	/// <summary>
	/// Selects the first element whose value matches, which fires onSelect and closes the list; an
	/// unmatched value changes nothing.
	/// </summary>
	public void SetByValue(string elementValue)
	{
		int index = elements.FindIndex((UIDropdownPopupElement e) => e.value == elementValue);
		if (index >= 0)
		{
			OnSelectElement(elements[index]);
		}
	}

	/// <summary>
	/// Lists are added during Init and removed from the registry when destroyed.
	/// </summary>
	public static void AddToList(UIDropdownPopupList list)
	{
		popups.Add(list);
	}

	/// <summary>
	/// Keeps the static registry from holding destroyed lists.
	/// </summary>
	private void OnDestroy()
	{
		popups.Remove(this);
		if (activeList == this)
		{
			activeList = null;
		}
	}

	public static void CloseLists()
	{
		for (int i = 0; i < popups.Count; i++)
		{
			popups[i].SetActive(b: false);
		}
	}

	/// <summary>
	/// Returns the first registered list whose container is active in the hierarchy.
	/// </summary>
	public static bool GetOpenDropdownList(out UIDropdownPopupList dropdownList)
	{
		for (int i = 0; i < popups.Count; i++)
		{
			if (popups[i].dropdownContainer.activeInHierarchy)
			{
				dropdownList = popups[i];
				return true;
			}
		}
		dropdownList = null;
		return false;
	}

	/// <summary>
	/// With autoTranslate, rows show enumPrefix plus each name (for {Easy, Hard} and "Diff_", the
	/// rows show "Diff_Easy" and "Diff_Hard") and carry the bare names as values; otherwise rows
	/// show each enum value's ToString and carry the names as values.
	/// </summary>
	public void CreatePopupListFromEnum<EnumType, ValueType>(string enumPrefix)
	{
		string[] names = Enum.GetNames(typeof(EnumType));
		if (autoTranslate)
		{
			List<string> prefixedNames = new List<string>();
			List<string> plainNames = new List<string>();
			int nameIndex = 0;
			while (nameIndex < names.Length)
			{
				prefixedNames.Add(enumPrefix + names[nameIndex]);
				plainNames.Add(names[nameIndex].ToString());
				nameIndex++;
			}
			AddListElements(null, prefixedNames, plainNames);
			return;
		}
		ValueType[] enumValues = Enum.GetValues(typeof(EnumType)) as ValueType[];
		List<string> valueStrings = new List<string>();
		List<string> enumNames = new List<string>();
		for (int i = 0; i < names.Length; i++)
		{
			valueStrings.Add(enumValues[i].ToString());
			enumNames.Add(names[i]);
		}
		AddListElements(null, valueStrings, enumNames);
	}

	/// <summary>
	/// Builds the same prefixed-key rows as the autoTranslate branch above, whatever autoTranslate
	/// is set to.
	/// </summary>
	public void CreateNameListFromEnum<EnumType>(string enumPrefix)
	{
		string[] names = Enum.GetNames(typeof(EnumType));
		List<string> prefixedNames = new List<string>();
		List<string> plainNames = new List<string>();
		for (int i = 0; i < names.Length; i++)
		{
			prefixedNames.Add(enumPrefix + names[i]);
			plainNames.Add(names[i].ToString());
		}
		AddListElements(null, prefixedNames, plainNames);
	}

	/// <summary>
	/// Builds the same rows as the non-translated branch of CreatePopupListFromEnum.
	/// </summary>
	public void CreateValueListFromEnum<EnumType, ValueType>()
	{
		string[] names = Enum.GetNames(typeof(EnumType));
		ValueType[] enumValues = Enum.GetValues(typeof(EnumType)) as ValueType[];
		List<string> valueStrings = new List<string>();
		List<string> enumNames = new List<string>();
		for (int i = 0; i < names.Length; i++)
		{
			valueStrings.Add(enumValues[i].ToString());
			enumNames.Add(names[i]);
		}
		AddListElements(null, valueStrings, enumNames);
	}

	/// <summary>
	/// Forwards selection and click messages to toggleButton; OnClick makes Unity log an error if
	/// nothing there handles the message.
	/// </summary>
	public void OnSelected(bool selected)
	{
		toggleButton.SendMessage("OnSelected", selected);
	}

	public void OnClick()
	{
		toggleButton.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
	}
}
