/*
 * Inserts thousands commas into a UILabel's text whenever the text parses as a float. The
 * formatter becomes the label's onChange handler in Awake and runs again on each enable.
 * mProcessed remembers the last written text, so an unchanged value is skipped.
 */
using UnityEngine;

public class UILabelAutoformatNumber : MonoBehaviour
{
    private UILabel label = null;
    private string mProcessed = "";

    void Awake()
    {
        label = GetComponent<UILabel>();
        if(label != null)
        {
            label.onChange = FormatNumberText;
        }
    }

    void OnEnable()
    {
        // If Awake found no label, OnEnable tries again and returns quietly when there is still
        // none.
        if(label == null)
        {
            label = GetComponent<UILabel>();
            if(label != null)
            {
                label.onChange = FormatNumberText;
            }
            else
            {
                return;
            }
        }

        FormatNumberText();
    }

    private void FormatNumberText()
    {
        // If the number already includes a comma this will end up
        // with lost numbers, so just return early.
        if (label.text.Contains(","))
        {
            mProcessed = label.text;
            return;
        }

        if (label.text == mProcessed)
            return;

        int pos;
        float val;
        string text = label.text;
        // Commas go into the integer part only, three digits at a time from the right, so
        // "1234567.89" becomes "1,234,567.89".
        if (float.TryParse(text, out val))
        {
            mProcessed = "";
            string[] splitusd = text.Split(new char[] { '.' });
            while (splitusd[0].Length > 3)
            {
                pos = splitusd[0].Length - 3;
                mProcessed = "," + splitusd[0].Substring(pos) + mProcessed;
                splitusd[0] = splitusd[0].Remove(pos);
            }
            mProcessed = splitusd[0] + mProcessed;
            if (splitusd.Length > 1)
            {
                mProcessed = mProcessed + "." + splitusd[1];
            }
            label.text = mProcessed;
        }
    }
}
