/*
 * Caps the frame rate at 60 on wake when none is set.
 */
using UnityEngine;

public class CPerformanceManager : MonoBehaviour
{
    private void Awake()
    {
        if (Application.targetFrameRate != -1)
            return;
        Application.targetFrameRate = 60;
    }
}
