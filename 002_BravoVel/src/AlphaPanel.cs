/*
 * Forwards reads and writes of alpha to the UIPanel on the same GameObject.
 */
using UnityEngine;

public class AlphaPanel : MonoBehaviour
{
	private UIPanel panel;

	private void Awake()
	{
		// Cached once here, so alpha must not be used before Awake runs.
		panel = GetComponent<UIPanel>();
	}

	public float alpha
	{
		get
		{
			return panel.alpha;
		}
		set
		{
			// Out-of-range input is clamped: 1.5 stores 1, -0.2 stores 0.
			panel.alpha = Mathf.Clamp01(value);
		}
	}
}
