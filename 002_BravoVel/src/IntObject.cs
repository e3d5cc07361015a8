/*
 * Stores a single integer on a GameObject for other components to read.
 */
using UnityEngine;

public class IntObject : MonoBehaviour
{
    public int intVal;
}
