using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The world map's interface: the country views by id, hover and selection, the bonus bubbles
/// for the icons the World spawns, the player's own start bubbles, the objects that scale with the
/// zoom, and the map state (highlights, routes, ports). Clicks on a country are handed to the
/// current screen when it is a map screen. Drawing is left to the views; this only keeps state.
/// </summary>
public class CInterfaceManager : MonoBehaviour
{
	public static CInterfaceManager instance;

	/// <summary>Layers the country shapes are on, for pointer hits.</summary>
	public LayerMask countryLayer;

	/// <summary>Seconds a closed or destroyed map marker takes to fade.</summary>
	public float closedDestroyedFadedDelay = 2f;

	public AuthorityIconController authorityIconControllerRef;

	/// <summary>Optional template for the nexus markers of an online game.</summary>
	public NexusObject nexusTemplate;

	/// <summary>The local player's start bubble, and the other player's.</summary>
	public BonusObject mpUserBubble;
	public BonusObject mpP2UserBubble;

	/// <summary>The bubbles of the icons the World spawned that are still on the map.</summary>
	public List<BonusObject> mpBonuses = new List<BonusObject>();

	/// <summary>Map objects resized with the camera zoom.</summary>
	public List<ScaleObject> mpScaleObjects = new List<ScaleObject>();

	/// <summary>Where an aimed ability starts: the country and the point picked first.</summary>
	public CountryView mpTargetBubbleStart;
	public Vector3 splineStartPosition;

	public EHudTabMode TabMode { get; set; }

	/// <summary>The HUD mode the pointer is aiming for.</summary>
	public EHudMode cursorState { get; set; } = EHudMode.Normal;

	public ECursorMode cursorMode { get; set; }

	public CountryView HoverCountry { get; set; }

	public CountryView SelectedCountryView { get; set; }

	/// <summary>The other player's chosen start country, and the one they are considering.</summary>
	public CountryView P2SelectedCountryView { get; internal set; }
	public CountryView P2IntentSelectedCountryView { get; internal set; }

	/// <summary>The disease type whose geometry the setup screens show.</summary>
	public Disease.EDiseaseType diseaseGeometry { get; private set; }

	/// <summary>Countries lit up by the highlight mode (apes for the simian disease).</summary>
	public List<Country> highlightedCountries = new List<Country>();

	public float seaFlowTint { get; private set; }

	public bool portRendererState { get; private set; } = true;

	public bool renderTexturesBuffered { get; private set; }

	private readonly Dictionary<string, CountryView> mCountryViews = new Dictionary<string, CountryView>();
	private readonly Dictionary<string, RouteBoat> mRoutes = new Dictionary<string, RouteBoat>();
	private readonly List<ForcedBubble> mForcedBubbles = new List<ForcedBubble>();
	private readonly List<PortObject> mPorts = new List<PortObject>();
	private readonly List<NexusObject> mNexusMarkers = new List<NexusObject>();
	private Disease.EDiseaseType? mHighlightMode;
	private bool mOnlineGame;
	private float mLastZoomFactor = -1f;
	private CountryView mPressedCountry;

	/// <summary>The local player's disease, or null before one is chosen.</summary>
	public Disease localPlayerDisease
	{
		get
		{
			return CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
		}
	}

	/// <summary>True once the local disease's zombies walk the map.</summary>
	public static bool ZombiesActive
	{
		get
		{
			Disease disease = instance != null ? instance.localPlayerDisease : null;
			return disease != null && disease.diseaseType == Disease.EDiseaseType.NECROA && disease.globalZombiePercent > 0f;
		}
	}

	private void Awake()
	{
		instance = this;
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
		SpawnBonusBubbles();
		mpBonuses.RemoveAll((BonusObject b) => b == null);
		UpdateScaleObjects();
		UpdatePointer();
		if (mOnlineGame)
		{
			UpdateNexusMarkers();
		}
	}

	#region Country views

	/// <summary>Collects every country view in the scene (active or not) under its country id.</summary>
	public void InitialiseCountryViews()
	{
		mCountryViews.Clear();
		foreach (GameObject root in SceneManager.GetSceneAt(0).GetRootGameObjects())
		{
			foreach (CountryView view in root.GetComponentsInChildren<CountryView>(true))
			{
				AddCountryView(view);
			}
		}
		foreach (CountryView view in transform.root.GetComponentsInChildren<CountryView>(true))
		{
			AddCountryView(view);
		}
	}

