/*
 * Each late update, turns this object toward the main camera, its up opposite the camera's.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    private void LateUpdate()
    {
        if (Camera.main)
        {
            base.transform.LookAt(Camera.main.transform.position, -Camera.main.transform.up);
        }
    }
}
