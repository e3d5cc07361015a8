/*
 * Plain data holder pairing a bonus icon type with a country and a position.
 */
using UnityEngine;

public class ForcedBubble {
	public BonusIcon.EBonusIconType type;
	public Country country;
	public Vector3 position;
}
