/*
 * Binds one active ability to an NGUI button and keeps the button's enabled state in step with the
 * game. SetAbility copies the ability's graphics, shortcut text and cooldown length onto the
 * button. Refresh recomputes whether the button is usable from the local player's evo points and
 * the ability's remaining uses. DoAbility refreshes and, when cooldownTime is positive, disables
 * the button, shows the cooldown widget and starts a coroutine that hides it and refreshes again
 * after that many seconds. SetAbility must run before Refresh or DoAbility, because Refresh reads
 * ability and abilityType.
 */
using System.Collections;

using UnityEngine;

public class AbilityButton : MonoBehaviour
{
    #region members
    public UILabel shortcutKey;

    public UIImageButton button;

    public UISprite icon;
    public UITexture customIcon;
    public Cooldown cooldown;
    public UISprite keyBackground;

    public UILabel cost;
    public GameObject highlight;

    public GameObject chargesContainer;
    public UILabel charges;

    public float cooldownTime;

    [HideInInspector]
    public ActiveAbility ability;
    [HideInInspector]
    public EAbilityType abilityType;

    private Material customIconMaterialCopy;
    #endregion

    void Awake()
    {
        // Kept hidden until DoAbility starts a cooldown or Refresh finds a limited ability with no
        // uses left.
        cooldown.gameObject.SetActive(false);
    }

    public void SetAbility(EAbilityType type, ActiveAbility aa, float cooldownSeconds = 0, string key = "")
    {
        // The accessibility manager is told about the registration before any field of this button
        // is assigned.
        Accessibility.AccessibilityMgr.OnAbilityRegistered(this, (int)type, aa, cooldownSeconds, key);

        ability = aa;
        abilityType = type;

        cooldownTime = cooldownSeconds;

        shortcutKey.text = key;

        // Refresh reads ability and abilityType, so it has to come after the two assignments
        // above.
        Refresh();

        if (aa.customGraphic != null)
        {
            NGUITools.SetActive(customIcon.gameObject, true);
            NGUITools.SetActive(icon.gameObject, false);

            // The material is copied only on the first call and reused afterwards, so setting
            // _MaskInvert changes this button's texture and not every widget sharing the original
            // material.
            if (!customIconMaterialCopy)
            {
                customIconMaterialCopy = new Material(customIcon.material);
                customIcon.material = customIconMaterialCopy;
            }

            customIcon.mainTexture = aa.customGraphic;

            customIcon.material.SetFloat("_MaskInvert", 0);
        }
        else
        {
            NGUITools.SetActive(customIcon.gameObject, false);
            NGUITools.SetActive(icon.gameObject, true);

            icon.spriteName = aa.aaGraphicPc;
        }

        button.normalSprite = aa.aaNormalPc;
        button.hoverSprite = aa.aaHoverPc;
        button.pressedSprite = aa.aaClickedPc;
        button.disabledSprite = aa.aaDisabledPc;

        keyBackground.spriteName = aa.aaKeyPc;

        if (chargesContainer != null)
        {
            // An aaLimited value of 1 marks an ability with a finite number of uses; any other
            // value hides the charge counter.
            if (aa.aaLimited == 1)
            {
                chargesContainer.gameObject.SetActive(true);
                charges.text = aa.aaLimitedUsesAvailable.ToString();
            }
            else
            {
                chargesContainer.gameObject.SetActive(false);
                charges.text = "";
            }
        }

        highlight.SetActive(false);
    }

    /// <summary>
    /// Refreshes first. If there is a cooldown, the button is disabled for cooldownTime seconds.
    /// When the cooldown ends the button is refreshed again against cost and charges.
    /// </summary>
    public void DoAbility()
    {
        Refresh();

        // A zero or negative cooldownTime, the default from SetAbility, leaves the button as
        // Refresh set it.
        if (cooldownTime > 0)
        {
            button.isEnabled = false;

            cooldown.SetCooldownTime(cooldownTime);
            cooldown.gameObject.SetActive(true);

            StartCoroutine(ReactivateAbility());
        }
    }

    /// <summary>
    /// Sets the enabled state directly; the next Refresh recomputes it from cost and charges.
    /// </summary>
    public void IsActive(bool state)
    {
        button.isEnabled = state;
    }

    IEnumerator ReactivateAbility()
    {
        // WaitForSeconds counts time scaled by Time.timeScale, using the cooldownTime value
        // current when the coroutine resumes.
        yield return new WaitForSeconds(cooldownTime);

        cooldown.gameObject.SetActive(false);
        // Refresh re-enables the button only if cost and charges still allow it.
        Refresh();
    }

    public void Refresh()
    {
        if (cost != null)
        {
            cost.text = CGameManager.GetActiveAbilityCost(abilityType, CGameManager.localPlayerInfo.disease).ToString();
        }

        // Example: with 5 evo points and a cost of 7 this is false and the button stays disabled.
        bool costEnabled = CGameManager.localPlayerInfo.disease.evoPoints >= CGameManager.GetActiveAbilityCost(abilityType, CGameManager.localPlayerInfo.disease);

        bool stockEnabled = true;

        // The zombie summon ability counts as affordable whenever any country has hasZombieSummon,
        // whatever the evo points.
        if (abilityType == EAbilityType.zombie_summon_aa)
        {
            if (World.instance.countries.Exists((a) => a.hasZombieSummon))
            {
                costEnabled = true;
            }
        }

        if (ability.aaLimited == 1)
        {
            if (ability.aaLimitedUsesAvailable < 1)
            {
                stockEnabled = false;
            }

            if (chargesContainer != null)
            {
                chargesContainer.gameObject.SetActive(true);
                charges.text = ability.aaLimitedUsesAvailable.ToString();
            }

            // For limited abilities the cooldown widget is also used as an out-of-charges overlay,
            // shown whenever fewer than one use remains.
            cooldown.gameObject.SetActive(!stockEnabled);
        }
        else if (chargesContainer != null)
        {
            chargesContainer.gameObject.SetActive(false);
        }

        // The button is enabled only when both the cost check and the charge check pass.
        button.isEnabled = costEnabled && stockEnabled;
    }
}
