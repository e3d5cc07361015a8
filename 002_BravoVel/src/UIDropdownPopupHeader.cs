/*
 * Sets a dropdown header's title through the autotranslate label when that is requested and
 * assigned, and directly in nameLabel otherwise.
 */
using UnityEngine;

public class UIDropdownPopupHeader : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabelAutotranslate autoTranslateLabel;

    public void SetTitle(string str, bool autoTranslate = false)
    {
        if (this.autoTranslateLabel != null)
        {
            this.autoTranslateLabel.enabled = autoTranslate;
        }
        if (this.autoTranslateLabel == null || !autoTranslate)
        {
            this.nameLabel.text = str;
        }
        else
        {
            this.autoTranslateLabel.SetInitialText(str, true);
        }
    }
}
