using UnityEngine;

/// <summary>
/// A figure that changes with the disease's progress: stage n (from 1) shows the n-th of the
/// stage objects.
/// </summary>
public class CDiseaseStage : MonoBehaviour
{
    public GameObject[] stages = new GameObject[0];

    public int currentStage { get; private set; } = 1;

    /// <summary>Back to the first stage.</summary>
    public void Reset()
    {
        SetCurrentStage(1);
    }

    /// <summary>Shows the current stage again (after the screen was shown).</summary>
    public void Set()
    {
        for (int i = 0; i < stages.Length; i++)
        {
            if (stages[i] != null)
            {
                stages[i].SetActive(i == currentStage - 1);
            }
        }
    }

    public void SetCurrentStage(int stage)
    {
        currentStage = Mathf.Clamp(stage, 1, Mathf.Max(1, stages.Length));
        Set();
    }
}
