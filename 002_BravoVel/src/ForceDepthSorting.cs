/*
 * Each late update, moves the object depth units from its base local position along the direction
 * toward the main camera. It then re-derives the same base, so the offset does not build up from
 * frame to frame.
 */
using UnityEngine;

public class ForceDepthSorting : MonoBehaviour
{
    private void Awake()
    {
        this.startingPosition = base.transform.localPosition;
    }

    private void LateUpdate()
    {
        if (Camera.main)
        {
            Vector3 normalized = (Camera.main.transform.position - base.transform.TransformPoint(this.startingPosition)).normalized;
            base.transform.localPosition = this.startingPosition + normalized * this.depth;
            this.startingPosition = base.transform.localPosition - normalized * this.depth;
        }
    }

    public float depth;

    private Vector3 startingPosition;
}
