using UnityEngine;

/// <summary>
/// A point the controller cursor can snap to: a menu widget, a bubble on the map, or a popup. The
/// up/down/left/right links (and their second choices) say where the d-pad goes from here; with
/// none, the nearest anchor in that direction is taken. Anchors register with the controller
/// manager while enabled.
/// </summary>
public class CControllerCursorAnchor : MonoBehaviour
{
	/// <summary>When several anchors compete, the higher priority wins.</summary>
	public int priority;

	public CControllerCursorAnchor up;
	public CControllerCursorAnchor down;
	public CControllerCursorAnchor left;
	public CControllerCursorAnchor right;
	public CControllerCursorAnchor up2;
	public CControllerCursorAnchor down2;
	public CControllerCursorAnchor left2;
	public CControllerCursorAnchor right2;

	/// <summary>The panel the anchor is shown in; a hidden panel makes the anchor unusable.</summary>
	public UIPanel panel;

	/// <summary>Set on anchors inside popup messages, which are placed with the interface camera.</summary>
	public bool isPopupMessage;

	private BonusObject mBonusObject;
	private bool mBonusSearched;

	/// <summary>The bubble this anchor sits on, or null for interface anchors.</summary>
	public BonusObject bonusObject
	{
		get
		{
			if (!mBonusSearched)
			{
				mBonusSearched = true;
				for (Transform t = transform; t != null && mBonusObject == null; t = t.parent)
				{
					mBonusObject = t.GetComponent<BonusObject>();
				}
			}
			return mBonusObject;
		}
	}

	/// <summary>An ordinary interface anchor: neither a bubble nor part of a popup.</summary>
	public bool isStandard
	{
		get { return bonusObject == null && !isPopupMessage; }
	}

	/// <summary>Usable now: its panel, if any, is shown and not faded out.</summary>
	public bool isValid
	{
		get { return panel == null || (panel.gameObject.activeInHierarchy && panel.alpha > 0.01f); }
	}

	/// <summary>Also registers here, for anchors enabled before the controller manager existed.</summary>
	private void Start()
	{
		OnEnable();
	}

	private void OnEnable()
	{
		if (CSteamControllerManager.instance != null)
		{
			CSteamControllerManager.instance.cursorAnchors.Add(this);
		}
	}

	private void OnDisable()
	{
		if (CSteamControllerManager.instance != null)
		{
			CSteamControllerManager.instance.cursorAnchors.Remove(this);
		}
	}
}
