using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stacked population bar. Segment i shows the i-th demographic of the order; the segments are
/// layered, so each one is filled to the running total of the shares up to it (the first segment
/// sits on top). Without an order the population's own demographics are used.
/// </summary>
public class HudBarObject : MonoBehaviour
{
    /// <summary>Smallest share drawn for a demographic that is present, so a sliver stays visible.</summary>
    public float minimumShare = 0.01f;

    public UISprite[] segments = new UISprite[0];

    private Population.Demographic[] order;
    private Population population;

    public Population Population
    {
        get { return population; }
        set
        {
            population = value;
            Refresh();
        }
    }

    public void SetOrder(Population.Demographic[] demographics)
    {
        order = demographics;
        Refresh();
    }

    /// <summary>Sprite names for the segments, in segment order.</summary>
    public void SetSprites(params string[] spriteNames)
    {
        for (int i = 0; i < segments.Length && i < spriteNames.Length; i++)
        {
            if (segments[i] != null)
            {
                segments[i].spriteName = spriteNames[i];
            }
        }
    }

    private void Refresh()
    {
        if (population == null)
        {
            return;
        }
        Dictionary<Population.Demographic, float> shares = population.FudgedPercentages(minimumShare);
        IList<Population.Demographic> demographics = order ?? (IList<Population.Demographic>)new List<Population.Demographic>(shares.Keys);

        float total = 0f;
        for (int i = 0; i < segments.Length; i++)
        {
            float share = 0f;
            if (i < demographics.Count)
            {
                shares.TryGetValue(demographics[i], out share);
            }
            total += share;
            if (segments[i] != null)
            {
                segments[i].fillAmount = total;
                segments[i].gameObject.SetActive(i < demographics.Count);
            }
        }
    }
}
