/*
 * Upper-cases a UILabel's text in play mode, both on each enable and after text changes through
 * the onChange hook set in Awake.
 */
using UnityEngine;

public class UILabelAutoupper : MonoBehaviour
{
    private UILabel label;

    void Awake()
    {
        if(label == null)
            label = GetComponent<UILabel>();

        if(label != null)
        {
            // This assignment replaces any handler another component put on onChange.
            label.onChange = AutoUpper;
        }
    }

    public void AutoUpper()
    {
        if (Application.isPlaying)
        {
            if (label == null)
                label = GetComponent<UILabel>();

            if(label != null)
            {
                label.text = label.text.ToUpper();
            }
        }
    }

    void OnEnable()
    {
        AutoUpper();
    }
}
