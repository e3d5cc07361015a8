using UnityEngine;

/// <summary>Scrolling flow effect on the map; speed scales its movement.</summary>
public class FlowController : MonoBehaviour
{
    public float speed = 1f;
}
