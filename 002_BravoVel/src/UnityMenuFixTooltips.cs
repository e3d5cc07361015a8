/*
 * Builds a slash-separated hierarchy path for a GameObject by adding each parent's name in front,
 * up to the root; Button under Canvas/Menu gives /Canvas/Menu/Button.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

public class UnityMenuFixTooltips : MonoBehaviour
{
    private static string ObjectPath(GameObject object_)
    {
        var x = '/' + object_.name;
        while (object_.transform.parent != null) 
        {
            object_ = object_.transform.parent.gameObject;
            x = '/' + object_.name + x;
        }
        return x;
    }
}
