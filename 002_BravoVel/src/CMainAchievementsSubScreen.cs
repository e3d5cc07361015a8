/*
 * Lists the active achievements, filtered by the complete and incomplete toggles. Rows are pooled
 * objects cloned from a template under a table. ShowAchievements runs on enable and on every
 * toggle change. The tab handlers swap the two toggles when the quit action arrives and then
 * rebuild the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CMainAchievementsSubScreen : CMainSubScreen 
{
	[Header("Toggles")]
	public UIToggle		toggleComplete = null;
	public UIToggle		toggleIncomplete = null;

	[Header("AchievementsObjects")]
	public CAchievementObject	achievementTemplate = null;
	public UITable				achievementTable = null;
	public UIScrollBar			scrollBar = null;

	/// <summary>
	/// The pool only grows when a pass needs more rows than it holds. Surplus rows are hidden,
	/// never removed.
	/// </summary>
	List<CAchievementObject>	achievementObjects = new List<CAchievementObject>();

	IPlayerInfo player;

	public override void Initialise()
	{
		base.Initialise();

		EventDelegate.Set(toggleComplete.onChange, ShowAchievements);
		EventDelegate.Set(toggleIncomplete.onChange, ShowAchievements);
	}

	CAchievementObject CreateAchievementObject()
	{
		return NGUITools.AddChild(achievementTable.gameObject, achievementTemplate.gameObject).GetComponent<CAchievementObject>();
	}

	void OnEnable()
	{
		ShowAchievements();
	}

	void TabLeft(CActionManager.ActionType actionType)
	{
		if(actionType != CActionManager.ActionType.EAcQuit)
			return;

		if(toggleComplete.value)
		{
			toggleComplete.value = false;
			toggleIncomplete.value = true;
		}
		else
		{
			toggleComplete.value = true;
			toggleIncomplete.value = false;
		}
		// Clears UIToggle.current after the toggle values were set from code, before the list is
		// rebuilt.
		UIToggle.current = null;
		ShowAchievements();
	}

	void TabRight(CActionManager.ActionType actionType)
	{
		if(actionType != CActionManager.ActionType.EAcQuit)
			return;
		if(toggleComplete.value)
		{
			toggleComplete.value = false;
			toggleIncomplete.value = true;
		}
		else
		{
			toggleComplete.value = true;
			toggleIncomplete.value = false;
		}
		UIToggle.current = null;
		ShowAchievements();
	}

	public void ShowAchievements()
	{
		// The local player's info is fetched on the first call and reused by every later call.
		player = player ?? CNetworkManager.network.LocalPlayerInfo;
		Array arr = Enum.GetValues(typeof(EAchievement));
		int index = 0;
		bool complete = toggleComplete.value;
		bool highlight = false;
		for(int i = 0; i < arr.Length; i++)
		{
			EAchievement ach = (EAchievement)arr.GetValue(i);
			if (CGameManager.IsAchievementActive(ach))
			{
				// A row is shown when the earned state matches the selected tab. For example, the
				// complete tab shows only achievements GetAchievement reports as earned.
				if((complete && player.GetAchievement(ach))||(!complete && !player.GetAchievement(ach)))
				{
					CAchievementObject obj = null;
					if(index < achievementObjects.Count)
						obj = achievementObjects[index];
					else
					{
						obj = CreateAchievementObject();
						achievementObjects.Add(obj);
					}
					obj.highlight.SetActive(highlight);
					obj.Setup(ach, complete);

					index++;
					// Rows alternate the highlight: the first is off, the second on, the third
					// off, and so on.
					highlight = !highlight;
				}
			}
		}

		// Rows past this pass's count stay in the pool but are deactivated.
		for(int i = index; i < achievementObjects.Count; i++)
			achievementObjects[i].gameObject.SetActive(false);

		// The refresh is given a callback that sets the scroll bar to 0.
		achievementTable.ForceRefresh(()=> scrollBar.value = 0);
	}
}
