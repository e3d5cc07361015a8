/*
 * Exposes one draggable panel reference, set in the inspector.
 */
using UnityEngine;

public class GraphToggleSet : MonoBehaviour
{
    public UIDraggablePanel content;
}
