using UnityEngine;

/// <summary>Animation playback speed of a disease model part; holds the range it is given.</summary>
public class AnimationSpeed : MonoBehaviour
{
    public float minSpeed = 1f;
    public float maxSpeed = 1f;

    public void ChangeSpeed(float min, float max)
    {
        minSpeed = min;
        maxSpeed = max;
    }
}
