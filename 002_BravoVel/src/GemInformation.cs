/*
 * Fills one help-list entry from a GemAbility. SetGem keeps the gem, sets the icon and the
 * localised name and description, then calls UpdateCost, which can also be called again later to
 * refresh only the cost.
 */
using UnityEngine;

/// <summary>One entry of the gems help list: the gem's name, description and cost.</summary>
public class GemInformation : MonoBehaviour
{
    public UISprite icon;
    public UILabel title;
    public UILabel description;
    public UILabel cost;

    private GemAbility gem;

    public void SetGem(GemAbility g)
    {
        gem = g;
        if (icon != null)
        {
            icon.spriteName = g.graphic;
        }
        title.text = CLocalisationManager.GetText(g.name);
        description.text = CLocalisationManager.GetText(g.description);
        UpdateCost();
    }

    public void UpdateCost()
    {
        // Until SetGem has run, gem is null and the cost label is left as it is.
        if (cost != null && gem != null)
        {
            cost.text = gem.cost.ToString();
        }
    }
}
