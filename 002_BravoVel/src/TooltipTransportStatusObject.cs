/*
 * Sets a tooltip's localisation tag from its border type and from whether the closed icon is
 * active.
 */
using UnityEngine;

/// <summary>
/// Tracker for that customises the actual content of a tooltip#
/// </summary>
public class TooltipTransportStatusObject : TooltipBase 
{
    [Tooltip("The naming scheme of the localisation tags for these tooltips, " +
            "where {0} will be replaced with border type and " +
            "{1} will be replaced with open/closed.")]
    public string localisationTagFormat;
    public enum BorderType 
    {
        Land,
        Sea,
        Air
    }
    public BorderType type;
    public enum BorderState
    {
        Open,
        Closed
    }
    public GameObject closedIcon;

    public override bool Refresh()
    {
        BorderState state = closedIcon.activeSelf ? BorderState.Closed : BorderState.Open;
        // Enum names fill the format, so with the format border_{0}_{1}, type Sea and an active
        // icon, the tag is border_Sea_Closed.
        LocalisationTag = string.Format(localisationTagFormat, type.ToString(), state.ToString());
        return true;
    }
}
