/*
 * Tooltip whose localisation tag comes from a serialised field.
 */
using UnityEngine;

public class TooltipObject : TooltipBase
{
	public string localisationTag;

	public override string LocalisationTag
	{
		get
		{
			return localisationTag;
		}
		set
		{
			localisationTag = value;
		}
	}
}
