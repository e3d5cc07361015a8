/*
 * Represents one entry in a dropdown popup list: it holds display text and a value, and forwards
 * clicks to its owning list only while it is active.
 */
using UnityEngine;

public class UIDropdownPopupElement : UIWidgetContainer
{
    internal UIDropdownPopupList list;
    public UILabel nameLabel;
    public UILabelAutotranslate autoTranslateLabel;
    internal bool isActive;
    internal string value;

    public string elementText;

    private UIButton _button;
    /// <summary>
    /// Looks up the UIButton on this object on first use and caches it.
    /// </summary>
    private UIButton button
    {
        get
        {
            if (this._button == null)
            {
                this._button = base.GetComponent<UIButton>();
            }
            return this._button;
        }
    }

    /// <summary>
    /// elementText is stored either way; the autotranslate component is enabled only when asked for
    /// and disabled otherwise.
    /// </summary>
    public void SetName(string name, bool autoTranslate = false)
    {
        this.elementText = name;
        if (this.autoTranslateLabel != null)
        {
            this.autoTranslateLabel.enabled = autoTranslate;
        }
        if (this.autoTranslateLabel != null && autoTranslate)
        {
            this.autoTranslateLabel.SetInitialText(this.elementText, true);
        }
        else
        {
            this.nameLabel.text = this.elementText;
        }
    }

    public void SetValue(string val)
    {
        this.value = val;
    }

    /// <summary>
    /// isActive gates OnClick, and the cached UIButton is enabled to match.
    /// </summary>
    public void SetActive(bool b)
    {
        this.isActive = b;
        this.button.enabled = b;
    }

    public void OnClick()
    {
        if (this.isActive)
        {
            this.list.OnSelectElement(this);
        }
    }
}