	private void AddCountryView(CountryView view)
	{
		if (view != null && !mCountryViews.ContainsKey(view.countryID))
		{
			mCountryViews[view.countryID] = view;
			view.GetCountry();
		}
	}

	/// <summary>The view of the country with that id; null when there is none.</summary>
	public CountryView GetCountryView(string countryID)
	{
		if (string.IsNullOrEmpty(countryID))
		{
			return null;
		}
		CountryView view;
		if (!mCountryViews.TryGetValue(countryID, out view) || view == null)
		{
			InitialiseCountryViews();
			mCountryViews.TryGetValue(countryID, out view);
		}
		return view;
	}

	/// <summary>Refreshes the map's picture of every country and the minimap's filters.</summary>
	public void UpdateCountryState()
	{
		if (World.instance != null && CountryStateCamera.instance != null)
		{
			foreach (Country country in World.instance.countries)
			{
				CountryStateCamera.instance.UpdateCountryState(country);
			}
		}
		if (MiniMapController.instance != null)
		{
			MiniMapController.instance.RefreshFilters();
		}
		SetCountryHighlights();
	}

	/// <summary>Which disease's special population the highlights show; null shows none.</summary>
	public void SetHighlightMode(Disease.EDiseaseType? mode)
	{
		mHighlightMode = mode;
	}

	/// <summary>Works out the highlighted countries for the current highlight mode.</summary>
	public void SetCountryHighlights()
	{
		highlightedCountries.Clear();
		Disease disease = localPlayerDisease;
		if (mHighlightMode != Disease.EDiseaseType.SIMIAN_FLU || World.instance == null || disease == null)
		{
			return;
		}
		foreach (Country country in World.instance.countries)
		{
			LocalDisease local = country.GetLocalDisease(disease);
			if (local != null && (local.apeHealthyPopulation + local.apeInfectedPopulation) > 0)
			{
				highlightedCountries.Add(country);
			}
		}
	}

	#endregion

	#region Pointer

