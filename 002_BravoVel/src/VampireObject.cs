/*
 * Shows a vampire on the map. The marker attaches to its current country's view, keeps a health
 * value on the shader, and removes or hides itself when the vampire dies or has no country.
 * Initialise sets the starting state and defers the first UpdateVampire by a frame through a
 * coroutine. SetScaleFactor poses the zoom transforms along a curve, stretches the scale object in
 * z, and pushes the marker sideways away from overlapping forts, castles, labs and vampires, with
 * the push fading as the factor rises.
 */
using UnityEngine;
using System.Collections;

public class VampireObject : ScaleObject
{
	public MapObject mapObject;
	public GameObject[] activeObjects;
	public GameObject[] destroyedObjects;
	public GameObject scaleObject;
	public TweenScale tweenScale;
	public GameObject explosionObject;
	public ParticleSystem leafParticles;
	public float leafEmitterTimeout = 2.5f;
	private float lastHealthState = -1f;
	public Renderer healthRenderer;
	public Vampire vampire;
	public AnimationCurve objectScaleCurve;
	public  Transform[] zoomTransforms;
	public Transform[] zoomTransformOrigin;
	public Transform[] zoomTransformTarget;
	public Transform offsetPosition;
	private CountryView lastParent;

	void OnEnable () {
		tweenScale.PlayForward ();
	}

	/// <summary>
	/// Stopping coroutines drops a pending deferred update if the object is deactivated before it
	/// runs.
	/// </summary>
	private void OnDisable() {
		StopAllCoroutines ();
	}

	public void Remove ()
	{
		Cleanup ();
		Destroy (gameObject);
	}

	public void Initialise (Vampire vampire)
	{
		this.vampire = vampire;
		if (vampire.currentCountry != null) {
			lastParent = CInterfaceManager.instance.GetCountryView (vampire.currentCountry.id);
			lastParent.AttachVampire (this);
		}

		var healthModifier = Mathf.Clamp01 (vampire.vampireHealth / vampire.vampireHealthMax);
		// The 1.2 power darkens mid values: half health becomes about 0.44.
		healthModifier = Mathf.Pow (healthModifier, 1.2f);
		healthRenderer.material.SetFloat ("_HealthState", healthModifier);
		lastHealthState = healthModifier;

		explosionObject.SetActive (false);

		StartCoroutine (CoUpdateVampire ());
	}

	public void UpdateVampire ()
	{
		// Destroy takes effect at the end of the frame, so the rest of this method still runs;
		// only the two listed vampire types play a death sound.
		if (vampire.vampireHealth <= 0) {
			Remove ();

			if (CSoundManager.instance != null) {
				if (vampire.vampireType == Vampire.VampireType.VT_REGULAR)
					CSoundManager.instance.PlaySFX ("vampire_died");
				else if (vampire.vampireType == Vampire.VampireType.VT_XENOLITH_TEAM)
					CSoundManager.instance.PlaySFX ("deathbubblein");
			}
		}
		if (vampire.currentCountry != null) {
			// Reattaching only on a missing parent or a changed country id avoids repeated
			// AttachVampire calls.
			if (lastParent == null || lastParent.countryID != vampire.currentCountry.id) {
				lastParent = CInterfaceManager.instance.GetCountryView (vampire.currentCountry.id);
				lastParent.AttachVampire (this);
			}

			var healthMoifier = Mathf.Clamp01 (vampire.vampireHealth / vampire.vampireHealthMax);
			// The shader is written only when the value changes.
			if (lastHealthState != healthMoifier) {
				healthRenderer.material.SetFloat ("_HealthState", healthMoifier);
				lastHealthState = healthMoifier;
			}
		} else {
			lastParent = null;
		}
		// Hiding the marker while the vampire has no country means OnEnable replays the scale
		// tween when it reappears.
		gameObject.SetActive (vampire.currentCountry != null);
	}

	private IEnumerator CoUpdateVampire() {
		yield return null;
		UpdateVampire ();
	}

	public override void SetScaleFactor (float factor)
	{
		mapObject.SetScaleFactor (factor);

		// Evaluate an object's curve by using `Evaluate()` and the respect value from 0 to 1
		var lerpValue = objectScaleCurve.Evaluate (1 - factor);
		for (int i = 0; i < zoomTransforms.Length; i++) {
			// Lerp between the anchors based on the `lerpValue`
			zoomTransforms [i].localPosition = Vector3.Lerp (zoomTransformOrigin [i].localPosition, zoomTransformTarget [i].localPosition, lerpValue);
			zoomTransforms [i].localRotation = Quaternion.Lerp (zoomTransformOrigin [i].localRotation, zoomTransformTarget [i].localRotation, lerpValue);
			zoomTransforms [i].localScale = Vector3.Lerp (zoomTransformOrigin [i].localScale, zoomTransformTarget [i].localScale, lerpValue);
		}
		var scale = min + factor * (max - min);

		var scaleWithTrueScale = Vector3.one;
		// Only z is scaled; x and y stay at 1.
		scaleWithTrueScale.z = scale;
		scaleObject.transform.localScale = scaleWithTrueScale;

		var gridWidth = 0.65f;
		var totalOffset = Vector3.zero;
		for (int i = 0; i < CInterfaceManager.instance.mpScaleObjects.Count; i++) {
			var scaleOther = CInterfaceManager.instance.mpScaleObjects [i];

			// Check for forts/castles/vampires/labs
			if (scaleOther is FortObject || scaleOther is CastleObject || scaleOther is VampireObject || scaleOther is ApeLabObject) {
				if (scaleOther is VampireObject) {
					// Every vampire met in the list halves the width, this one included, because
					// the halving comes before the self check.
					gridWidth /= 2;
				}
				if (scaleOther == this)
					continue;// Skip ourselves
				
				var distance = this.transform.position - scaleOther.transform.position;
				distance.z = 0;

				// The push is the remaining overlap, away from the other object: this at x 1.0 and
				// another at 1.2 with width 0.65 gives an offset of -0.45.
				if (Mathf.Abs(distance.y) < gridWidth && Mathf.Abs(distance.x) < gridWidth) { // check for collisions by distance
					if (distance.x < 0) {
						totalOffset += new Vector3 (-(gridWidth - Mathf.Abs (distance.x)), 0);
					} else {
						totalOffset += new Vector3 ((gridWidth - Mathf.Abs (distance.x)), 0);
					}
				}
			}
		}
		// factor 0 keeps the whole offset and factor 1 removes it; at 0.5, 0.5^1.4 ≈ 0.38, so
		// about 62% of the offset remains.
		offsetPosition.transform.localPosition = Vector3.Lerp (totalOffset, Vector3.zero, Mathf.Pow (factor, 1.4f));
	}

	public void Cleanup ()
	{
		// Remove calls this before Destroy so the scale list no longer holds the removed marker.
		CInterfaceManager.instance.RemoveScaleObject (this);
	}
}
