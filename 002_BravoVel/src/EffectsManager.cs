/*
 * Publishes the most recently awakened instance statically, alongside an infection particle
 * prefab.
 */
using UnityEngine;

public class EffectsManager : MonoBehaviour {

	public static EffectsManager instance;
	public InfectionParticleSystem infectionSystemPrefab;

	void Awake() {
		instance = this;
	}
}
