/*
 * When enabled in play mode, widens the UIStretch backgrounds on a UILabel's direct children so
 * they exceed the label's scaled width by pixelPadding pixels. It does not run again on later text
 * changes.
 */
using UnityEngine;

public class UILabelAutoscale : MonoBehaviour
{
    private UILabel label;
    public int pixelPadding = 0; // Enter the number of PIXELS that should be scaled by

    private void AutoScale()
    {
        if (Application.isPlaying)
        {
            if (label == null)
                label = GetComponent<UILabel>();

            if (label != null)
            {
                UIStretch stretchBG = null;
                float overlayWidth = ((label.localSize.x) * label.transform.localScale.x);
                // This is the ratio of padded width to actual width, so a 200-pixel label with 20
                // padding gives 1.1.
                float scale = (overlayWidth + pixelPadding) / overlayWidth;
                for(int i = 0; i < label.transform.childCount; i++)
                {
                    stretchBG = label.transform.GetChild(i).gameObject.GetComponent<UIStretch>();
                    if(stretchBG != null)
                    {
                        stretchBG.relativeSize.x = scale;
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        AutoScale();
    }
}
