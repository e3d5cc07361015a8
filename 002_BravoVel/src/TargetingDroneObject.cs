/*
 * Flies a drone from a source point to a destination, then holds it at the target while it circles
 * until its attack timer runs out or the destination's local disease has a positive consume flag.
 * Initialise picks the start point, derives speed and arc height from the distance, colours meshes
 * and particles, and runs Update once. Update handles the linear phase until mfFactor reaches 1,
 * then switches the vehicle's subtype so later frames take the circular branch. Arrival and
 * destruction both end in Recycle, which hides the visuals four seconds later and then calls
 * FinishRecycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TargetingDroneObject : VehicleObject
{
	/// <summary>
	/// Degrees per game second that the pivot turns while circling; Initialise resets it to -40.
	/// </summary>
	private float rotationSpeed = -100;
	/// <summary>
	/// Full size of the inner model; the linear phase grows it from at least 0.3 up to this value.
	/// </summary>
	private float baseScale = 1.25f;

	public GameObject pivotObject;
	public GameObject scaleObject;
	public GameObject innerScaleObject;
	public GameObject explosion;
	public GameObject rotationObject;
	public MeshRenderer[] meshRenderers;
	public ParticleSystem[] particleSystems;
	public GameObject shadow;
	private float mfRotation = 0;
	/// <summary>
	/// Circling seconds left, taken from the vehicle's drone attack timer and counted down in game
	/// time.
	/// </summary>
	private float timeLeft;
	private float time;
	private float maxDist;
	private float maxTime;

	private static float speedModifier = 25;
	/// <summary>
	/// Distance flown over which the drone grows from its takeoff size to baseScale.
	/// </summary>
	private static float mfArcLength = 0.6f;
	private float mfArcScale;
	private float mfArcFinish;
	private float mfArcHeight = 0;
	private bool hasSetMax = false;
	private bool destroyed = false;
	private float lastAttackCheck;
	public override void Initialise (Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
	{
		base.Initialise (vehicle, source, destination, color, colorRef);
		destroyed = false;
		// With no stored source position, a fort position is preferred, otherwise a random point
		// inside the source country; the vehicle's own source country stands in if the view has
		// none.
		if (vehicle.sourcePosition == null) {
			var country = source.GetCountry ();
			if (country == null) {
				country = vehicle.source;
			}
			if (country.HasFort () && country.fortPosition.HasValue) {
				vehicle.sourcePosition = country.fortPosition;
			} else {
				vehicle.sourcePosition = source.GetRandomPositionInsideCountry ();
			}
		}
		vehicle.currentPosition = vehicle.sourcePosition;
		mStartPos = (Vector3)vehicle.currentPosition;

		transform.position = ((Vector3)vehicle.sourcePosition);
		innerScaleObject.gameObject.SetActive (true);
		CSoundManager.instance.PlaySFX ("drone_fly", false, 1.0f);
		enabled = true;
		mfFactor = 0;
		mTargetPos = ((Vector3)vehicle.destinationPosition);
		mfDistance = Vector3.Distance (mStartPos, mTargetPos);

		// Dividing by distance plus 5 keeps the speed finite at zero distance and slows the
		// progress rate on long trips; with the random factor and both multipliers at 1, a
		// distance of 5 gives 25 / 10 = 2.5 per game second, so the flight takes 0.4 s.
		mfFactorSpeed = CUtils.FloatRand(0.9f, 1.1f) * TargetingDroneObject.speedModifier * World.instance.gameSpeedModifier * VehicleObject.BASE_SPEED_MULTIPLIER / (mfDistance + 5);
		// Arc height is a tenth of the distance clamped to 0.05..0.7: distance 3 gives 0.3, and
		// distance 10 is capped at 0.7.
		mfArcHeight = Mathf.Clamp (mfDistance * 0.1f, 0.05f, 0.7f);
		mfArcScale = Mathf.Clamp (mfDistance / 3, 0.65f, 1);
		shadow.SetActive (true);
		for (int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers [i].material.SetColor ("_Color", color);
			meshRenderers [i].material.SetColor ("_ReflectColor", colorRef);
		}
		for (int i = 0; i < particleSystems.Length; i++) {
			particleSystems[i].Clear ();
			particleSystems [i].enableEmission = true;
			// Assign disease color with proper alpha
			Color diseaseColorWithAlpha = diseaseColor;
			// Only the hue comes from the disease colour; each particle system keeps its own start
			// alpha.
			diseaseColorWithAlpha.a = particleSystems [i].startColor.a;
			particleSystems[i].startColor = diseaseColorWithAlpha;
		}
		timeLeft = vehicle.droneAttackTimer;
		time = 0;
		maxTime = 1;
		maxDist = mpVehicle.circleRadius * VehicleObject.BASE_SPEED_MULTIPLIER;
		var maxScale = new Vector3 (maxDist, maxDist, 1);
		rotationSpeed = -40;
		scaleObject.transform.localPosition = new Vector3 (0, -1, 0);
		InitialiseDiseaseTrail ();
		for (int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers [i].enabled = true;
		}
		gameObject.SetActive (true);
		name = "Targeting Drone";
		// Running Update now positions and scales the drone straight away instead of waiting for
		// the next frame.
		Update ();
	}
	void Update ()
	{
		if (CGameManager.game == null)
			return;

		if (CGameManager.game.CurrentGameState == IGame.GameState.EndGame) {
			return;
		}

		for (int i = 0; i < particleSystems.Length; i++) {
			// Particle playback follows game speed, so a paused game freezes them, while the code
			// below runs only at nonzero speed.
			particleSystems [i].playbackSpeed = CGameManager.game.ActualSpeed;
		}

		if (CGameManager.game.ActualSpeed != 0) {
			// Explode only sets this flag, so the explosion swap and recycle happen on the next
			// unpaused frame.
			if (destroyed) {
				innerScaleObject.gameObject.SetActive (false);
				explosion.gameObject.SetActive (true);
				Recycle ();
				return;
			}

			// Set by the circular phase when timeLeft reaches zero; it is cleared before reporting
			// so arrival is reported once.
			if (arrived) {
				
				arrived = false;
				CGameManager.game.VehicleArrived (mpVehicle, null);
				Recycle ();
				return;
			}

			if (mpVehicle.subType == Vehicle.EVehicleSubType.TargetingDrone_Linear) {
				float moveSpeed = mfFactorSpeed * CGameManager.game.DeltaGameTime;
				mfFactor += moveSpeed;

				if (mfFactor >= 1) {
					mfFactor = 1;
				}

				var currentDist = mfFactor * mfDistance;

				var pos = Vector3.Lerp (mStartPos, mTargetPos, mfFactor);

				// The sine term is zero at both ends and largest at mid-flight: factor 0.5 with
				// arc height 0.3 shifts z by the full 0.3.
				pos.z = pos.z - Mathf.Sin (mfFactor * Mathf.PI) * mfArcHeight;

				transform.position = (pos);

				if (currentDist < mfArcLength) {
					// At 0.3 travelled, the scale is 0.3 / 0.6 × 1.25 = 0.625; at 0.1 travelled,
					// 0.208 is raised to the 0.3 floor.
					var scale = Mathf.Max (currentDist / mfArcLength * baseScale, 0.3f);
					innerScaleObject.transform.localScale = new Vector3 (scale, scale, scale);
				} else {
					// hasSetMax limits the snap to full scale to one assignment.
					if (!hasSetMax) {
						hasSetMax = true;
						innerScaleObject.transform.localScale = new Vector3 (baseScale, baseScale, baseScale);
					}
				}

				// On reaching the target the world is told the drone is circling, and the subtype
				// change routes every later Update into the circular branch.
				if (mfFactor >= 1) {
					var currentDisease = mpVehicle.destination.GetLocalDisease (mpVehicle.actingDisease);
					World.instance.DroneStartCircling (mpVehicle);
					mpVehicle.subType = Vehicle.EVehicleSubType.TargetingDrone_Circular;
				}
				scaleObject.transform.localPosition = Vector3.Lerp (scaleObject.transform.localPosition, new Vector3 (-1.4f, 0, -1), CGameManager.game.DeltaGameTime);

				// The map's y is moved into z so LookRotation's yaw gives the heading in the map
				// plane: a heading of (1,0) has yaw 90, so the pivot gets z rotation -90.
				var flightDirection = mTargetPos - mStartPos;
				flightDirection.z = flightDirection.y;
				flightDirection.y = 0;
				var flightRotation = Quaternion.LookRotation (flightDirection, Vector3.up);
				pivotObject.transform.rotation = Quaternion.Euler (0, 0, -flightRotation.eulerAngles.y);
				return;
			}

			// In this phase mfFactor stays at 1, so sin(π) makes the arc offset effectively zero.
			Vector3 pivotTargetPosition = mTargetPos;

			pivotTargetPosition.z = pivotTargetPosition.z - Mathf.Sin (mfFactor * Mathf.PI) * mfArcHeight;

			transform.position = (pivotTargetPosition);

			if (mpVehicle.destination.GetLocalDisease(mpVehicle.actingDisease).consumeFlag > 0)
			{
				CGameManager.game.DroneDestroyed (mpVehicle);
				Explode ();
			} else {
				timeLeft -= CGameManager.game.DeltaGameTime;
				time += CGameManager.game.DeltaGameTime;
				// The offset eases in over the last two seconds: timeLeft 2 or more gives 1.4,
				// timeLeft 1 gives 0.7, and timeLeft 0 gives 0.
				float scaleFactor = (2 - timeLeft) / 2;
				float easeOut = 1 - Mathf.Clamp01 (scaleFactor);
				float currentScale = 1.4f * easeOut;
				scaleObject.transform.localPosition = Vector3.Lerp (scaleObject.transform.localPosition, new Vector3 (-currentScale, 0, -1), CGameManager.game.DeltaGameTime);

				// Turning the pivot swings the offset scale object around the target.
				pivotObject.transform.Rotate (Vector3.forward * CGameManager.game.DeltaGameTime * rotationSpeed);
				if (timeLeft <= 0) {
					arrived = true;
				}
				// time counts only circling time, so full scale holds for the first second; after
				// that, the last second shrinks the model linearly (timeLeft 0.5 gives 0.625).
				if (time < maxTime) {
					
					innerScaleObject.transform.localScale = new Vector3 (baseScale, baseScale, baseScale);
				} else {
					if (timeLeft < maxTime) {
						var shrinkScale = timeLeft / maxTime;
						innerScaleObject.transform.localScale = new Vector3 (shrinkScale * baseScale, shrinkScale * baseScale, shrinkScale * baseScale);
					}
				}
			}
			// Reached only in the circular phase, because the linear branch returns before this
			// line.
			UpdateDiseaseTrail ();
		}
	}

	public void Explode() {
		UnityEngine.Debug.Log ("EXPLIDING: " + mpVehicle.id);
		CSoundManager.instance.PlaySFX ("vampire_drone_destroyed", false, 1.0f);
		destroyed = true;
	}

	public override void Recycle() {
		base.Recycle ();
		enabled = false;
		StartCoroutine (DoRecycle ());
	}

	protected virtual IEnumerator DoRecycle() {
		// WaitForSeconds waits in Unity time, not the game's DeltaGameTime.
		yield return new WaitForSeconds (4);
		for (int i = 0; i < particleSystems.Length; i++) {
			particleSystems [i].enableEmission = false;
			// Restarting the simulation at time zero clears the particles that are still alive.
			particleSystems [i].Simulate (0, true, true);
		}
		for (int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers [i].enabled = false;
		}
		shadow.SetActive (false);
		explosion.SetActive (false);
		FinishRecycle ();
	}

	public override void SetScaleFactor(float factor)
	{
		// factor 0 gives min and factor 1 gives max, with linear steps between.
		var scale = min + factor * (max - min);
		scaleObject.transform.localScale = Vector3.one * scale;
	}
	public void SetCirclePath()
	{
		
	}
}
