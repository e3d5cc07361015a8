/*
 * Counts a timer down in game time and invokes the finish callback on the frame it reaches zero,
 * doing nothing when there is no game or the game has ended.
 */
using UnityEngine;
using System;

public class TimedObject : ScaleObject 
{
	[HideInInspector]
	public float timer;

	public Action<TimedObject> OnTimerFinish;
	[System.NonSerialized]
	public CountryView countryView;
	[System.NonSerialized]
	public EAbilityType abiltyType;

	/// <summary>
	/// Replaces any earlier callback; passing null lets expiry go unreported.
	/// </summary>
	public void SetTime(float time, Action<TimedObject> finishCallback = null) {
		timer = time;
		OnTimerFinish = finishCallback;
	}

	protected virtual void Update () {
		if (CGameManager.game == null || CGameManager.game.CurrentGameState == IGame.GameState.EndGame) {
			return;
		}

		if (timer > 0 && CGameManager.game != null) {
			timer -= CGameManager.game.DeltaGameTime;
			// Once timer is at or below zero the outer check fails, so the callback stays silent
			// until SetTime is called again.
			if (timer <= 0) {
				if (OnTimerFinish != null) {
					OnTimerFinish (this);
				}
			}
		}
    }	

	public virtual void CleanUp() {
		
	}
}
