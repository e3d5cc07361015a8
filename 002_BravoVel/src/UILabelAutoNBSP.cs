using UnityEngine;

public class UILabelAutoNBSP : MonoBehaviour
{
    private UILabel label;
    public int spaces = 0; // Enter the number of NBSPs that should be at the start

    void Awake()
    {
        if (label == null)
            label = GetComponent<UILabel>();

        if(label != null)
        {
            // Assignment replaces any onChange handler another component put on this label.
            label.onChange = AutoNBSP;
        }
    }

    public void AutoNBSP()
    {
        if (Application.isPlaying)
        {
            if (label == null)
                label = GetComponent<UILabel>();

            if(label != null)
            {
                // Existing leading NBSPs count toward the target, so a rerun adds nothing. E.g.
                // spaces 3 with one NBSP already present adds 2.
                int spacesLeft = spaces;
                string newText = label.text;

                // Compare existing space to what we need and subtract accordingly
                for(int i = 0; i < spaces && i < newText.Length; i++)
                {
                    if(newText[i] == '\u00A0')
                    {
                        spacesLeft--;
                    }
                    else
                    {
                        break;
                    }
                }

                // Add the requested number of NBSP as prefix to the label text
                for(int i = 0; i < spacesLeft; i++)
                {
                    newText = "\u00A0" + newText; // \u00A0 is NBSP
                }
                label.text = newText;
            }
        }
    }

    void OnEnable()
    {
        AutoNBSP();
    }
}
