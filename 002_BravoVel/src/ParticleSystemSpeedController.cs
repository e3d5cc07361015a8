/*
 * Sets a ParticleSystem's playback speed to baseSpeed times the game's actual speed, using 1 when
 * there is no game. It applies on start and on each speed-change event, and unsubscribes on
 * destroy.
 */
using UnityEngine;

public class ParticleSystemSpeedController : MonoBehaviour
{
    private void Awake()
    {
        this.system = base.GetComponent<ParticleSystem>();
        CGameManager.onGameSpeedChange += this.UpdateSpeed;
    }

    private void OnDestroy()
    {
        CGameManager.onGameSpeedChange -= this.UpdateSpeed;
    }

    private void Start()
    {
        this.UpdateSpeed();
    }

    public void UpdateSpeed()
    {
        this.system.playbackSpeed = this.baseSpeed * ((CGameManager.game == null) ? 1f : ((float)CGameManager.game.ActualSpeed));
    }

    public float baseSpeed = 1f;

    private ParticleSystem system;
}
