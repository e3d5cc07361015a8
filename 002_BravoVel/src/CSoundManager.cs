/*
 * Plays named sound effects through a pool of AudioSource components added to this GameObject, and
 * holds the master, effects and music volume levels. Awake indexes the inspector clips by name.
 * PlaySFX takes a buffered source or adds a new one, then schedules a Recycle coroutine after the
 * clip length or after stopLoopAfter. RecycleNow cancels that timer and recycles at once. Recycle
 * moves the source back to the buffer and lowers the per-name count that IsPlaying reads. Setting
 * the master volume reapplies it to the effects and the music.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CSoundManager : MonoBehaviour 
{
	public List<AudioClip> sfxClips = new List<AudioClip>();
	public List<UIPlaySound> uiButtonSound = new List<UIPlaySound>();
    /// <summary>
    /// Its keys also decide which active sources SetVolumeSFX and StopSFXAll treat as sound
    /// effects.
    /// </summary>
    private Dictionary<string, AudioClip> mSFX = new Dictionary<string, AudioClip>();

	private float  mnMasterVolume;
	private float  mnSFXVolume;
    private float  mnMusicVolume;

	/// Buffered sources
	private List<AudioSource> mpSourceBuffer = new List<AudioSource>();

	/// Active sources
	private List<AudioSource> mpSourceActive = new List<AudioSource>();
    /// <summary>
    /// Counts the sources currently holding each clip name: PlaySFX raises it and Recycle lowers
    /// it.
    /// </summary>
    private Dictionary<string, int> mSourceNums = new Dictionary<string, int>();
    // The pending timed Recycle of each source, stopped when the source is recycled early.
    private Dictionary<AudioSource, Coroutine> mpRecycleTimers = new Dictionary<AudioSource, Coroutine>();

    #region Accessors

    /// <summary>
    /// Effective effects volume, e.g. base 0.5 with master 0.8 gives 0.4.
    /// </summary>
    public float SFXVolume
    {
        get { return (mnSFXVolume * MasterVolume); }
        set { SetVolumeSFX(value); }
    }

    public float SFXVolumeBase
    {
        get { return mnSFXVolume ; }
    }

    public float MusicVolume
    {
        get { return (mnMusicVolume * MasterVolume); }
        // Unlike SetVolumeMusic, this setter neither clamps nor tells DynamicMusic to update.
        set { mnMusicVolume = value; }
    }

    public float MusicVolumeBase
    {
        get { return mnMusicVolume; }
    }

    public float MasterVolume
    {
        get { return mnMasterVolume; }
        set
        {
            mnMasterVolume = value;

            SetVolumeSFX(mnSFXVolume);
            SetVolumeMusic(mnMusicVolume);
        }
    }

    #endregion

    public static CSoundManager instance;

    void Awake()
    {
        instance = this;

        for (int i = 0; i < sfxClips.Count; ++i)
		{
			// A duplicate or null clip throws on Add; the exception is logged and that clip is
			// skipped, so the first clip with a given name wins.
			try 
			{
				mSFX.Add(sfxClips[i].name, sfxClips[i] );
                mSourceNums.Add(sfxClips[i].name, 0);
			}
			catch(Exception e) 
			{
				Debug.LogError( e.ToString() );
			} 
		}

        Initialise();
    }

	/// Initialise
	public bool Initialise()
	{
		return true;
	}

    public bool PlaySFX(string soundName, bool loop = false, float customVolume = 1.0f)
    {
        AudioSource source = null;

        return PlaySFX(soundName, out source, loop, customVolume);
    }

	public bool PlaySFX(string soundName, out AudioSource source, bool loop = false, float customVolume = 1.0f, float stopLoopAfter = 0)
	{
        source = null;

        // An unknown name, or effects being disabled globally, returns false and leaves source
        // null.
        if (!mSFX.ContainsKey(soundName) || !CGameManager.canPlaySFX)
			return false;

        source = GetSource();
        // customVolume scales the effective volume, e.g. 0.5 × 0.4 = 0.2. A later SetVolumeSFX
        // resets active sources to SFXVolume without this factor.
        source.volume = customVolume * SFXVolume;
        source.clip = mSFX[soundName];
        source.loop = loop;
        source.Play();
        ++mSourceNums[soundName];

        // A one-shot recycles when the clip ends. A loop is recycled only if stopLoopAfter is
        // positive; otherwise it plays until StopSFX or StopSFXAll.
        if (!loop)
        {
            // The timer is stored so RecycleNow can cancel it; a reused source overwrites its old
            // entry.
            mpRecycleTimers[source] = StartCoroutine(Recycle(source, source.clip.length));
        }
        else if(stopLoopAfter > 0)
        {
            mpRecycleTimers[source] = StartCoroutine(Recycle(source, stopLoopAfter));
        }

		return true;
	}

    public bool StopSFX(string soundName)
    {
        if (!mSFX.ContainsKey(soundName))
            return false;

        // Only the first active source with this clip is stopped, even if several are playing it.
        for (int i = 0; i < mpSourceActive.Count; ++i)
        {
            if (mpSourceActive[i] != null && mpSourceActive[i].clip == mSFX[soundName])
            {
                RecycleNow(mpSourceActive[i]);
                return true;
            }
        }
        return false;
    }

	public void SetVolumeSFX(float volume)
	{
        mnSFXVolume = Mathf.Clamp01(volume);

        foreach (UIPlaySound button in uiButtonSound)
        {
            button.volume = this.SFXVolume;
        }

        AudioSource source;
        for (int i = 0; i < mpSourceActive.Count; ++i)
        {
            source = mpSourceActive[i];
            if (source != null && mSFX.ContainsKey(source.clip.name))
            {
                source.volume = this.SFXVolume;
            }
        }
	}

    public void StopSFXAll()
    {
        AudioSource source;

        // Recycle with zero time finishes inside StartCoroutine and removes the source from
        // mpSourceActive, so the loop walks backwards to keep the remaining indices valid.
        for (int i = mpSourceActive.Count - 1; i >= 0; --i)
        {
            source = mpSourceActive[i];

            if (source != null && mSFX.ContainsKey(source.clip.name))
            {
                RecycleNow(source);
            }
        }
    }

    public void SetVolumeMusic(float volume)
    {
        mnMusicVolume = Mathf.Clamp01(volume);

		if(DynamicMusic.instance)
		{
			DynamicMusic.instance.UpdateVolume();
		}
    }
		
	private AudioSource GetSource()
	{
		AudioSource audioSource;
		// Pooled sources are reused first-in first-out. The pool grows to the peak number of
		// concurrent sounds, and its components are never destroyed.
		if (this.mpSourceBuffer.Count > 0)
		{
			audioSource = this.mpSourceBuffer[0];
			this.mpSourceBuffer.RemoveAt(0);
		}
		else
		{
			audioSource = base.gameObject.AddComponent<AudioSource>();
		}
		audioSource.enabled = true;
		this.mpSourceActive.Add(audioSource);
		return audioSource;
	}

    private void RecycleNow(AudioSource source)
    {
        Coroutine timer;
        // The pending timed Recycle must be stopped, or it would fire later and recycle the source
        // a second time, possibly after it has been reused.
        if (mpRecycleTimers.TryGetValue(source, out timer) && timer != null)
        {
            StopCoroutine(timer);
        }
        StartCoroutine(Recycle(source, 0));
    }

    public IEnumerator Recycle(AudioSource source, float time)
    {
        // With zero time there is no yield, so the whole recycle runs synchronously within
        // StartCoroutine.
        if (time > 0)
        {
            yield return new WaitForSeconds(time);
        }
        source.Stop();
        source.enabled = false;
        source.loop = false;
        mSourceNums[source.clip.name]--;
        this.mpSourceBuffer.Add(source);
        this.mpSourceActive.Remove(source);
    }

    public bool IsPlaying(string soundName)
    {
        // This reads the bookkeeping counts, not AudioSource.isPlaying.
        return mSourceNums.ContainsKey(soundName) && mSourceNums[soundName] > 0;
    }

    public void SetVolumeMaster(float volume)
    {
        // The value is clamped to 0–1 before the setter pushes it to the effects and the music.
        this.MasterVolume = Mathf.Clamp01(volume);
    }
}
