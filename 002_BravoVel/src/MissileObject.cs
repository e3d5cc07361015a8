/*
 * Flies a pooled vehicle model along a straight line between two country positions, bowed into an
 * arc, growing at takeoff and shrinking at landing. Initialise or InitialiseTargeted picks the two
 * endpoints. SetupMissile then sets size, speed, colours, heading and trail, and runs one Update
 * straight away. Each frame, Update advances a 0-to-1 progress value by game time. On the frame
 * after progress reaches 1, it reports arrival, adds a nuke strike if needed, and calls Recycle,
 * which hides the visuals and finishes recycling two seconds later.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissileObject : VehicleObject
{
	public GameObject rotationObject;
	public MeshRenderer[] meshRenderers;
	public ParticleSystem[] particleSystems;
	Vector3? targetPosition = null;
	public GameObject shadow = null;

	static float mfRadTofDeg = 180.0f / Mathf.PI;
	float mfRotation;
	/// <summary>
	/// Distance along the route over which the model grows at the start and shrinks at the end, in
	/// the same units as mfDistance.
	/// </summary>
	static float mfArcLength = 0.6f;
	float mfArcScale, mfArcFinish, mfArcHeight;
	float baseScale = 1.0f;
	/// <summary>
	/// Makes the full mid-flight scale be applied once rather than every frame; SetupMissile resets
	/// it.
	/// </summary>
	bool hasSetMax = false;
	static float scaleCureVehicle = 1.2f, scaleNeuraxVehicle = 1.5f;
	static float scaleFortVehicle = 1.0f;
	static float scaleMiniFortVehicle = 0.6f;
	static float scaleApeLabVehicle = 1.2f;
	static float speedModifier = 142f;
	static float speedNormal = 142f;
	static float speedCureVehicle = 60f;
	static float speedNeuraxVehicle = 60f;
	static float speedFortVehicle = 35f;
	static float speedApeLabVehicle = 35f;
	

	private Disease sender;

	public override void Initialise(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
	{
		base.Initialise(vehicle, source, destination, color, colorRef);

		Vector3 zOffset = new Vector3(0, 0, -0.2f);
		// Launches from the country's airport when it has one, otherwise from the country's own
		// position; the same z offset is added to both ends.
		mStartPos = ((source.mpAirport == null)? source.transform.position : source.mpAirport.transform.position) + zOffset;
		mTargetPos = ((destination.mpAirport == null)? destination.transform.position : destination.mpAirport.transform.position) + zOffset;
		// Pushes the end point 0.03 further along the direction of travel, past the destination.
		mTargetPos += (Vector3.Normalize(mTargetPos - mStartPos)) * 0.03f;

		SetupMissile(vehicle, source, destination, color, colorRef);
	}

	public override void InitialiseTargeted(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef, Vector3? startPos = null, Vector3? endPos = null)
	{
		base.InitialiseTargeted(vehicle, source, destination, color, colorRef, startPos, endPos);

		Vector3 zOffset = new Vector3(0, 0, -0.2f);
		
		// An explicit position replaces the airport or country lookup, separately for each end.
		if(startPos != null) {
			mStartPos = (Vector3)startPos + zOffset;
		}else{
			mStartPos = ((source.mpAirport == null)? source.transform.position : source.mpAirport.transform.position) + zOffset;
		}

		if(endPos != null) {
			mTargetPos = (Vector3)endPos + zOffset;
		}else{
			mTargetPos = ((destination.mpAirport == null)? destination.transform.position : destination.mpAirport.transform.position) + zOffset;
		}

		mTargetPos += (Vector3.Normalize(mTargetPos - mStartPos)) * 0.03f;

		SetupMissile(vehicle, source, destination, color, colorRef);
	}

	private void SetupMissile(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef) {
		name = VehicleNameGenerator.Plane.Generate();

		enabled = true;
		mfFactor = 0.0f;

		shadow.SetActive(true);

		// The sub-type picks model size and base speed; any other sub-type gets a random size
		// between 0.8 and 1.0 and the normal speed.
		switch(meSType) {
			case Vehicle.EVehicleSubType.Cure:		baseScale = scaleCureVehicle;	speedModifier = speedCureVehicle;		break;
			case Vehicle.EVehicleSubType.Fort:		baseScale = scaleFortVehicle;	speedModifier = speedFortVehicle;		break;
			case Vehicle.EVehicleSubType.MiniFort:
			case Vehicle.EVehicleSubType.FortEscapees: baseScale = scaleMiniFortVehicle;	speedModifier = speedFortVehicle;		break;
			case Vehicle.EVehicleSubType.ApeLabPlane:	baseScale = scaleApeLabVehicle;	speedModifier = speedApeLabVehicle;		break;
			case Vehicle.EVehicleSubType.Neurax:	baseScale = scaleNeuraxVehicle;	speedModifier = speedNeuraxVehicle;		break;
			default:								baseScale = UnityEngine.Random.Range(0.8f, 1.0f);	speedModifier = speedNormal;						break;
		}

		for(int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers[i].material.SetColor("_Color", color);
			meshRenderers[i].material.SetColor("_SpecColor", colorRef);
		}

		for(int i = 0; i < particleSystems.Length; i++) {
			particleSystems[i].Clear();
			particleSystems[i].enableEmission = true;
			// Particles take the disease colour but keep each system's own start alpha.
			Color tc = diseaseColor;
			tc.a = particleSystems[i].startColor.a;
			particleSystems[i].startColor = tc;
		}

		mfDistance = Vector3.Distance(mStartPos, mTargetPos);
		mfArcFinish = (mfDistance - mfArcLength);
		// Speed is divided by distance plus 5, so flight time grows more slowly than distance: a
		// distance of 5 divides by 10 and a distance of 15 by 20, so the longer flight takes 2x as
		// long, not 3x.
		mfFactorSpeed = (CUtils.FloatRand(0.9f, 1.1f) * speedModifier * World.instance.gameSpeedModifier * BASE_SPEED_MULTIPLIER);
		mfFactorSpeed /= mfDistance + 5.0f;
		
		// Arc height is a tenth of the distance, held between 0.05 and 0.7: a distance of 3 gives
		// 0.3, and a distance of 10 is capped at 0.7.
		mfArcHeight = Mathf.Clamp(mfDistance * 0.1f, 0.05f, 0.7f);
		
		// Peak scale is distance/3, held between 0.65 and 1.0: routes of 3 or more reach full
		// size, and a route of 1.5 stays at 0.65.
		mfArcScale = Mathf.Clamp(mfDistance / 3.0f, 0.65f, 1.0f);
		hasSetMax = false;
		
		Vector3 distDiff = mTargetPos - mStartPos;
		// Heading in degrees minus 90: a target straight up (dx 0, dy positive) gives an atan2 of
		// 90, so a rotation of 0.
		mfRotation = Mathf.Atan2(distDiff.y, distDiff.x) * mfRadTofDeg - 90.0f;
		transform.localEulerAngles = new Vector3(0, 0, mfRotation);

		transform.position = mStartPos;
		
		InitialiseDiseaseTrail();
		
		// Non-meteor models start almost invisible and grow during Update; meteors keep their
		// scale.
		if(mpVehicle.type != Vehicle.EVehicleType.Meteor) {
			rotationObject.transform.localScale = Vector3.one * 0.001f;
		}
		
		for(int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers[i].enabled = true;
		}

		gameObject.SetActive(true);

		sender = vehicle.actingDisease;
		// Running Update at once places and scales the model before the first rendered frame.
		Update ();
	}

	private void Update()
	{
		if(!CGameManager.game) return;

		if(CGameManager.game.CurrentGameState == IGame.GameState.EndGame) {
			return;	// Don't update the plane if the game has ended
		}

		for(int i = 0; i < particleSystems.Length; i++) {
			particleSystems[i].playbackSpeed = CGameManager.game.ActualSpeed;
		}
		// The Xeno start meteor moves on real frame time, and the check below keeps it moving even
		// when game speed is zero.
		float deltaTimeToUse = CGameManager.game.DeltaGameTime;
		if(mpVehicle.subType == Vehicle.EVehicleSubType.Xeno_Start_Meteor) {
			deltaTimeToUse = Time.deltaTime;
		}

		if( CGameManager.game.ActualSpeed != 0 ||
		    mpVehicle.subType == Vehicle.EVehicleSubType.Xeno_Start_Meteor ) {
			// Arrival is handled on the frame after progress reaches 1, so the final position is
			// drawn first.
			if(arrived) {
				if(!CGameManager.game.IsReplayActive) {
					// Only the server or an AI game creates the nuke strike, never during a
					// replay; the strike is credited to the player whose disease launched the
					// missile.
					if(CNetworkManager.network.IsServer || CGameManager.IsAIGame) {
						if(meSType == Vehicle.EVehicleSubType.Nuke) {
							CGameManager.game.CreateNukeStrike( destination.id, mTargetPos, CNetworkManager.network.PlayerInfos.Find( delegate(IPlayerInfo p){ return (p.disease == sender); } ) );
						}
					}
				}

				arrived = false;
		
				CGameManager.game.VehicleArrived( mpVehicle, mTargetPos );
				Recycle();
			}else{
				Vector3 temp = transform.position;
				temp.z = -0.15f;
				shadow.transform.position = temp;

				float updateFactor = mfFactorSpeed * deltaTimeToUse;
				mfFactor += updateFactor;

				// Clamping progress makes the model end exactly at mTargetPos.
				if(mfFactor >= 1.0f) {
					mfFactor = 1.0f;
					arrived = true;
				}
			
				float dist = mfFactor * mfDistance;

				Vector3 newTarget = Vector3.Lerp(mStartPos, mTargetPos, mfFactor);
		
				// The arc offset along z follows a sine of progress: zero at both ends and the
				// full mfArcHeight at the midpoint.
				newTarget.z -= Mathf.Sin(mfFactor * Mathf.PI) * mfArcHeight;
				
				if(mpVehicle.type != Vehicle.EVehicleType.Meteor) {
					// Scale ramps from the 0.3 floor up to mfArcScale*baseScale over the first
					// mfArcLength of distance, and back down over the last; with a peak of 1.0,
					// dist 0.3 gives 0.5.
					if(dist < mfArcLength) {
						float scale = Mathf.Max((dist / mfArcLength) * mfArcScale * baseScale, 0.3f);
						rotationObject.transform.localScale = Vector3.one * scale;
					}else if(dist > mfArcFinish) {
						float scale = Mathf.Max((1.0f - ((dist - mfArcFinish) / mfArcLength)) * mfArcScale * baseScale, 0.3f);
						rotationObject.transform.localScale = Vector3.one * scale * baseScale;
					}else{
						if(!hasSetMax) {
							hasSetMax = true;
							rotationObject.transform.localScale = Vector3.one * mfArcScale * baseScale;
						}
					}
				}
		
				Vector3 direct = (newTarget - transform.position);

				// Pitch comes from the z change set against the horizontal distance moved this
				// frame, so the model tilts to follow the arc.
				float rot = Mathf.Atan2(direct.z, Mathf.Pow(Mathf.Pow(direct.x, 2.0f) + Mathf.Pow(direct.y, 2.0f), 0.5f));
				rotationObject.transform.localEulerAngles = new Vector3(rot * mfRadTofDeg, 0.0f, 0.0f);
				
				transform.position = newTarget;

				UpdateDiseaseTrail();
			}
		}
	}

	/// <summary>
	/// Hides the model, stops new emission and disables Update, then waits two seconds before
	/// FinishRecycle; particles already emitted are not cleared here.
	/// </summary>
	public override void Recycle()
	{
		base.Recycle();
		
		for(int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers[i].enabled = false;
		}

		for(int i = 0; i < particleSystems.Length; i++) {
			particleSystems[i].enableEmission = false;
		}
		
		shadow.SetActive(false);
		enabled = false;
		
		StartCoroutine(DoRecycle());
	}

	protected virtual IEnumerator DoRecycle() {
		yield return new WaitForSeconds(2.0f);
		FinishRecycle();
	}
}
