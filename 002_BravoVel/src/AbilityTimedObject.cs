/*
 * Counts its timer down by game time, then fires the animator's Death trigger and reports
 * OnTimerFinish 1.5 seconds later; CleanUp cancels that pending report.
 */
using System.Collections;
using UnityEngine;

public class AbilityTimedObject : TimedObject
{
	public Animator anim;

	protected override void Update()
	{
		if (timer > 0f && CGameManager.game != null)
		{
			timer -= CGameManager.game.DeltaGameTime;
			if (timer <= 0f)
			{
				StartCoroutine(CoFinish());
			}
		}
	}

	protected IEnumerator CoFinish()
	{
		anim.SetTrigger("Death");
		// Unity's scaled time is used here, not DeltaGameTime.
		yield return new WaitForSeconds(1.5f);
		if (OnTimerFinish != null)
		{
			OnTimerFinish(this);
		}
	}

	public override void CleanUp()
	{
		StopAllCoroutines();
	}
}
