/*
 * Holds one music volume shared across scenes: FadeOut sets it to zero and raises fadingOut, and
 * UpdateVolume clears the flag and copies the sound manager's music volume, or 1 when there is no
 * sound manager.
 */
using UnityEngine;

/// <summary>The background music. Plays nothing; keeps its volume in step with the options.</summary>
public class DynamicMusic : MonoBehaviour
{
    static DynamicMusic s_instance;

    public float volume = 1f;
    public bool fadingOut;

    public static DynamicMusic instance
    {
        get
        {
            // On first access a new object is created and kept across scene loads. Its Awake, run
            // by AddComponent, also records it here.
            if (s_instance == null)
            {
                GameObject go = new GameObject("DynamicMusic");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<DynamicMusic>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        // The most recent instance to wake replaces any earlier one.
        s_instance = this;
        UpdateVolume();
    }

    public void FadeOut()
    {
        fadingOut = true;
        volume = 0f;
    }

    public void UpdateVolume()
    {
        fadingOut = false;
        volume = CSoundManager.instance != null ? CSoundManager.instance.MusicVolume : 1f;
    }
}
