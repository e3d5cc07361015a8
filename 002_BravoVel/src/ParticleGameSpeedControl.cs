/*
 * Each frame, ties the listed particle systems to game speed: systems with trails pause at speed
 * zero and play otherwise, and the rest take the game speed as their playback speed.
 */
using UnityEngine;

public class ParticleGameSpeedControl : MonoBehaviour {
	public ParticleSystem[] particleSystems;
	
	private void Update()
	{
		if(CGameManager.game != null) {
			for(int i = 0; i < particleSystems.Length; i++) {
				if(particleSystems[i].trails.enabled) {
					if(CGameManager.game.ActualSpeed == 0) {
						particleSystems[i].Pause();
					}
					else {
						particleSystems[i].Play();
					}
				}
				else {
					particleSystems[i].playbackSpeed = CGameManager.game.ActualSpeed;
				}
			}
		}
	}
}
