/*
 * Fixed width and height that UIDynamicGrid reads when spacing this object.
 */
using UnityEngine;

public class UIDynamicWidget : MonoBehaviour
{
	public int width;

	public int height;
}
