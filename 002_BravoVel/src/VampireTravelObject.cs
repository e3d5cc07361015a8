/*
 * Moves a vampire horde sprite in a straight line between two points, then reports arrival and
 * destroys itself. Both Initialise paths set the start and target, either from country view
 * transforms or from given positions, nudge them in z, and then call SetupVampire. SetupVampire
 * orients and flips the sprite, starts the trail, and picks a random speed factor. Update advances
 * progress by horde speed scaled by game speed and distance, and writes progress and position back
 * onto the vehicle; the frame after it reaches the target, it calls VehicleArrived, Recycle and a
 * refresh of vampires.
 */
using UnityEngine;
using System.Collections;

public class VampireTravelObject : VehicleObject
{
	private IGame game;
	private bool moving = false;
	public GameObject landingEffect;
	public GameObject flyingEffect;
	public SpriteRenderer spriteRenderer;
	public Animator animator;
	private float randSpeed = 1;

	public override void Initialise (Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
	{
		base.Initialise (vehicle, source, destination, color, colorRef);

		var offset = new Vector3 (0, 0, -0.05f);

		mStartPos = ((Vector3)source.transform.position) + offset;
		mTargetPos = ((Vector3)destination.transform.position) + offset;
		SetupVampire (vehicle, source, destination, color, colorRef);

		game = CGameManager.game;
		name = "Vampire Flying";
	}

	public override void InitialiseTargeted (Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef, Vector3? startPos = null, Vector3? endPos = null)
	{
		base.InitialiseTargeted (vehicle, source, destination, color, colorRef, startPos, endPos);

		var offset = new Vector3 (0, 0, -0.1f);

		// Null optional positions fall back to the country view transforms.
		mStartPos = (startPos == null ? ((Vector3)source.transform.position) : (Vector3)startPos) + offset;
		mTargetPos = (endPos == null ? ((Vector3)destination.transform.position) : (Vector3)endPos) + offset;

		game = CGameManager.game;
		SetupVampire (vehicle, source, destination, color, colorRef);
	}

	private void SetupVampire (Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
	{
		moving = false;
		mfFactor = 0;
		diseaseDotCounter = 0;
		diseased = true;


		var startPos = mStartPos;
		var endPos = mTargetPos;

		// The unit flight direction is taken before any z adjustment and decides the sprite's
		// angle and flip.
		var max = (endPos - startPos).normalized;


		startPos.z -= 0.2f;
		endPos.z -= 0.7f;

		var dir = endPos - startPos;

		mfDistance = Vector3.Distance (mStartPos, mTargetPos);

		float flightAngle = Mathf.Atan2(max.y, max.x) * Mathf.Rad2Deg;

		var clampedAngle = 0f;
		var clampRad = 40f;
		// Tilt is limited to 40 degrees from horizontal. Heading (1,1) gives 45, which is clamped
		// to 40 and drawn flipped at 40. Heading (-1,-1) gives -135, which becomes 225, is clamped
		// to 220, and is drawn at 40 unflipped.
		if (max.x >= 0) {
			if (flightAngle > 180) {
				flightAngle -= 360f;
			}
			clampedAngle = Mathf.Clamp (flightAngle, -clampRad, clampRad);
		} else {
			if (flightAngle < 0) {
				flightAngle += 360f;
			}
			clampedAngle = Mathf.Clamp (flightAngle, 180f - clampRad, 180 + clampRad);
		}

		if (max.x > 0) {
			spriteRenderer.transform.localRotation = Quaternion.Euler (0, 0, clampedAngle);

			spriteRenderer.flipX = true;
		} else {
			spriteRenderer.transform.localRotation = Quaternion.Euler (0, 0, clampedAngle - 180);

			spriteRenderer.flipX = false;
		}

		transform.position = (mStartPos);

		InitialiseDiseaseTrail ();
		randSpeed = CUtils.FloatRand (0.9f, 1.1f);
		// randSpeed stays fixed for the flight, but Update rebuilds the speed from hordeSpeed each
		// frame, so horde speed changes apply mid-flight.
		mfFactorSpeed = mpVehicle.hordeSpeed * randSpeed;

		flyingEffect.SetActive (true);
		landingEffect.SetActive (false);
		gameObject.SetActive (true);

		enabled = true;
		moving = true;
	}

	void Update ()
	{
		if (!moving) {
			return;
		}

		if (game == null) {
			return;
		}

		if (game.CurrentGameState == IGame.GameState.EndGame) {
			return;
		}

		// The animation stops below game speed 0.5, but movement stops only at exactly 0.
		if (game.ActualSpeed > 0.5) {
			animator.speed = game.ActualSpeed;
		} else {
			animator.speed = 0;
		}

		if (game.ActualSpeed == 0) {
			return;
		}

		// These are written before this frame's move, so the vehicle sees last frame's progress
		// and position.
		mpVehicle.travelProgress = mfFactor;

		mfFactorSpeed = randSpeed * mpVehicle.hordeSpeed;


		mpVehicle.currentPosition = (transform.position);

		if (game.ActualSpeed != 0) {
			// arrived is set the frame the factor reaches 1; the report waits for the next
			// unpaused frame and passes the target as the arrival point.
			if (arrived) {

				arrived = false;
				game.VehicleArrived (mpVehicle, mTargetPos);

				Recycle();

				CInterfaceManager.instance.UpdateVampires ();
				return;
			}

			float moveSpeed = mfFactorSpeed * World.instance.gameSpeedModifier * VehicleObject.BASE_SPEED_MULTIPLIER * game.DeltaGameTime;
			// Progress is speed over distance: 0.5 units per second over 4.99 units gives 0.1 per
			// second, or ten game seconds. The 0.01 avoids dividing by zero.
			mfFactor += moveSpeed / (mfDistance + 0.01f);
			transform.position = Vector3.Lerp (mStartPos, mTargetPos, mfFactor);

			// Copying the camera's rotation keeps the sprite facing the view.
			transform.localRotation = Camera_Zoom.instance.transform.localRotation;

			if (mfFactor >= 1) {
				mfFactor = 1;
				arrived = true;
				return;
			}
			UpdateDiseaseTrail ();
		}
	}

	public override void Recycle ()
	{
		base.Recycle ();
		UnityEngine.Debug.Log ("RECYCLING HORDE OBJECT");
		enabled = false;
		StartCoroutine (DoRecycle ());
	}

	private IEnumerator DoRecycle() {
		landingEffect.SetActive (true);
		yield return null;
		// The flying effect goes off a frame after the landing effect appears, and the object is
		// destroyed one second later.
		flyingEffect.SetActive (false);

		yield return new WaitForSeconds (1f);

		FinishRecycle ();
	}

	protected override void FinishRecycle ()
	{
		Destroy (gameObject);
	}
}
