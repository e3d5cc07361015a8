using UnityEngine;

/// <summary>
/// Zoom and pan of the world map camera. The zoom factor runs from 0 (closest) to 1 (the whole
/// map); the current factor eases towards the asked one. The map pans with the movement keys and
/// a registered scroll bar mirrors the zoom.
/// </summary>
public class Camera_Zoom : MonoBehaviour
{
	public static Camera_Zoom instance;

	/// <summary>Camera size at the closest zoom and at the whole map.</summary>
	public float minSize = 1.5f;
	public float maxSize = 6f;

	/// <summary>Share of the gap to the asked zoom closed per second.</summary>
	public float zoomSpeed = 6f;

	/// <summary>Map units per second the keys pan at the whole-map zoom.</summary>
	public float panSpeed = 4f;

	/// <summary>Half the map's width and height; the camera stays over it.</summary>
	public Vector2 panLimit = new Vector2(8f, 4f);

	public float defaultZoomFactor = 1f;

	private Camera mCamera;
	private Vector3 mDefaultPosition;
	private UIScrollBar mScrollBar;
	private float mZoomFactor = 1f;
	private float mCurrentZoomFactor = 1f;

	/// <summary>The zoom asked for.</summary>
	public float ZoomFactor
	{
		get { return mZoomFactor; }
	}

	/// <summary>The zoom the camera shows now, easing towards ZoomFactor.</summary>
	public float currentZoomFactor
	{
		get { return mCurrentZoomFactor; }
	}

	/// <summary>True while the map is being panned.</summary>
	public bool IsScrolling { get; private set; }

	private void Awake()
	{
		instance = this;
		mCamera = GetComponent<Camera>();
		mDefaultPosition = transform.position;
		mZoomFactor = mCurrentZoomFactor = defaultZoomFactor;
		ApplyZoom();
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0f)
		{
			SetZoomFactor(mZoomFactor - scroll);
		}
		if (mCurrentZoomFactor != mZoomFactor)
		{
			float step = Mathf.Max(Mathf.Abs(mZoomFactor - mCurrentZoomFactor) * zoomSpeed, 0.05f) * Time.unscaledDeltaTime;
			mCurrentZoomFactor = Mathf.Abs(mZoomFactor - mCurrentZoomFactor) <= step ? mZoomFactor : mCurrentZoomFactor + (mZoomFactor > mCurrentZoomFactor ? step : -step);
			ApplyZoom();
		}
		Vector3 pan = Vector3.zero;
		// The keys pan only while a map screen is showing; elsewhere they belong to the menus.
		bool onMap = CUIManager.instance != null && CUIManager.instance.GetCurrentScreen() is BaseMapScreen;
		if (CActionManager.instance != null && onMap)
		{
			pan.x = (Held("INPUT_RIGHT") ? 1f : 0f) - (Held("INPUT_LEFT") ? 1f : 0f);
			pan.y = (Held("INPUT_UP") ? 1f : 0f) - (Held("INPUT_DOWN") ? 1f : 0f);
		}
		IsScrolling = pan != Vector3.zero;
		if (IsScrolling)
		{
			// Closer zooms pan slower, so a key press moves the same share of the view.
			Vector3 position = transform.position + pan * panSpeed * Mathf.Lerp(0.25f, 1f, mCurrentZoomFactor) * Time.unscaledDeltaTime;
			position.x = Mathf.Clamp(position.x, mDefaultPosition.x - panLimit.x, mDefaultPosition.x + panLimit.x);
			position.y = Mathf.Clamp(position.y, mDefaultPosition.y - panLimit.y, mDefaultPosition.y + panLimit.y);
			transform.position = position;
		}
	}

	private static bool Held(string action)
	{
		KeyCode key = CActionManager.instance.ActionGetKey(action);
		KeyCode alternate = CActionManager.instance.ActionGetKey(action, true);
		return (key != KeyCode.None && Input.GetKey(key)) || (alternate != KeyCode.None && Input.GetKey(alternate));
	}

	private void ApplyZoom()
	{
		if (mCamera != null)
		{
			mCamera.orthographicSize = Mathf.Lerp(minSize, maxSize, mCurrentZoomFactor);
		}
	}

	/// <summary>Asks for a zoom between 0 and 1; a registered scroll bar follows.</summary>
	public void SetZoomFactor(float factor)
	{
		mZoomFactor = Mathf.Clamp01(factor);
		if (mScrollBar != null && mScrollBar.value != mZoomFactor)
		{
			mScrollBar.value = mZoomFactor;
		}
	}

	/// <summary>Back to the starting view at once: default zoom, centred.</summary>
	public void SetCameraToDefault()
	{
		transform.position = mDefaultPosition;
		SetZoomFactor(defaultZoomFactor);
		mCurrentZoomFactor = mZoomFactor;
		IsScrolling = false;
		ApplyZoom();
	}

	/// <summary>The scroll bar shows the zoom; its owner passes its changes to SetZoomFactor.</summary>
	public void RegisterScrollBar(UIScrollBar scrollBar)
	{
		mScrollBar = scrollBar;
		if (mScrollBar != null)
		{
			mScrollBar.value = mZoomFactor;
		}
	}
}
