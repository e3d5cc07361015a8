/*
 * Drives a controller-mode cursor: each frame it triggers idle, hover or click animations on an
 * Animator and shows a valid or an invalid ability icon depending on whether the current hover
 * target is acceptable. Awake indexes the inspector-assigned icon objects by a cursor type parsed
 * from their object names and hides all of them. SetCursorMode maps a HUD mode to a cursor type
 * and picks that type's valid and invalid icons, which Update then switches between. None and
 * Normal HUD modes clear the icons. Cursor mode, hover country and validity checks come from the
 * static CInterfaceManager instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class GamepadCursorController : MonoBehaviour
{
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region CursorDataType
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
#pragma warning disable 0169

    public enum ECursorType
    {
        /// <summary>
        /// Returned when a name cannot be parsed; Awake leaves such icons out of the lookups.
        /// </summary>
        eNone = 0,

        Normal,
        Neurax,
        NecroaHorde,
        NecroaReanimate,
        ApeRampage,
        ApeMigration,
        ApeColonies,
        ApeColoniesHorde,
        VampireBloodrage,
        VampireLair,
        VampireTravel,
        InternationalAid,
        TargettedQuarantine,
        TargettedTeamTravel,
        Meteor,
        Alignment,
        Shatter,
        AntivaxCapital,
        AntivaxConvention,
        AntivaxAgenda,
        ZombieSummon,

        eNumCursorTypes
    }
#pragma warning restore 0169
    #endregion
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++




    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region Inspector assigned
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    [Header("Ability Cursor Icons")]
    public List<GameObject> validAbilityIcons;
    public List<GameObject> invalidAbilityIcons;
    /// <summary>
    /// The icon shown now; Update hides it before showing another one.
    /// </summary>
    public GameObject currentAbilityIcon;
    /// <summary>
    /// Set by SetCursorMode from the lookups; while null, Update skips all icon handling.
    /// </summary>
    public GameObject validAbilityIcon;
    public GameObject invalidAbilityIcon;
    /// <summary>
    /// Last mode seen by Update, so the animator trigger fires only when the mode changes.
    /// </summary>
    ECursorMode prevCursorMode;
    public Animator objectCursorAnim;
    ECursorType cursorType;
    #endregion
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++


    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region Data Storage
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    IDictionary<ECursorType, GameObject> validAbilityLookup = new Dictionary<ECursorType, GameObject>();
    IDictionary<ECursorType, GameObject> invalidAbilityLookup = new Dictionary<ECursorType, GameObject>();
    #endregion
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++




    #region Helper Functions

    private ECursorType GetCursorTypeFromName(string name)
    {
        string strName = name;
        strName = strName.Replace("_Invalid", "");
        strName = strName.Replace("AA_Icon_", "");
        // Example: "AA_Icon_Vampire_Lair_Invalid" loses "_Invalid", then "AA_Icon_", then its
        // underscores, leaving "VampireLair".
        strName = strName.Replace("_", "");

        // Enum.TryParse is case-sensitive here, so the reduced name must match an enum member
        // exactly.
        if (Enum.TryParse(strName, out ECursorType type))
        {
            return type;
        }

        Debug.LogError($"Unknown cursor type {name} str {strName}");

        return ECursorType.eNone;
    }
#endregion

    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region MonoBehaviour Overrides
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    public void Awake()
    {
        // Every icon is hidden whether or not its name parsed, so unmatched icons never show.
        foreach (var obj in invalidAbilityIcons)
        {
            var type = GetCursorTypeFromName(obj.name);

            if (type != ECursorType.eNone)
            {
                invalidAbilityLookup[type] = obj;
            }
            obj.SetActive(false);
        }
        foreach (var obj in validAbilityIcons)
        {
            var type = GetCursorTypeFromName(obj.name);

            if (type != ECursorType.eNone)
            {
                validAbilityLookup[type] = obj;
            }
            obj.SetActive(false);
        }
    }

    

    /// <summary>
    /// Several HUD modes share one cursor type, and any mode not listed falls back to Normal.
    /// </summary>
    private ECursorType GetCursorType(EHudMode hudMode)
    {
        switch (hudMode)
        {
            case EHudMode.SendHorde:
            case EHudMode.SelectHorde: return ECursorType.NecroaHorde;
            case EHudMode.Reanimate: return ECursorType.NecroaReanimate;
            case EHudMode.Neurax: return ECursorType.Neurax;
            case EHudMode.ApeRampage: return ECursorType.ApeRampage;
            case EHudMode.ApeCreateColony: return ECursorType.ApeColonies;
            case EHudMode.BloodRage: return ECursorType.VampireBloodrage;
            case EHudMode.CreateCastle: return ECursorType.VampireLair;
            case EHudMode.SendVampire:
            case EHudMode.SelectVampire: return ECursorType.VampireTravel;
            case EHudMode.SendApeHorde:
            case EHudMode.SelectApeHorde:
            case EHudMode.SendApeColony: return ECursorType.ApeColoniesHorde;
            case EHudMode.MoveGem:
            case EHudMode.PlaceGem: return ECursorType.Normal;
            case EHudMode.SendUnscheduledFlight:
            case EHudMode.SelectUnscheduledFlight: return ECursorType.Neurax;
            case EHudMode.ImmuneShock: return ECursorType.Normal;
            case EHudMode.BenignMimic: return ECursorType.Normal;
            case EHudMode.InfectBoost: return ECursorType.Normal;
            case EHudMode.LethalBoost: return ECursorType.Normal;
            case EHudMode.NukeStrike: return ECursorType.Normal;
            case EHudMode.EconomicSupport: return ECursorType.InternationalAid;
            case EHudMode.SendInvestigationTeam: return ECursorType.TargettedTeamTravel;
            case EHudMode.RaisePriority: return ECursorType.TargettedQuarantine;
            case EHudMode.Alignment: return ECursorType.Alignment;
            case EHudMode.Shatter: return ECursorType.Shatter;
            case EHudMode.Meteor: return ECursorType.Meteor;
            case EHudMode.AntivaxCapital: return ECursorType.AntivaxCapital;
            case EHudMode.AntivaxConvention: return ECursorType.AntivaxConvention;
            case EHudMode.AntivaxAgenda: return ECursorType.AntivaxAgenda;
            case EHudMode.ZombieSummon: return ECursorType.ZombieSummon;
            default:
                return ECursorType.Normal;
        }
    }

    public void Update()
    {
        if (objectCursorAnim != null)
        {
            string anim = "Cursor_Idle";

            ECursorMode current = CInterfaceManager.instance.cursorMode;
            // A click always wins; otherwise being locked to a bubble or hovering a selected
            // country counts as hover.
            if (current != ECursorMode.CLICK)
            {
                if (CSteamControllerManager.instance.IsLockedToBubble)
                    current = ECursorMode.HOVER;
                
                if (CInterfaceManager.instance.HoverCountry != null && CInterfaceManager.instance.HoverCountry.Selected)
                    current = ECursorMode.HOVER;
            }


            switch (current)

            {
                case ECursorMode.CLICK:
                    anim = "Cursor_Click";
                    break;

                case ECursorMode.HOVER:
                    anim = "Cursor_Hover";
                        break;

                case ECursorMode.NORMAL:
                    anim = "Cursor_Idle";
                    break;
               }


            // The trigger is set only on a change, so the current animation is not restarted every
            // frame.
            if (prevCursorMode != current)
                objectCursorAnim.SetTrigger(anim);

            prevCursorMode = current;

           
        }

        if (validAbilityIcon != null)
        {
            CountryView firstCountry = CInterfaceManager.instance.mpTargetBubbleStart;
            CountryView bubbleHoverCountry = CInterfaceManager.instance.HoverCountry;


            // With no bubble start, the hovered country becomes the first argument and the second
            // is passed as null.
            if (firstCountry == null)
            {
                // Swap around the backwards things for this
                firstCountry = bubbleHoverCountry;
                bubbleHoverCountry = null;
            }

            // The icon is swapped only when it differs from the one already shown, so each frame
            // does not toggle objects.
            if (CInterfaceManager.instance.IsValidHoverState(CInterfaceManager.instance.cursorState, firstCountry, bubbleHoverCountry))
            {
                if (currentAbilityIcon != validAbilityIcon)
                {
                    if (currentAbilityIcon != null)
                    {
                        currentAbilityIcon.SetActive(false);
                    }
                    currentAbilityIcon = validAbilityIcon;
                    currentAbilityIcon.SetActive(true);
                }
            }
            else if (currentAbilityIcon != invalidAbilityIcon)
            {
                if (currentAbilityIcon != null)
                {
                    currentAbilityIcon.SetActive(false);
                }
                currentAbilityIcon = invalidAbilityIcon;
                // invalidAbilityIcon can be null when its lookup missed, so it is checked before
                // use.
                if (currentAbilityIcon != null)
                {
                    currentAbilityIcon.SetActive(true);
                }
            }
        }
    }
#endregion
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++




    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region External Interface
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
    public void SetCursorMode(EHudMode hudMode)
    {
        // Clearing both icons makes Update skip icon handling until another ability mode is set.
        if (hudMode == EHudMode.None || hudMode == EHudMode.Normal)
        {
            if (currentAbilityIcon != null)
            {
                currentAbilityIcon.SetActive(false);
                currentAbilityIcon = null;
            }

            validAbilityIcon = invalidAbilityIcon = null;
            return;
        }

        var type = GetCursorType(hudMode);

        // A miss sets the out field to null; because && short-circuits, a miss in the valid lookup
        // leaves invalidAbilityIcon as it was, and with validAbilityIcon null Update stops
        // changing icons.
        if (!(validAbilityLookup.TryGetValue(type, out validAbilityIcon)
            && invalidAbilityLookup.TryGetValue(type, out invalidAbilityIcon)))
        {
            if (CSteamControllerManager.instance.controllerActive)
            {
                // The missing icon is logged only while a controller is active.
                Debug.LogError($"Couldn't find type of cursor from enum: {hudMode}");
            }
        }
    }
#endregion
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
}
