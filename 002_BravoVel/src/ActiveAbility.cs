using UnityEngine;
// This class contains details about the abilities that a player can activate
// during the game window.

[System.Serializable]	// Makes the class visable in the inspector
public class ActiveAbility
{
    public string aaTitle;			// Ability's name
    public string aaDescription;		// Brief ability's description
    public int aaCost;			// Action Point cost for this ability
    public string aaGraphic;

    public string aaGraphicPc;
    public string aaDescriptionPc;
    public string aaNormalPc;
    public string aaHoverPc;
    public string aaClickedPc;
    public string aaDisabledPc;
    public string aaKeyPc;

    /// <summary>
    /// Nothing here keeps aaLimitedUsesAvailable within aaLimitedMaxCount or advances the turn
    /// counters, so callers must keep them consistent.
    /// </summary>
    public int aaLimited;				// Used if we're limiting usability
    public int aaLimitedUsesAvailable;	// How many are available right now to be used
    public int aaLimitedMaxCount; 			// Max number that can ever appear
    public int aaLimitedInterval;	    // How many turns between possible increases in numbers
    public int aaLimitedLastIncrease; 		// The turn number last increase was possible
    public int aaLimitedTurnsUntilIncrease;  // How many turns before the next increase is possible
    /// <summary>
    /// An int flag like aaLimited, with no range enforced here.
    /// </summary>
    public int aaIsFree;				// Does this ability take any AP from the player
    public Texture2D customGraphic;
}
