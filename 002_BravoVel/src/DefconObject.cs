using UnityEngine;

/// <summary>
/// A level meter shown as lit pips, State of Max (the tooltip reads "State/Max").
/// </summary>
public class DefconObject : MonoBehaviour
{
    public GameObject[] pips = new GameObject[0];

    public int State { get; private set; }

    public int Max
    {
        get { return pips.Length; }
    }

    public void SetState(int state)
    {
        State = Mathf.Clamp(state, 0, Max);
        for (int i = 0; i < pips.Length; i++)
        {
            if (pips[i] != null)
            {
                pips[i].SetActive(i < State);
            }
        }
    }
}
