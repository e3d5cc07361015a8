using UnityEngine;

/// <summary>
/// Shows a localisation tag's text on the label beside it. The tag is the label's authored text
/// unless SetInitialText gives one; text set as not translatable is shown as it is.
/// </summary>
public class UILabelAutotranslate : MonoBehaviour
{
    /// <summary>The tag (or plain text) shown.</summary>
    public string textTag;

    /// <summary>False when textTag is shown as it is, without looking it up.</summary>
    public bool translatable = true;

    protected UILabel label;

    protected virtual void Awake()
    {
        label = GetComponent<UILabel>();
        if (string.IsNullOrEmpty(textTag) && label != null)
        {
            textTag = label.text;
        }
    }

    protected virtual void OnEnable()
    {
        AutoTranslate();
    }

    public void SetInitialText(string text, bool setTranslatableText = true)
    {
        textTag = text;
        translatable = setTranslatableText;
        AutoTranslate();
    }

    /// <summary>Writes the tag's text in the active language to the label.</summary>
    public void AutoTranslate()
    {
        if (label == null)
        {
            label = GetComponent<UILabel>();
        }
        if (label == null || textTag == null)
        {
            return;
        }
        label.text = translatable ? CLocalisationManager.GetText(textTag, CLocalisationManager.ETextType.EAllText, gameObject) : textTag;
    }
}
