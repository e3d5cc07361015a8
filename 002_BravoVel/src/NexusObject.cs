/*
 * Shows a country's nexus marker for a disease and drives its animations from its status.
 * Initialise attaches the marker to the country view, sizes it to the current camera zoom and
 * leaves it Hidden, optionally playing the show animation. SetFound and DestroyNexus later change
 * the status and trigger the matching animations.
 */
using UnityEngine;
using System.Collections;

public class NexusObject : ScaleObject {
	[HideInInspector]
	public CountryView countryView;
	[HideInInspector]
	public Country country;
	[HideInInspector]
	public Disease localDisease;
	[HideInInspector]
	public Disease disease;	// Owner of the nexus.

	[HideInInspector]
	public NexusStatus nexusStatus;

	public Animator animator;

	public void Initialise(Disease d, CountryView parent, bool isShow) {
		countryView = parent;
		country = countryView.GetCountry();
		SetScaleFactor(Camera_Zoom.instance.currentZoomFactor);

		localDisease = CGameManager.localPlayerInfo.disease;
		disease = d;
		countryView.AttachNexus(this);

		nexusStatus = NexusStatus.Hidden;

		if(isShow) {
			animator.SetTrigger("show");
		}
	}

	public void SetFound() {
		nexusStatus = NexusStatus.Found;
		
		// The owner, or anyone watching a replay, sees the death animation on discovery; other
		// players see the marker revealed.
		if(localDisease == disease || CGameManager.game.IsReplayActive) {	// If the local player controls this nexus OR we are in a replay.
			animator.SetTrigger("death");
		}else{
			animator.SetTrigger("show");
		}
	}

	public void DestroyNexus(float delay = 0.0f) {
		nexusStatus = NexusStatus.Destroyed;
		// The status changes at once; only the death animation waits for the delay.
		StartCoroutine(CoDestroyNexus(delay));
	}

	private IEnumerator CoDestroyNexus(float delay) {
		yield return new WaitForSeconds(delay);
		animator.SetTrigger("death");
	}

	public override void SetScaleFactor(float factor)
	{
		// Linear blend from min to max by zoom factor: min 0.5, max 1.5 and factor 0.5 give 1.0.
		float scale = min + factor * (max-min);
		Vector3 scaleVec = new Vector3(scale, scale, scale);
		transform.localScale = scaleVec;
	}

	public void Cleanup() {
		CInterfaceManager.instance.RemoveScaleObject(this);
	}
}
