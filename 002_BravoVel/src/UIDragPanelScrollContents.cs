/*
 * Forwards scroll input to a UIDraggablePanel, found in the parents when not assigned, and keeps
 * itself registered with the Steam controller manager while enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Drag Panel Scroll Contents")]
public class UIDragPanelScrollContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag stops OnEnable adding
    /// the scroll bar a second time alongside Start.
    /// </summary>
    bool started = false;

    void Start()
    {
        if (draggablePanel == null)
            draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);

        CSteamControllerManager.instance.AddScrollBar(this);

        started = true;
    }

    public void OnScroll(float delta)
    {
        // Ignored when the component is disabled, the object is inactive or no panel was found.
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
            draggablePanel.Scroll(delta);
    }

    void OnEnable()
    {
        if (started)
        {
            CSteamControllerManager.instance.AddScrollBar(this);
        }
    }

    void OnDisable()
    {
        // Removal is skipped when no manager instance exists.
        if(CSteamControllerManager.instance != null)
        {
            CSteamControllerManager.instance.RemoveScrollBar(this);
        }
    }
}
