using UnityEngine;

/// <summary>One entry of the abilities help list: icon, name, description and current cost.</summary>
public class AbilityInformation : MonoBehaviour
{
    public UISprite icon;
    public UILabel title;
    public UILabel description;
    public UILabel cost;

    private EAbilityType abilityType;

    public void SetAbility(EAbilityType type, ActiveAbility aa)
    {
        abilityType = type;
        icon.spriteName = aa.aaGraphicPc;
        title.text = CLocalisationManager.GetText(aa.aaTitle);
        description.text = CLocalisationManager.GetText(string.IsNullOrEmpty(aa.aaDescriptionPc) ? aa.aaDescription : aa.aaDescriptionPc);
        UpdateCost();
    }

    /// <summary>Costs change during a game, so the shown cost is read again on each opening.</summary>
    public void UpdateCost()
    {
        if (cost != null && CGameManager.localPlayerInfo != null)
        {
            cost.text = CGameManager.GetActiveAbilityCost(abilityType, CGameManager.localPlayerInfo.disease).ToString();
        }
    }
}
