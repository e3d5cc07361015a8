/*
 * Holds the overlay, selection and cure-mode materials, intel tint settings, two region textures
 * and the infection plane renderers used by the map. In play mode Awake publishes this component
 * as the static instance, indexes every plane by its GameObject name and deactivates it. In the
 * editor Start instead refills the plane list from child renderers and clears the instance, so the
 * lookup used by GetPlane only exists after Awake has run in play mode. The three material getters
 * each map a map name to one of four per-region materials.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class InfectionPlaneContainer : MonoBehaviour
{
    [Header("Overlay Material")]
    public Material overlayMaterial;

    [Header("Selection Materials")]
    public Material selectOverlayMaterialAfrica;
    public Material selectOverlayMaterialRussia;
    public Material selectOverlayMaterialUSA;
    public Material selectOverlayMaterialAntartica;
    
    [Header("Cure Mode Intel Materials")]
    public Material intelOverlayMaterialAfrica;
    public Material intelOverlayMaterialRussia;
    public Material intelOverlayMaterialUSA;
    public Material intelOverlayMaterialAntartica;
    [Space]
    public Color intelEasyBlend;
    public Color intelEasyTint;
    public float intelEasyDesaturate;
    [Space]
    public Color intelHardBlend;
    public Color intelHardTint;
    public float intelHardDesaturate;

    [Header("Cure Mode Selection Materials")]
    public Material cureSelectOverlayMaterialAfrica;
    public Material cureSelectOverlayMaterialRussia;
    public Material cureSelectOverlayMaterialUSA;
    public Material cureSelectOverlayMaterialAntartica;

    [Header("Cure The World Edition textures")]
    public Texture2D STWRussiaTexture;
    public Texture2D STWAfricaTexture;

    [Header("Infection Planes")]
    public Renderer[] planes;
    /// <summary>
    /// Assigned only by Awake in play mode; Start resets it to null when the game is not playing.
    /// </summary>
    public static InfectionPlaneContainer instance;

    /// <summary>
    /// Keyed by renderer GameObject name; a later plane with a duplicate name replaces the earlier
    /// entry.
    /// </summary>
    IDictionary<string, Renderer> planeLookup;
    void Awake()
    {
        if (Application.isPlaying)
        {
            instance = this;
            planeLookup = new Dictionary<string, Renderer>();
            for (int i = 0; i < planes.Length; ++i)
            {
                planeLookup[planes[i].name] = planes[i];
                // Each plane starts inactive; nothing in this class reactivates it.
                planes[i].gameObject.SetActive(false);
            }
        }
    }
    void Start()
    {
        if (!Application.isPlaying)
        {
            // Editor-only refresh: GetComponentsInChildren also returns a Renderer on this
            // GameObject itself, so the inspector list follows the hierarchy.
            planes = GetComponentsInChildren<Renderer>();
            instance = null;
        }
    }

    /// <summary>
    /// Logs an error and returns null for an unknown id instead of throwing; planeLookup is null
    /// outside play mode, so this must only be called after Awake while playing.
    /// </summary>
    public Renderer GetPlane(string id)
    {
        if (planeLookup.ContainsKey(id))
            return planeLookup[id];
        Debug.LogError("No infection plane found for country: '" + id + "'");
        return null;
    }

    public Material GetIntelOverlayMaterial(string name)
    {
        switch (name)
        {
            case "MAIN_MAP_antarctica":
                return intelOverlayMaterialAntartica;
            case "MAIN_MAP_africa":
                return intelOverlayMaterialAfrica;
            case "MAIN_MAP_russia":
                return intelOverlayMaterialRussia;
            case "MAIN_MAP_USA":
                return intelOverlayMaterialUSA;
            // Unrecognised names log an error and fall back to the USA material, so a caller still
            // receives one of the four fields.
            default:
                Debug.LogError("UNKONWN MAP: " + name);
                return intelOverlayMaterialUSA;
        }
    }

    /// <summary>
    /// Same name-to-region mapping and USA fallback as GetIntelOverlayMaterial, applied to the
    /// plain selection materials.
    /// </summary>
    public Material GetSelectOverlayMaterial(string name)
    {
        switch (name)
        {
            case "MAIN_MAP_antarctica":
                return selectOverlayMaterialAntartica;
            case "MAIN_MAP_africa":
                return selectOverlayMaterialAfrica;
            case "MAIN_MAP_russia":
                return selectOverlayMaterialRussia;
            case "MAIN_MAP_USA":
                return selectOverlayMaterialUSA;
            default:
                Debug.LogError("UNKONWN MAP: " + name);
                return selectOverlayMaterialUSA;
        }
    }

    /// <summary>
    /// Same mapping and USA fallback again, for the cure-mode selection materials.
    /// </summary>
    public Material GetCureSelectOverlayMaterial(string name)
    {
        switch (name)
        {
            case "MAIN_MAP_antarctica":
                return cureSelectOverlayMaterialAntartica;
            case "MAIN_MAP_africa":
                return cureSelectOverlayMaterialAfrica;
            case "MAIN_MAP_russia":
                return cureSelectOverlayMaterialRussia;
            case "MAIN_MAP_USA":
                return cureSelectOverlayMaterialUSA;
            default:
                Debug.LogError("UNKONWN MAP: " + name);
                return cureSelectOverlayMaterialUSA;
        }
    }
}
