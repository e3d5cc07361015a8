/*
 * Draws a scene-view sphere at each route node: green when SetEndNode has marked it as an end
 * node, white otherwise.
 */
using UnityEngine;

public class RouteNode : MonoBehaviour
{
    private bool mbIsEndNode;

    public void SetEndNode(bool isEnd)
    {
        mbIsEndNode = isEnd;
    }

    void OnDrawGizmos()
    {
        if (mbIsEndNode)
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.white;
        }
        Gizmos.DrawSphere(transform.position, 0.1f);
    }
}
