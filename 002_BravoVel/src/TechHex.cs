/*
 * Sets how one hexagonal tech-tree cell looks and supplies hover text for many UI tooltips.
 * TechHex turns its sprite and texture children on or off depending on whether its technology is
 * researched, affordable, padlocked, or owned by the other disease. It passes clicks to its tech
 * screen and runs a short cooldown animation whose stop request may arrive before or after a
 * 0.2-second delay. In TooltipBase, Text calls Refresh, which picks a LocalisationTag and may fill
 * Variables, and then localises the tag with those variables. Subclasses either override Refresh
 * to choose the tag and data, or override Text to build the string directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Displays one technology slot. SetTech, SetTechCoop, SetTechEmpty or SetAlmostAvailable chooses
/// which child widgets are shown, and SetSelected and SetVisibility layer selection and visibility
/// on top of that.
/// </summary>
public class TechHex : MonoBehaviour
{
	/// <summary>
	/// Assigned by SetTech and SetTechCoop. It is read by OnClick, by the onEvolveEnd callback and
	/// by TooltipTechHexObject.
	/// </summary>
	internal Technology technology;

	public UISprite background;

	public UISprite expensiveBackground;

	public UISprite futureBackground;

	public UISprite icon;

	public UITexture customIcon;

	public UISprite overlay;

	public UITexture customOverlay;

	public UISprite number;

	public UISprite unselected;

	public UISprite selected;

	public UISprite p2Researched;

	public Animator timerAnimator;

	/// <summary>
	/// OnClick only acts while this is true. RefreshForCoreDisease and SetVisibility set it.
	/// </summary>
	public bool visible;

	/// <summary>
	/// Tint for icons whose technology is neither researched nor affordable.
	/// </summary>
	public Color expensiveIconColor;

	/// <summary>
	/// Receives TechSelected on click, so it must be assigned before a visible hex can be clicked.
	/// </summary>
	internal CTechTreeSubScreen techScreen;

    /// <summary>
    /// Created at most once per hex and then reused. SetFloat changes the material object itself,
    /// so the copy keeps this hex's _MaskInvert value off other widgets that share the original
    /// material.
    /// </summary>
    private Material customIconMaterialCopy;

    private Material customOverlayMaterialCopy;

    /// <summary>
    /// Captured in Awake from the icon's starting colour. It restores the normal tint when a
    /// technology becomes affordable or researched.
    /// </summary>
    private Color baseIconColor;

	/// <summary>
	/// True while CoStartEvolveAnim is inside its delay. StopEvolveAnim uses it to decide whether
	/// to stop at once or defer.
	/// </summary>
	private bool playAnim;

	/// <summary>
	/// Records a stop request that arrives during the delay, so the coroutine performs the stop
	/// when it resumes.
	/// </summary>
	private bool stopAnim;

	/// <summary>
	/// Stays set after it runs, so any later ForceStopAnim, including the one in OnDisable, calls
	/// it again with the current technology.
	/// </summary>
	private Action<Technology> onEvolveEnd;

	private void Awake()
	{
        if(icon)
            baseIconColor = icon.color;
    }

	private void OnDisable()
	{
		// A disabled object cannot resume a pending CoStartEvolveAnim. This call together with
		// ForceStopAnim resets the flags and the animator so the next enable starts clean.
		StopAllCoroutines();
		ForceStopAnim();
	}

	/// <summary>
	/// Shows only a background for a slot without a technology. The sprite depends on whose disease
	/// is passed, and any other disease leaves the current sprite in place. The icon, overlay,
	/// number and custom widgets are required here, while p2Researched is optional.
	/// </summary>
	public void SetTechEmpty(Disease disease)
	{
		if (background)
		{
			if (disease == CGameManager.game.GetMyDisease())
			{
				if (CGameManager.gameType == IGame.GameType.Outbreak)
				{
					background.spriteName = "Hex_Evolved_03_Outbreak";
				}
				else
				{
					background.spriteName = CGameManager.GetDiseaseTechBackground(disease.diseaseType, true);
				}
			}
			else if (disease == CGameManager.game.GetTheirDisease())
			{
				background.spriteName = "Hex_Evolved_Pota_Humans";
			}
		}
		NGUITools.SetActive(icon.gameObject, false);
		NGUITools.SetActive(overlay.gameObject, false);
		NGUITools.SetActive(number.gameObject, false);
		NGUITools.SetActive(customIcon.gameObject, false);
		NGUITools.SetActive(customOverlay.gameObject, false);
		if (p2Researched != null)
			NGUITools.SetActive(p2Researched.gameObject, false);
	}

	/// <summary>
	/// The technology's padlocked flag is passed through, which forces the expensive background.
	/// </summary>
	public void SetTech(Disease d, Technology technology, bool researched, bool canAfford)
	{
		this.technology = technology;
		RefreshForCoreDisease(d, researched, canAfford, technology.padlocked);
	}

	/// <summary>
	/// Co-op ignores padlocks. RefreshForOtherDisease must run after RefreshForCoreDisease, because
	/// the latter always hides p2Researched at its end.
	/// </summary>
	public void SetTechCoop(Disease d, Technology technology, bool researched, bool otherResearched, bool canAfford)
	{
		this.technology = technology;
		RefreshForCoreDisease(d, researched, canAfford, false);
		RefreshForOtherDisease(otherResearched);
	}

    /// <summary>
    /// Rebuilds the whole hex for the local view. It picks the background, the icon or custom
    /// texture, the number, the overlay and the tints from the researched and canAfford flags.
    /// </summary>
    private void RefreshForCoreDisease(Disease d, bool researched, bool canAfford, bool padlocked)
    {
        NGUITools.SetActive(gameObject, true);
        // Exactly one of background and expensiveBackground ends up active. For example,
        // researched true with canAfford false and no padlock shows background, while padlocked
        // shows expensiveBackground whatever the other flags are.
        if ((bool)background)
            NGUITools.SetActive(background.gameObject, (canAfford || researched) && !padlocked);
        if ((bool)expensiveBackground)
            NGUITools.SetActive(expensiveBackground.gameObject, !(canAfford || researched) || padlocked);
        if ((bool)futureBackground)
            NGUITools.SetActive(futureBackground.gameObject, false);
        visible = true;
        // Researched sprites use a "_0" suffix, which is appended to the base graphic and overlay
        // names below.
        string t = researched ? "_0" : "";
        if ((bool)background)
        {
            // The background sprite is only replaced for the local or opposing disease.
            if (d == CGameManager.game.GetMyDisease())
            {
                background.spriteName = CGameManager.GetTechBackground(technology.techHexType, researched);
            }
            else if (d == CGameManager.game.GetTheirDisease())
            {
                background.spriteName = researched ? "Hex_Evolved_Pota_Humans" : "Hex_Unevolved_Pota_Humans";
            }
        }
        // A custom texture takes priority over the sprite icon, and only one of the two is active.
        if (technology.customGraphic != null)
        {
            NGUITools.SetActive(customIcon.gameObject, true);
            NGUITools.SetActive(icon.gameObject, false);
            if (!customIconMaterialCopy)
            {
                customIconMaterialCopy = new Material(customIcon.material);
                customIcon.material = customIconMaterialCopy;
            }
            customIcon.mainTexture = technology.customGraphic;
            // The expensive tint applies only when the technology is both unresearched and
            // unaffordable.
            customIcon.color = !researched && !canAfford ? expensiveIconColor : baseIconColor;
            // The mask shader value is 1 for researched and 0 otherwise.
            customIcon.material.SetFloat("_MaskInvert", researched ? 1 : 0);
        }
        else
        {
            NGUITools.SetActive(customIcon.gameObject, false);
            NGUITools.SetActive(icon.gameObject, true);
            icon.spriteName = technology.baseGraphic + t;
            icon.color = !researched && !canAfford ? expensiveIconColor : baseIconColor;
        }
        // A null number hides the number sprite.
        string number = technology.GetNumber();
        NGUITools.SetActive(this.number.gameObject, number != null);
        if (number != null)
            this.number.spriteName = number;

        if (technology.customOverlay != null)
        {
            NGUITools.SetActive(overlay.gameObject, false);
            NGUITools.SetActive(customOverlay.gameObject, true);
            if (!customOverlayMaterialCopy)
            {
                customOverlayMaterialCopy = new Material(customIcon.material);
                customOverlay.material = customOverlayMaterialCopy;
            }
            customOverlay.mainTexture = technology.customOverlay;
        }
        else
        {
            // A null overlay hides the overlay sprite. The custom overlay is hidden on this path
            // either way.
            string overlay = technology.GetOverlay();
            NGUITools.SetActive(this.overlay.gameObject, overlay != null);
            NGUITools.SetActive(customOverlay.gameObject, false);
            if (overlay != null)
                this.overlay.spriteName = overlay + t;
        }
        // Same condition as the icon tint: an unresearched, unaffordable number is drawn at half
        // opacity.
        if (!researched && !canAfford)
        {
            this.number.alpha = 0.5f;
        }
        else
        {
            this.number.alpha = 1f;
        }

        if (p2Researched != null)
            NGUITools.SetActive(p2Researched.gameObject, false);
    }

	/// <summary>
	/// No null check here, so co-op hexes must have p2Researched assigned.
	/// </summary>
	private void RefreshForOtherDisease(bool isResearched)
	{
		NGUITools.SetActive(p2Researched.gameObject, isResearched);
	}

	/// <summary>
	/// Shows only the future background and hides every icon, number, selection frame and other
	/// background. It leaves visible unchanged.
	/// </summary>
	public void SetAlmostAvailable()
	{
		base.gameObject.SetActive(true);
		icon.gameObject.SetActive(false);
		overlay.gameObject.SetActive(false);
		customIcon.gameObject.SetActive(false);
		customOverlay.gameObject.SetActive(false);
		number.gameObject.SetActive(false);
		if ((bool)unselected)
		{
			NGUITools.SetActive(unselected.gameObject, false);
		}
		if ((bool)selected)
		{
			NGUITools.SetActive(selected.gameObject, false);
		}
		if ((bool)background)
		{
			NGUITools.SetActive(background.gameObject, false);
		}
		if ((bool)expensiveBackground)
		{
			NGUITools.SetActive(expensiveBackground.gameObject, false);
		}
		if ((bool)futureBackground)
		{
			NGUITools.SetActive(futureBackground.gameObject, true);
		}
		NGUITools.SetActive(p2Researched.gameObject, false);
	}

	/// <summary>
	/// The unselected and selected frames are mutually exclusive, and either may be missing.
	/// </summary>
	public void SetSelected(bool b)
	{
		if ((bool)unselected)
		{
			NGUITools.SetActive(unselected.gameObject, !b);
		}
		if ((bool)selected)
		{
			NGUITools.SetActive(selected.gameObject, b);
		}
	}

	public void SetVisibility(bool isVisible)
	{
		gameObject.SetActive(isVisible);
		visible = isVisible;
	}

	/// <summary>
	/// Clicks are ignored unless visible is set.
	/// </summary>
	public void OnClick()
	{
		if (visible)
		{
			techScreen.TechSelected(technology, this);
		}
	}

	public void StartEvolveAnim()
	{
		// Unity cannot start a coroutine on an inactive object, so an inactive hex plays nothing.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(CoStartEvolveAnim());
		}
	}

	/// <summary>
	/// Timing: Start sets playAnim. If StopEvolveAnim arrives within 0.2 s, it sets stopAnim, and
	/// this routine calls ForceStopAnim after the wait. If it arrives later, playAnim is already
	/// false, so StopEvolveAnim stops at once.
	/// </summary>
	private IEnumerator CoStartEvolveAnim()
	{
		playAnim = true;
		stopAnim = false;
		if (timerAnimator != null)
		{
			timerAnimator.SetTrigger("Cooldown");
		}
		yield return new WaitForSeconds(0.2f);
		if (stopAnim)
		{
			ForceStopAnim();
		}
		else
		{
			playAnim = false;
		}
	}

	/// <summary>
	/// Stores the callback first so that ForceStopAnim, whether it runs now or later in the
	/// coroutine, can invoke it.
	/// </summary>
	public void StopEvolveAnim(Action<Technology> onEvolveEnd)
	{
		this.onEvolveEnd = onEvolveEnd;
		stopAnim = true;
		if (!playAnim)
		{
			ForceStopAnim();
			return;
		}
		playAnim = false;
	}

    /// <summary>
    /// Clears both flags, returns the animator to its Default trigger and fires onEvolveEnd if it
    /// is set.
    /// </summary>
    public void ForceStopAnim()
	{
		playAnim = false;
		stopAnim = false;
		if (timerAnimator != null)
		{
			timerAnimator.SetTrigger("Default");
		}
		if (onEvolveEnd != null)
		{
			onEvolveEnd(technology);
		}
	}
}
/// <summary>
/// Appends the key bound to actionName in brackets. Base text T with key name K gives "T [K]".
/// </summary>
public class TooltipActionKeyObject : TooltipObject
{
	private string format = "{0} [{1}]";

	[Tooltip("Name of the relevant action in the Action Manager")]
	public string actionName;

	public override string Text
	{
		get
		{
			KeyCode key = CActionManager.instance.ActionGetKey(actionName);
			string text = base.Text;
			// An unbound action returns the base text without brackets.
			if (key == KeyCode.None)
			{
				return text;
			}
			return string.Format(format, text, CActionManager.FriendlyName(key));
		}
	}
}

/// <summary>
/// Base for the tooltip components. Text returns an empty string when Refresh reports false;
/// otherwise it localises LocalisationTag with Variables.
/// </summary>
public abstract class TooltipBase : MonoBehaviour
{
	public bool ignoreOptionsSettings;

	[Tooltip("Controls how quickly a tooltip is displayed when the element is hovered over.")]
	public UITooltip.DisplaySpeed displaySpeed;

	public virtual string Text
	{
		get
		{
			if (!Refresh())
			{
				return "";
			}
			return CLocalisationManager.GetLocalisedText(LocalisationTag, Variables);
		}
	}

	/// <summary>
	/// Virtual so that subclasses can compute the tag or variables on demand instead of storing
	/// them.
	/// </summary>
	public virtual string LocalisationTag { get; set; }

	public virtual Dictionary<string, string> Variables { get; set; }

	/// <summary>
	/// Starts each instance with an empty variable map and registers it with the options manager.
	/// OnDestroy below undoes the registration.
	/// </summary>
	public virtual void Awake()
	{
		Variables = new Dictionary<string, string>();
		COptionsManager.instance.RegisterTooltip(this);
	}

	private void OnDestroy()
	{
		COptionsManager.instance.UnregisterTooltip(this);
	}

	public virtual bool Refresh()
	{
		return true;
	}

	protected string Localised(string tag)
	{
		return CLocalisationManager.GetText(tag);
	}

	protected string LocalisedParameters(string tag, Dictionary<string, string> variables)
	{
		return CLocalisationManager.GetLocalisedText(tag, variables);
	}
}
public class TooltipBeakerObject : TooltipBase
{
	public enum FlaskState
	{
		Active,
		Potential,
		Destroyed
	}

	/// <summary>
	/// Maps the icon's sprite name to a state. Any other sprite name makes Refresh throw
	/// KeyNotFoundException.
	/// </summary>
	private static Dictionary<string, FlaskState> spriteNames = new Dictionary<string, FlaskState>
	{
		{
			"CureBeaker_Active",
			FlaskState.Active
		},
		{
			"CureBeaker_Potential",
			FlaskState.Potential
		},
		{
			"CureBeaker_Destroyed",
			FlaskState.Destroyed
		}
	};

	[Tooltip("The naming scheme of the localisation tags for these tooltips, where {0} will be replaced with Active / Potential / Destroyed.")]
	public string localisationgTagFormat = "IG_MouseOver_Help_CureBeaker_{0}";

	public UISprite icon;

	public override bool Refresh()
	{
		FlaskState flaskState = spriteNames[icon.spriteName];
		// For the Potential sprite, the default format gives
		// IG_MouseOver_Help_CureBeaker_Potential.
		LocalisationTag = string.Format(localisationgTagFormat, flaskState.ToString());
		return true;
	}
}
/// <summary>
/// Reads the country from the CCountryScreen on screen. With no country, Refresh returns false and
/// no text is shown.
/// </summary>
public class TooltipCountryInfoObject : TooltipObject
{
	public GameObject screen;

	public override bool Refresh()
	{
		Country country = screen.GetComponent<CCountryScreen>().Country;
		if (country == null)
		{
			return false;
		}
		Variables["country"] = Localised(country.name);
		return true;
	}
}

/// <summary>
/// Country population tooltip. Refresh picks the tag by game state, and CountryStatus supplies the
/// numbers.
/// </summary>
public class TooltipCountryStatusObject : TooltipBase
{
	[Range(0f, 3f)]
	public int decimalPlaces = 1;

	public string standardTag;

	public string zombiesTag;

	public string simianTag;

	private string cureTag = "IG_MouseOver_Help_World_Screen_Country_Status_Cure";

	public Country Country { get; set; }

	public bool Apes { get; set; }

	/// <summary>
	/// Evaluated on every access, so it follows the current game type.
	/// </summary>
	public static bool Cure => CGameManager.IsCureGame;

	/// <summary>
	/// Builds the variable map. Human counts come from a Multiplayer population for MPCountry,
	/// otherwise from a Cure or Necroa population depending on Cure. Ape counts always come from
	/// the Simian population.
	/// </summary>
	public static Dictionary<string, string> CountryStatus(Country country, int decimalPlaces)
	{
		Population population = ((!(country is MPCountry)) ? (Cure ? new Population(country, Population.Type.Cure) : new Population(country, Population.Type.Necroa)) : new Population(country, Population.Type.Multiplayer));
		Population population2 = new Population(country, Population.Type.Simian);
		Dictionary<Population.Demographic, string> abbreviated = population.Abbreviated;
		Dictionary<Population.Demographic, string> abbreviated2 = population2.Abbreviated;
		Dictionary<string, string> dictionary = new Dictionary<string, string>
		{
			{
				"healthy",
				abbreviated[Population.Demographic.Healthy]
			},
			{
				"infected",
				abbreviated[Population.Demographic.Infected]
			},
			{
				"dead",
				abbreviated[Population.Demographic.Dead]
			},
			{
				"zombies",
				abbreviated[Population.Demographic.Zombie]
			},
			{
				"ape_healthy",
				abbreviated2[Population.Demographic.ApeWild]
			},
			{
				"ape_infected",
				abbreviated2[Population.Demographic.ApeIntelligent]
			},
			{
				"ape_dead",
				abbreviated2[Population.Demographic.ApeDead]
			}
		};
		// In cure games without intel on this country, the four human values become ??? while the
		// ape values remain.
		if (Cure && !country.GetLocalDisease(CInterfaceManager.instance.localPlayerDisease).hasIntel)
		{
			dictionary["healthy"] = "???";
			dictionary["infected"] = "???";
			dictionary["dead"] = "???";
			dictionary["zombies"] = "???";
		}
		return dictionary;
	}

	/// <summary>
	/// Tag priority is zombies, then apes, then cure, then the standard tag. A null Country
	/// suppresses the tooltip.
	/// </summary>
	public override bool Refresh()
	{
		if (Country == null)
		{
			return false;
		}
		if (CInterfaceManager.ZombiesActive)
		{
			LocalisationTag = zombiesTag;
		}
		else if (Apes)
		{
			LocalisationTag = simianTag;
		}
		else if (Cure)
		{
			LocalisationTag = cureTag;
		}
		else
		{
			LocalisationTag = standardTag;
		}
		Variables = CountryStatus(Country, decimalPlaces);
		return true;
	}

	public override string Text
	{
		get
		{
			string text = base.Text;
			// Adds a xeno-forming line only when the country has crystal terrain above zero.
			if (Country != null && Country.crystalTerrain > 0f)
			{
				text = text + "\n" + CLocalisationManager.GetText("Xeno-forming") + ": " + Country.GetCrystalTerrainPercentString();
			}
			return text;
		}
	}
}

public class TooltipCountryTraitObject : TooltipBase
{
	[Tooltip("The naming scheme of the localisation tags for these tooltips, where {0} will be replaced with trait names.")]
	public string localisationTagFormat = "IG_MouseOver_Help_Country_Trait_{0}";

	public CountryIcon icon;

	public override bool Refresh()
	{
		if (icon.trait == Country.Trait.None)
		{
			return false;
		}
		LocalisationTag = string.Format(localisationTagFormat, icon.trait.ToString());
		return true;
	}
}

public class TooltipDate : TooltipObject
{
	public override bool Refresh()
	{
		if (World.instance == null)
		{
			return false;
		}
		// Exposes the current disease turn as the days variable. The tooltip is hidden when there
		// is no World.
		Variables["days"] = World.instance.DiseaseTurn.ToString();
		return true;
	}
}
public class TooltipDefconObject : TooltipObject
{
	private string format = "{0} {1}/{2}";

	public DefconObject defcon;

	/// <summary>
	/// Base text T with State 2 and Max 5 gives "T 2/5".
	/// </summary>
	public override string Text => string.Format(format, base.Text, defcon.State, defcon.Max);
}
public class TooltipDiseaseCureTime : TooltipBase
{
	public bool localPlayer;

	public override string Text
	{
		get
		{
			Disease disease;
			// Networked games take the disease from player info. Otherwise disease id 0 is the
			// local player and id 1 the opponent.
			if (CGameManager.IsMultiplayerGame && !CGameManager.IsAIGame)
			{
				INetwork network = CNetworkManager.network;
				disease = (localPlayer ? network.LocalPlayerInfo.disease : network.OpponentPlayerInfo.disease);
			}
			else
			{
				disease = World.instance.diseases.Find((Disease _d) => _d.id == (localPlayer ? 0 : 1));
			}
			if (disease != null)
			{
				// A completed cure wins over the day count, and a non-positive day count means the
				// cure has not started. For 12 days, %s in the text becomes 12.
				if (disease.cureFlag)
				{
					return CLocalisationManager.GetText("IG_MouseOver_Help_Time_To_Cure_Completed");
				}
				if (disease.CureDaysRemaining <= 0)
				{
					return CLocalisationManager.GetText("IG_MouseOver_Help_Time_To_Cure_Not_Started");
				}
				return CLocalisationManager.GetText("IG_MouseOver_Help_Time_To_Cure").Replace("%s", disease.CureDaysRemaining.ToString());
			}
			return "";
		}
	}
}

public class TooltipDiseaseEvolveButton : TooltipObject
{
	public Technology Technology { get; set; }

	/// <summary>
	/// A null Technology suppresses the tooltip. Otherwise the localised technology name becomes
	/// the tech variable.
	/// </summary>
	public override bool Refresh()
	{
		if (Technology == null)
		{
			return false;
		}
		Variables["tech"] = Localised(Technology.name);
		return true;
	}
}
public class TooltipDiseaseGenesObject : TooltipBase
{
	public Gene gene;

	/// <summary>
	/// Skips Refresh and the tag mechanism and joins the localised gene name and description as
	/// "name - description".
	/// </summary>
	public override string Text
	{
		get
		{
			string text = CLocalisationManager.GetText(gene.geneName);
			string text2 = CLocalisationManager.GetText(gene.geneDescription);
			return string.Format(format, text, text2);
		}
	}

	private string format = "{0} - {1}";
}
public class TooltipDiseaseRating : TooltipBase
{
	/// <summary>
	/// Returns a fixed literal without localisation.
	/// </summary>
	public override string Text => "DISEASE RATING TEXT";

	public string localisationRated = "FE_Disease_Select_Rating";

	public string localisationUnreated = "FE_Disease_Select_Rating_None";
}

/// <summary>
/// Switches both the tooltip text and the displayed key binding when the HUD context changes
/// between World and Country. Other states keep the previous values.
/// </summary>
public class TooltipHUDContextExpand : TooltipActionKeyObject
{
	public CHUDContextSubScreen screen;

	[Header("World Panel")]
	[Tooltip("Action Manager action for opening the world screen")]
	public string worldAction;

	public string worldLocalisationTag;

	[Header("Country Panel")]
	[Tooltip("Action Manager action for opening the country screen")]
	public string countryAction;

	public string countryLocalisationTag;

	public void Start()
	{
		if ((bool)screen)
		{
			// Subscribes in Start and unsubscribes in OnDestroy, so the screen holds no handler
			// after this object is destroyed.
			screen.StateChanged += StateChanged;
		}
	}

	public void OnDestroy()
	{
		if ((bool)screen)
		{
			screen.StateChanged -= StateChanged;
		}
		COptionsManager.instance.UnregisterTooltip(this);
	}

	public void StateChanged(CHUDContextSubScreen.ContextState state)
	{
		if (state == CHUDContextSubScreen.ContextState.World)
		{
			LocalisationTag = worldLocalisationTag;
			actionName = worldAction;
		}
		else if (state == CHUDContextSubScreen.ContextState.Country)
		{
			LocalisationTag = countryLocalisationTag;
			actionName = countryAction;
			// Stores the country's raw name, not a localised one.
			Variables["country"] = screen.Country.name;
		}
	}
}

/// <summary>
/// Prefixes the country status with the country name. Country must be set, because its name is read
/// before base.Text checks for null.
/// </summary>
public class TooltipMinimapCountry : TooltipCountryStatusObject
{
	private string format = "{0}:\n{1}";

	public override string Text
	{
		get
		{
			// Read on every hover so that Refresh picks the simian tag while the minimap is in ape
			// mode.
			Apes = MiniMapController.instance.apeMode;
			string text = CLocalisationManager.GetText(Country.name);
			return string.Format(format, text, base.Text);
		}
	}
}

/// <summary>
/// Finds the country under the mouse on a rendered minimap and shows its status.
/// </summary>
public class TooltipMinimapObject : TooltipBase
{
	public LayerMask tooltipLayer;

	public RenderTexSlice minimapRender;

	[Range(0f, 3f)]
	public int decimalPlaces = 1;

	private string format = "{0}: {1}";

	[Header("Localisation Tags")]
	public string standardTag = "IG_MouseOver_Help_World_Screen_Country_Status";

	public string zombiesTag = "IG_MouseOver_Help_World_Screen_Country_Status_Necroa";

	public string simianTag = "IG_MouseOver_Help_World_Screen_Country_Status_Simian";

	private string cureTag = "IG_MouseOver_Help_World_Screen_Country_Status_Cure";

	private Camera uiCamera;

	private Camera minimapCamera;

	private MiniMapController Minimap { get; set; }

	public bool Apes { get; set; }

	public void Start()
	{
		// Locates the minimap controller by a fixed scene path.
		Minimap = GameObject.Find("/RenderCameras/MiniMapCamera/MiniMap").GetComponent<MiniMapController>();
	}

	/// <summary>
	/// Returns the hit's position relative to transform position minus the collider extents,
	/// divided by the bounds size. With position (100,50), extents (100,50), size (200,100) and a
	/// hit at (150,75), the result is (0.75,0.75). With no hit it returns zero.
	/// </summary>
	public Vector3 TraceHit()
	{
		Vector3 vector = base.transform.position - base.GetComponent<Collider>().bounds.extents;
		// Casts from the NGUI camera through the mouse position, limited to tooltipLayer, with no
		// distance cap.
		if (Physics.Raycast(CUIManager.instance.NGUICamera.ScreenPointToRay(Input.mousePosition), out var hitInfo, float.PositiveInfinity, tooltipLayer))
		{
			Vector3 vector2 = hitInfo.point - vector;
			return new Vector3(vector2.x / base.GetComponent<Collider>().bounds.size.x, vector2.y / base.GetComponent<Collider>().bounds.size.y);
		}
		return Vector3.zero;
	}

	public override bool Refresh()
	{
		if (CInterfaceManager.ZombiesActive)
		{
			LocalisationTag = zombiesTag;
		}
		else if (Apes)
		{
			LocalisationTag = simianTag;
		}
		else if (TooltipCountryStatusObject.Cure)
		{
			LocalisationTag = cureTag;
		}
		else
		{
			LocalisationTag = standardTag;
		}
		return true;
	}

	public override string Text
	{
		get
		{
			Vector3 vector = TraceHit();
			Vector4 aspectRatios = minimapRender.AspectRatios;
			float num = Minimap.camera.pixelWidth;
			float num2 = Minimap.camera.pixelHeight;
			// Scales and offsets each normalised coordinate into minimap camera pixels. For x =
			// 0.5, width 1000, aspect x 0.8 and aspect z 0.1, that is 400 + 100 = 500.
			Vector3 v = new Vector3(vector.x * num * aspectRatios.x + num * aspectRatios.z, vector.y * num2 * aspectRatios.y + num2 * aspectRatios.w);
			if (Minimap.CountryUnderPoint(v, out var c))
			{
				string text = CLocalisationManager.GetText(c.name);
				// Variables must be set before base.Text, because Refresh only chooses the tag and
				// base.Text localises it with these values.
				Variables = TooltipCountryStatusObject.CountryStatus(c, decimalPlaces);
				string text2 = string.Format(format, text, base.Text);
				if (c.crystalTerrain > 0f)
				{
					text2 = text2 + "\n" + CLocalisationManager.GetText("Xeno-forming") + ": " + c.GetCrystalTerrainPercentString();
				}
				return text2;
			}
			// Returns no text when the point is over no country.
			return "";
		}
	}
}
public class TooltipNexus : TooltipBase
{
	public bool isPlayerNexus;

	public override string Text
	{
		get
		{
			// Co-op chooses between own and partner wording. Other modes use the start-nexus tag.
			if (CGameManager.gameType == IGame.GameType.CoopMP)
			{
				return CLocalisationManager.GetText(isPlayerNexus ? "MP_Tooltip_Own_Nexus" : "MP_Tooltip_Partner_Nexus");
			}
			return CLocalisationManager.GetText(isPlayerNexus ? "MP_Tooltip_Start_DNA_Nexus" : "MP_Tooltip_Start_DNA_Nexus");
		}
	}
}
public class TooltipNexusDead : TooltipBase
{
	public bool isPlayerNexus;

	public override string Text
	{
		get
		{
			// Co-op uses own or partner discovery wording. Other modes use player or enemy
			// wording.
			if (CGameManager.gameType == IGame.GameType.CoopMP)
			{
				return CLocalisationManager.GetText(isPlayerNexus ? "MP_Tooltip_Own_Disease_Discovered" : "MP_Tooltip_Partner_Discovered");
			}
			return CLocalisationManager.GetText(isPlayerNexus ? "MP_Tooltip_Disease_Discovered" : "MP_Tooltip_Enemy_Discovered");
		}
	}
}
public class TooltipPlagueEditorUnlockBar : TooltipBase
{
	public LobbyPlagueEditorUI plagueEditorUI;

	public override string Text
	{
		get
		{
			string text = "";
			// The message depends on whether the editor is in the disease state or not. %gamemode
			// is then replaced with the localised name of the lobby's game mode.
			text = ((plagueEditorUI.state != LobbyPlagueEditorUI.EState.DISEASE) ? CLocalisationManager.GetText("MP_Unlock_Gene_Guide_Message_Text") : CLocalisationManager.GetText("MP_Unlock_Disease_Guide_Message_Text"));
			return text.Replace("%gamemode", CLocalisationManager.GetText(CGameManager.GetGameModeName(MultiplayerLobbyScreen.instance.gameType)));
		}
	}
}

/// <summary>
/// Population bar tooltip. It lists each demographic total, or shows the xeno-forming percentage
/// when isCrystal is set.
/// </summary>
public class TooltipPopulationBarAll : TooltipObject
{
	private string localised;

	private bool customPopName;

	public bool isCrystal;

	public Population Population { get; set; }

	public override bool Refresh()
	{
		if (Population == null)
		{
			customPopName = false;
			return false;
		}
		if (isCrystal)
		{
			return true;
		}
		// A custom list is built only when the scenario gives the local disease an extra
		// population name. A missing game or disease counts as none.
		customPopName = !string.IsNullOrEmpty(CGameManager.game?.GetMyDisease()?.scenExtraPopName);
		StringBuilder stringBuilder = null;
		if (customPopName)
		{
			stringBuilder = new StringBuilder();
		}
		foreach (KeyValuePair<Population.Demographic, ulong> total in Population.Totals)
		{
			string key = total.Key.ToString().ToLower();
			// Each demographic becomes a lowercase key holding a grouped number, such as 1234567
			// shown as 1,234,567 under a comma-grouping culture.
			Variables[key] = $"{total.Value:#,##0}";
			if (customPopName)
			{
				string text = total.Key.ToString();
				// The Zombie row uses the scenario's population name as its localisation tag, and
				// the other rows use the enum name.
				if (total.Key == Population.Demographic.Zombie)
				{
					text = CGameManager.game.GetMyDisease().scenExtraPopName;
				}
				stringBuilder.Append(CLocalisationManager.GetText(text)).Append(" ").Append(Variables[key])
					.AppendLine();
			}
		}
		if (customPopName)
		{
			localised = stringBuilder.ToString();
		}
		return true;
	}

	public override string Text
	{
		get
		{
			if (isCrystal)
			{
				// The crystal path skips Refresh, so Population must be set. It shows the
				// Crystalized share with two decimals.
				return CLocalisationManager.GetText("Xeno-forming") + ": " + Population.AbbreviatedPercentages(2)[Population.Demographic.Crystalized] + "%";
			}
			// Refresh runs first so customPopName is current. base.Text then calls Refresh again
			// on the normal path.
			Refresh();
			if (customPopName)
			{
				return localised;
			}
			return base.Text;
		}
	}
}
/// <summary>
/// Adds nothing, so all its behaviour comes from TooltipObject.
/// </summary>
public class TooltipPopulationBarObject : TooltipObject
{
}

/// <summary>
/// Tech hex tooltip. Its wording depends on evolve state, and its variables carry the name, cost
/// and refund text.
/// </summary>
public class TooltipTechHexObject : TooltipBase
{
	public TechHex hex;

	public string evolvedTag = "IG_MouseOver_Help_TechHex_Evolved";

	public string evolvedFinalTag = "IG_MouseOver_Help_TechHex_Evolved_Final";

	public string unevolvedTag = "IG_MouseOver_Help_TechHex_Unevolved";

	public string refundTag = "IG_MouseOver_Help_TechHex_Refund";

	/// <summary>
	/// Recomputed on every read and null without a technology. Evolved technologies show the
	/// de-evolve cost, others the evolve cost. A negative cost such as -3 shows "3" plus the
	/// localised refund prefix.
	/// </summary>
	public override Dictionary<string, string> Variables
	{
		get
		{
			if (hex.technology == null)
			{
				return null;
			}
			Disease localPlayerDisease = CInterfaceManager.instance.localPlayerDisease;
			int num = (localPlayerDisease.techEvolved.Contains(hex.technology.id.ToLowerInvariant()) ? localPlayerDisease.GetDeEvolveCost(hex.technology) : localPlayerDisease.GetEvolveCost(hex.technology));
			string text = Localised(refundTag) + " ";
			return new Dictionary<string, string>
			{
				{
					"tech",
					Localised(hex.technology.name)
				},
				{
					"name",
					Localised(hex.technology.name)
				},
				{
					"cost",
					Mathf.Abs(num).ToString()
				},
				{
					"refund",
					(num >= 0) ? "" : text
				}
			};
		}
	}

	/// <summary>
	/// Hides the tooltip when there is no technology or it cannot be evolved. Evolved technologies
	/// show evolvedTag if they can be de-evolved and evolvedFinalTag if not, and unevolved ones
	/// show unevolvedTag.
	/// </summary>
	public override bool Refresh()
	{
		if (hex.technology == null)
		{
			return false;
		}
		Disease localPlayerDisease = CInterfaceManager.instance.localPlayerDisease;
		bool flag = localPlayerDisease.techEvolved.Contains(hex.technology.id.ToLowerInvariant());
		if (!localPlayerDisease.CanEvolve(hex.technology))
		{
			return false;
		}
		if (flag)
		{
			LocalisationTag = (localPlayerDisease.CanDeEvolve(hex.technology) ? evolvedTag : evolvedFinalTag);
		}
		else
		{
			LocalisationTag = unevolvedTag;
		}
		return true;
	}
}
