using UnityEngine;

/// <summary>
/// A bubble on the world map for a BonusIcon. Clicking it pops it: a start-country bubble confirms
/// the country, any other bubble is claimed through the World. Bubbles that may hide themselves
/// disappear after autoHideTime of game time.
/// </summary>
public class BonusObject : MonoBehaviour
{
    /// <summary>Game time a bubble stays before it hides itself.</summary>
    public float autoHideTime = 8f;

    [HideInInspector]
    public BonusIcon.EBonusIconType type;
    [HideInInspector]
    public Disease disease;
    [HideInInspector]
    public BonusIcon bonusIcon;
    [HideInInspector]
    public CountryView countryView;

    private bool clickable = true;
    private float age;

    /// <summary>A new bubble object of this type for this disease (null for start bubbles).</summary>
    public static BonusObject CreateBonus(BonusIcon.EBonusIconType type, Disease disease)
    {
        BonusObject bonus = new GameObject("Bonus " + type).AddComponent<BonusObject>();
        bonus.type = type;
        bonus.disease = disease;
        return bonus;
    }

    public void Initialise(BonusIcon icon, CountryView view, Vector3 position)
    {
        bonusIcon = icon;
        countryView = view;
        if (view != null)
        {
            transform.parent = view.transform;
        }
        transform.position = position;
        clickable = true;
        age = 0f;
        gameObject.SetActive(true);
    }

    public void SetUnclickable(bool unclickable)
    {
        clickable = !unclickable;
    }

    private void OnMouseDown() => OnClick();

    private void OnClick()
    {
        if (!clickable || bonusIcon == null)
        {
            return;
        }
        switch (type)
        {
            case BonusIcon.EBonusIconType.COUNTRY_SELECT:
                if (CCountrySelect.instance != null)
                {
                    CCountrySelect.instance.CountrySelected(countryView, transform.position);
                }
                break;
            case BonusIcon.EBonusIconType.COUNTRY_SELECT_P2_INTENTION:
            case BonusIcon.EBonusIconType.COUNTRY_SELECT_P2_SELECTED:
                break;
            default:
                if (World.instance != null && CInterfaceManager.instance != null
                    && World.instance.ClickBonusIcon(bonusIcon, CInterfaceManager.instance.localPlayerDisease))
                {
                    Destroy(gameObject);
                }
                break;
        }
    }

    private void Update()
    {
        if (bonusIcon == null || bonusIcon.disableAutoHide || !CGameManager.game)
        {
            return;
        }
        age += CGameManager.game.DeltaGameTime;
        if (age >= autoHideTime)
        {
            if (World.instance != null && bonusIcon.disease != null)
            {
                World.instance.HideBonusIcon(bonusIcon);
            }
            Destroy(gameObject);
        }
    }
}
