using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A country's shape on the world map. The object is named after the country id, and the view
/// finds its Country in the running World by that id. Markers (nexus, creatures) are parented to it,
/// and the anchor objects mark where planes, colonies, labs and forts sit.
/// </summary>
public class CountryView : MonoBehaviour
{
    /// <summary>Whose selection an overlay shows: the local player's, or the other player's pick or intent.</summary>
    public enum EOverlayState
    {
        LOCAL,
        P2,
        P2_INTENT
    }

    [SerializeField]
    private string mCountryID;

    public GameObject mpAirport;
    public GameObject mpColonyLocation;
    public GameObject mpLabLocation;
    public GameObject mpFortLocation;

    /// <summary>Shown where a nuke lands (optional).</summary>
    public GameObject nukeStrikeEffectPrefab;
    /// <summary>Shown where a spore wave starts (optional).</summary>
    public GameObject spreadWaveEffectPrefab;

    /// <summary>Air routes drawn from or to this country.</summary>
    [HideInInspector]
    public List<MPVehicleDiseaseTrail> mpVehicleDiseaseTrails = new List<MPVehicleDiseaseTrail>();

    /// <summary>The country this view shows in the running World (filled by GetCountry).</summary>
    [HideInInspector]
    public Country country;

    private World countryWorld;

    /// <summary>The country id; the object's name unless set.</summary>
    public string countryID
    {
        get { return string.IsNullOrEmpty(mCountryID) ? name : mCountryID; }
        set { mCountryID = value; }
    }

    /// <summary>True while this is the selected country view.</summary>
    public bool Selected
    {
        get { return CInterfaceManager.instance != null && CInterfaceManager.instance.SelectedCountryView == this; }
    }

    private void Update()
    {
        // A new World holds new Country objects, so the cached one is looked up again.
        if (World.instance != countryWorld)
        {
            GetCountry();
        }
    }

    public Country GetCountry()
    {
        World world = World.instance;
        if (world == null)
        {
            country = null;
            countryWorld = null;
            return null;
        }
        if (country == null || countryWorld != world)
        {
            country = world.GetCountry(countryID);
            countryWorld = world;
        }
        return country;
    }

    /// <summary>
    /// A random point on this country: points inside its collider's bounds are tried until one
    /// lands on this country, otherwise the country's centre.
    /// </summary>
    public Vector3 GetRandomPositionInsideCountry()
    {
        Collider shape = GetComponent<Collider>();
        if (shape != null)
        {
            Bounds bounds = shape.bounds;
            int layers = CInterfaceManager.instance != null ? (int)CInterfaceManager.instance.countryLayer : Physics.DefaultRaycastLayers;
            for (int attempt = 0; attempt < 20; attempt++)
            {
                Vector3 point = bounds.center + new Vector3(
                    Random.Range(-bounds.extents.x, bounds.extents.x),
                    Random.Range(-bounds.extents.y, bounds.extents.y),
                    0f);
                RaycastHit hit;
                if (Physics.Raycast(new Ray(point + Vector3.back * 2f, Vector3.forward), out hit, 4f, layers) && hit.collider == shape)
                {
                    return hit.point;
                }
            }
        }
        return transform.position;
    }

    /// <summary>Shows the strike at position; the effect is parented to this country.</summary>
    public void NukeStrikeEffect(Vector3 position, bool localPlayerStrike)
    {
        SpawnEffect(nukeStrikeEffectPrefab, position, localPlayerStrike ? "Nuke strike (own)" : "Nuke strike");
    }

    /// <summary>Shows a wave of spores spreading from position for the given disease.</summary>
    public void AddSpreadWave(Vector3 position, int diseaseID)
    {
        SpawnEffect(spreadWaveEffectPrefab, position, "Spread wave " + diseaseID);
    }

    private void SpawnEffect(GameObject prefab, Vector3 position, string effectName)
    {
        if (prefab == null)
        {
            return;
        }
        GameObject effect = Instantiate(prefab, transform);
        effect.name = effectName;
        effect.transform.position = position;
        effect.SetActive(true);
    }

    /// <summary>Places the nexus marker on this country.</summary>
    public void AttachNexus(NexusObject nexus)
    {
        nexus.transform.parent = transform;
        nexus.transform.localPosition = Vector3.zero;
    }

    /// <summary>Moves the creature marker onto this country, at the country's centre.</summary>
    public void AttachVampire(VampireObject vampire)
    {
        vampire.transform.parent = transform;
        vampire.transform.localPosition = Vector3.zero;
    }
}
