using UnityEngine;

/// <summary>One row of the statistics table: the stat's name, its value and the row shading.</summary>
public class CStatsObject : MonoBehaviour
{
    public UILabel stat;
    public UILabel value;
    public GameObject highlight;
}