	/// <summary>
	/// Hover follows the pointer over the country shapes; a click that starts and ends on the map
	/// (not on the interface) goes to the current map screen.
	/// </summary>
	private void UpdatePointer()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		RaycastHit hit;
		CountryView over = null;
		Vector3 point = Vector3.zero;
		if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, countryLayer) && hit.collider != null)
		{
			for (Transform t = hit.collider.transform; t != null && over == null; t = t.parent)
			{
				over = t.GetComponent<CountryView>();
			}
			point = hit.point;
		}
		HoverCountry = over;
		bool overInterface = CUIManager.instance != null && CUIManager.instance.IsHovering();
		if (Input.GetMouseButtonDown(0))
		{
			cursorMode = ECursorMode.CLICK;
			mPressedCountry = overInterface ? null : over;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			cursorMode = over != null ? ECursorMode.HOVER : ECursorMode.NORMAL;
			BaseMapScreen screen = CUIManager.instance != null ? CUIManager.instance.GetCurrentScreen() as BaseMapScreen : null;
			if (!overInterface && screen != null && (over != null || mPressedCountry == null))
			{
				screen.OnCountryClick(over, point, over == mPressedCountry);
			}
			mPressedCountry = null;
		}
		else if (cursorMode != ECursorMode.CLICK || !Input.GetKey(KeyCode.Mouse0))
		{
			cursorMode = over != null ? ECursorMode.HOVER : ECursorMode.NORMAL;
		}
	}

	/// <summary>
	/// Whether the HUD mode may act on the country. With second null, first is the single target
	/// (or the start being picked); otherwise first is the chosen start and second the destination.
	/// </summary>
	public bool IsValidHoverState(EHudMode state, CountryView first, CountryView second)
	{
		Country start = first != null ? first.GetCountry() : null;
		if (start == null)
		{
			return false;
		}
		Disease disease = localPlayerDisease;
		LocalDisease local = disease != null ? start.GetLocalDisease(disease) : null;
		if (second != null)
		{
			Country destination = second.GetCountry();
			if (destination == null || destination == start)
			{
				return false;
			}
			switch (state)
			{
			case EHudMode.SendHorde:
			case EHudMode.SendApeHorde:
			case EHudMode.SendApeColony:
				// Hordes walk, so they only reach a neighbouring country.
				return start.neighbours.Contains(destination);
			default:
				return true;
			}
		}
		switch (state)
		{
		case EHudMode.SelectHorde:
		case EHudMode.SendHorde:
			return local != null && local.zombie > 0;
		case EHudMode.SelectApeHorde:
		case EHudMode.SendApeHorde:
		case EHudMode.SendApeColony:
		case EHudMode.ApeCreateColony:
			return local != null && local.apeInfectedPopulation > 0 && (state != EHudMode.ApeCreateColony || !start.hasApeColony);
		case EHudMode.ApeRampage:
			return start.hasApeColony;
		case EHudMode.SelectUnscheduledFlight:
		case EHudMode.SendUnscheduledFlight:
			return local != null && local.infectedPopulation > 0 && start.airport && start.airportStatus;
		case EHudMode.SelectVampire:
		case EHudMode.SendVampire:
		case EHudMode.BloodRage:
		case EHudMode.CreateCastle:
			return disease != null && disease.vampires.Exists((Vampire v) => v.currentCountry == start);
		case EHudMode.Reanimate:
			return local != null && local.killedPopulation > 0;
		case EHudMode.ImmuneShock:
		case EHudMode.BenignMimic:
		case EHudMode.InfectBoost:
		case EHudMode.LethalBoost:
			return local != null && local.infectedPopulation > 0;
		default:
			return true;
		}
	}

	#endregion

	#region Bubbles

	/// <summary>
	/// Puts a bubble on the map for every icon the World spawned since the last frame. A bubble
	/// asked for at a fixed spot (AddForcedPositionBubble) appears there, any other inside its
	/// country.
	/// </summary>
	private void SpawnBonusBubbles()
	{
		World world = World.instance;
		if (world == null)
		{
			return;
		}
		List<BonusIcon> icons = world.GetBonusIcons();
		if (icons.Count == 0)
		{
			return;
		}
		List<BonusIcon> spawned = new List<BonusIcon>(icons);
		world.ClearBonusIcons();
		foreach (BonusIcon icon in spawned)
		{
			Country country = icon.country;
			CountryView view = country != null ? GetCountryView(country.id) : null;
			Vector3 position = view != null ? view.GetRandomPositionInsideCountry() : Vector3.zero;
			ForcedBubble forced = mForcedBubbles.Find((ForcedBubble f) => f.type == icon.type && f.country == country);
			if (forced != null)
			{
				position = forced.position;
				mForcedBubbles.Remove(forced);
			}
			BonusObject bubble = BonusObject.CreateBonus(icon.type, icon.disease);
			bubble.Initialise(icon, view, position);
			mpBonuses.Add(bubble);
			Accessibility.AccessibilityMgr.OnBonusIconSpawned(this, icon);
		}
	}

	/// <summary>The next bubble of that type in the country appears at position.</summary>
	public void AddForcedPositionBubble(Country country, Vector3 position, BonusIcon.EBonusIconType type)
	{
		mForcedBubbles.Add(new ForcedBubble { country = country, position = position, type = type });
	}

	/// <summary>Replaces the local player's start bubble; null just removes it.</summary>
	public void SetUserBubble(BonusObject bubble)
	{
		if (mpUserBubble != null && mpUserBubble != bubble)
		{
			Destroy(mpUserBubble.gameObject);
		}
		mpUserBubble = bubble;
	}

	public void SetP2UserBubble(BonusObject bubble)
	{
		if (mpP2UserBubble != null && mpP2UserBubble != bubble)
		{
			Destroy(mpP2UserBubble.gameObject);
		}
		mpP2UserBubble = bubble;
	}

	/// <summary>The start is confirmed: the local player's start bubble gives way to the real one.</summary>
	public void ReleaseUserBubbles()
	{
		SetUserBubble(null);
	}

	/// <summary>Marks the nexus in the country as found by the other player.</summary>
	public void SetNexusFound(MPCountry country)
	{
		foreach (NexusObject marker in mNexusMarkers)
		{
			if (marker != null && marker.country == country)
			{
				marker.SetFound();
			}
		}
	}

	#endregion

	#region Map objects

	/// <summary>New scale objects join the list; all are resized when the zoom changes.</summary>
	private void UpdateScaleObjects()
	{
		mpScaleObjects.RemoveAll((ScaleObject o) => o == null);
		bool added = false;
		foreach (ScaleObject scaleObject in FindObjectsOfType<ScaleObject>())
		{
			if (!mpScaleObjects.Contains(scaleObject))
			{
				mpScaleObjects.Add(scaleObject);
				added = true;
			}
		}
		if (Camera_Zoom.instance == null)
		{
			return;
		}
		float factor = Camera_Zoom.instance.currentZoomFactor;
		if (!added && factor == mLastZoomFactor)
		{
			return;
		}
		mLastZoomFactor = factor;
		foreach (ScaleObject scaleObject in mpScaleObjects.ToArray())
		{
			scaleObject.SetScaleFactor(factor);
		}
	}

	public void RemoveScaleObject(ScaleObject scaleObject)
	{
		mpScaleObjects.Remove(scaleObject);
	}

	/// <summary>Each creature marker follows its creature again (after one landed).</summary>
	public void UpdateVampires()
	{
		foreach (VampireObject vampire in FindObjectsOfType<VampireObject>())
		{
			vampire.UpdateVampire();
		}
	}

	/// <summary>The boat that sails the sea route between the two countries.</summary>
	public void AddRoute(string source, string destination, RouteBoat boat)
	{
		mRoutes[source + ":" + destination] = boat;
	}

	public RouteBoat GetRoute(string source, string destination)
	{
		RouteBoat boat;
		return mRoutes.TryGetValue(source + ":" + destination, out boat) ? boat : null;
	}

	/// <summary>Shows or hides the harbour markers.</summary>
	public void SetPortRendererState(bool state)
	{
		portRendererState = state;
		if (mPorts.Count == 0)
		{
			foreach (GameObject root in SceneManager.GetSceneAt(0).GetRootGameObjects())
			{
				mPorts.AddRange(root.GetComponentsInChildren<PortObject>(true));
			}
		}
		mPorts.RemoveAll((PortObject p) => p == null);
		foreach (PortObject port in mPorts)
		{
			port.gameObject.SetActive(state);
		}
	}

	public void SetSeaFlowTint(float tint)
	{
		seaFlowTint = tint;
	}

	public void SetDiseaseGeometry(Disease.EDiseaseType type)
	{
		diseaseGeometry = type;
	}

	/// <summary>Before a display change the map's render textures are kept, and given back after.</summary>
	public void BufferRenderTextures()
	{
		renderTexturesBuffered = true;
	}

	public void RestoreRenderTextures()
	{
		renderTexturesBuffered = false;
	}

	/// <summary>An online game shows a nexus marker for each disease's start country.</summary>
	public void SetupOnlineGame()
	{
		Cleanup();
		mOnlineGame = true;
	}

	private void UpdateNexusMarkers()
	{
		if (nexusTemplate == null || World.instance == null)
		{
			return;
		}
		foreach (Disease disease in World.instance.diseases)
		{
			if (disease.nexus == null || mNexusMarkers.Exists((NexusObject n) => n != null && n.disease == disease))
			{
				continue;
			}
			CountryView view = GetCountryView(disease.nexus.id);
			if (view == null)
			{
				continue;
			}
			NexusObject marker = Instantiate(nexusTemplate);
			marker.Initialise(disease, view, disease == localPlayerDisease);
			mNexusMarkers.Add(marker);
		}
	}

	/// <summary>Clears everything the last game put on the map.</summary>
	public void Cleanup()
	{
		foreach (BonusObject bubble in mpBonuses)
		{
			if (bubble != null)
			{
				Destroy(bubble.gameObject);
			}
		}
		mpBonuses.Clear();
		SetUserBubble(null);
		SetP2UserBubble(null);
		foreach (NexusObject marker in mNexusMarkers)
		{
			if (marker != null)
			{
				Destroy(marker.gameObject);
			}
		}
		mNexusMarkers.Clear();
		mForcedBubbles.Clear();
		highlightedCountries.Clear();
		mHighlightMode = null;
		mpTargetBubbleStart = null;
		SelectedCountryView = null;
		P2SelectedCountryView = null;
		P2IntentSelectedCountryView = null;
		HoverCountry = null;
		cursorState = EHudMode.Normal;
		TabMode = EHudTabMode.NORMAL;
		mOnlineGame = false;
	}

	#endregion
}
