/*
 * Picks a translation tag for a label from the current game type. Awake expands each context's bit
 * field into a map from game type to tag. OnEnable sets that tag as the initial text, upper-cases
 * it if a UILabelAutoupper is present, then runs the base enable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AutotranslateContext
{
    public IGame.GameType gameTypeMask;
    public string tag;
    /// <summary>
    /// Bit n of binary selects the game type whose numeric value is n, so 5 selects types 0 and 2.
    /// </summary>
    public int binary;
}

public class UILabelAutotranslateContext : UILabelAutotranslate
{
    public List<AutotranslateContext> contexts;
    private IGame.GameType currentGameType;
    private Dictionary<IGame.GameType, string> contextMappings;

    // AutoUpper
    private UILabelAutoupper autoUpper;

    protected override void Awake()
    {
        base.Awake();

        contextMappings = new Dictionary<IGame.GameType, string>();
        foreach(AutotranslateContext c in contexts)
        {
            foreach(IGame.GameType gameType in System.Enum.GetValues(typeof(IGame.GameType)))
            {
                int binary = c.binary;
                int bmask = (int)Mathf.Pow(2, (int)gameType);
                if((binary & bmask) > 0)
                {
                    // Dictionary.Add throws if two contexts set the bit for the same game type.
                    contextMappings.Add(gameType, c.tag);
                }
            }
        }
    }

    protected override void OnEnable()
    {
        autoUpper = this.gameObject.GetComponent<UILabelAutoupper>();

        currentGameType = CGameManager.gameType;
        // Game types with no matching context keep the label's own tag.
        if (contextMappings.ContainsKey(currentGameType))
        {
            SetInitialText(contextMappings[currentGameType], true);
        }

        if (autoUpper)
        {
            autoUpper.AutoUpper();
        }

        // run parent onenable last so we can override the tag with our context on initial set
        base.OnEnable();
    }
}
