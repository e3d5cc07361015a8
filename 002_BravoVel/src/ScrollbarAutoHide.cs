/*
 * Shows or hides scrollbar parts whenever the panel changes, based on whether the content can
 * scroll along an enabled axis.
 */
using UnityEngine;

public class ScrollbarAutoHide : MonoBehaviour
{
	public UIDraggablePanel contents;

	[Tooltip("The objects which should be hidden when no scrolling can take place.")]
	public GameObject[] scrollbarElements;

	public bool horizontal;

	public bool vertical;

	public void Awake()
	{
		contents.panel.onChange += OnPanelChange;
	}

	public void OnDestroy()
	{
		// Unsubscribing stops the panel from calling back into this destroyed component.
		contents.panel.onChange -= OnPanelChange;
	}

	private void OnPanelChange()
	{
		// Vertical scrolling counts only if vertical is set, and horizontal likewise.
		bool active = (contents.shouldMoveVertically && vertical) || (contents.shouldMoveHorizontally && horizontal);
		foreach (GameObject gameObject in scrollbarElements)
		{
			gameObject.SetActive(active);
		}
	}
}
