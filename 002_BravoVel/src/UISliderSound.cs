using UnityEngine;

public class UISliderSound : MonoBehaviour
{
    private UISlider attachedSlider;
    private bool firstPlay = true;
    private float lastValue;

    private CSoundManager soundManager;
            
    void Awake()
    {
        // Needs a GameObject named "SoundManager" with CSoundManager and a UISlider here;
        // otherwise Awake throws.
        soundManager = GameObject.Find("SoundManager").GetComponent<CSoundManager>();
        attachedSlider = gameObject.GetComponent<UISlider>();
        lastValue = attachedSlider.value;
        EventDelegate.Add(attachedSlider.onChange, PlaySound);
        firstPlay = true;
    }

    void PlaySound()
    {
        // Don't play on first slider change in case it's automatic and the user
        // didn't actually touch it at all
        if(!firstPlay)
        {
            // If the slider increases, play the increase sound. Otherwise, play
            // the decrease sound.
            if (attachedSlider.value > lastValue)
            {
                soundManager.PlaySFX("frontend_increase", false, 1.0f);
            }
            else
            {
                soundManager.PlaySFX("frontend_decrease", false, 1.0f);
            }
            lastValue = attachedSlider.value;
        }
        firstPlay = false;
    }
}
