/*
 * Fills one achievement row with its localised title and description. The icon is the enum
 * member's name when the achievement is complete, otherwise lockedSprite. The row is then
 * activated.
 */
using UnityEngine;

public class CAchievementObject : MonoBehaviour 
{
	public UISprite		icon = null;
	public UILabel		title = null;
	public UILabel		description = null;
	public GameObject	highlight = null;
	public string		lockedSprite = null;

	public void Setup(EAchievement ach, bool complete)
	{
		title.SetText(CLocalisationManager.GetText(CGameManager.GetAchievementTitle(ach)));
		description.SetText(CLocalisationManager.GetText(CGameManager.GetAchievementDescription(ach)));
		if (complete)
			icon.spriteName = ach.ToString();
		else
			icon.spriteName = lockedSprite;

		gameObject.SetActive(true);
	}
}
