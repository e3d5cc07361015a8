/*
 * Scales a FlowController's speed by the game's actual speed, using the component's starting speed
 * as the base. It reapplies on start and on every game-speed change, and clamps to 1e-7 so a
 * paused game never sets zero.
 */
using UnityEngine;

public class FlowSpeedController : MonoBehaviour
{
    private void Awake()
    {
        this.system = base.GetComponent<FlowController>();
        this.baseSpeed = this.system.speed;
        CGameManager.onGameSpeedChange += this.UpdateSpeed;
    }

    private void Start()
    {
        this.UpdateSpeed();
    }

    private void OnDestroy()
    {
        CGameManager.onGameSpeedChange -= this.UpdateSpeed;
    }

    public void UpdateSpeed()
    {
        this.system.speed = Mathf.Max(1E-07f, this.baseSpeed * ((CGameManager.game == null) ? 1f : (float)CGameManager.game.ActualSpeed));
    }

    private float baseSpeed = 1f;

    private FlowController system;
}
