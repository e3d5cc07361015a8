/*
 * Holds the game's option state as one persistent singleton that loads at startup from PlayerPrefs
 * and a video config text file, and writes both back when SavePrefs is called. Video options live
 * in CVideoSettings and are serialised to VideoConfig.txt under the persistent data path. General,
 * audio and language options go to PlayerPrefs keys. Scene objects register here as tooltips,
 * interface pieces, dynamics or particle objects, and their active state follows the matching
 * option. Setters that take EState store true only for On.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class COptionsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
    /// </summary>
    public static COptionsManager instance;
    public CVideoSettings videoSettings = new CVideoSettings();
    /// <summary>
    /// A set, so registering the same tooltip twice keeps one entry; UnregisterTooltip is the only
    /// way out.
    /// </summary>
    private HashSet<TooltipBase> tooltipObjects = new HashSet<TooltipBase>();
    /// <summary>
    /// Destroyed entries are not removed when destroyed; they are purged before each bulk SetActive
    /// and on each registration.
    /// </summary>
    private HashSet<GameObject> interfaceObjects = new HashSet<GameObject>();
    public bool mbAutoPause = true;
    public bool mbBackPause = true;
    public bool mbExtraPopups = true;
    private EState meTooltips;
    private EInterfaceType meInterfaceType;
    public float mouseSensivity;
    public float keySensivity;
    public bool mbPityMode;
    /// <summary>
    /// Objects switched by the dynamic-effects option; AddDynamicsObject is the only adder here and
    /// nothing here removes entries.
    /// </summary>
    internal List<GameObject> mpDynamicsObjects = new List<GameObject>();
    internal List<GameObject> mpParticlesObjects = new List<GameObject>();

    public string version
    {
        get
        {
            return Application.version;
        }
    }

    public EState AutoPause
    {
        set
        {
            this.mbAutoPause = value == EState.On;
        }
    }

    public EState BackgroundPause
    {
        set
        {
            this.mbBackPause = value == EState.On;
        }
    }

    public EState ExtraPopups
    {
        set
        {
            this.mbExtraPopups = value == EState.On;
            // With no current game the flag is only stored; a running game is told at once so its
            // popups follow the new value.
            IGame game = CGameManager.game;
            if (game == null)
                return;
            game.UpdateExtraPopups(this.mbExtraPopups);
        }
    }

    public EState Tooltips
    {
        get
        {
            return this.meTooltips;
        }
        set
        {
            this.meTooltips = value;
            foreach (TooltipBase current in this.tooltipObjects)
            {
                // Tooltips flagged ignoreOptionsSettings keep whatever active state they already
                // have.
                if (!current.ignoreOptionsSettings)
                    current.gameObject.SetActive(this.meTooltips == EState.On);
            }
        }
    }

    public EInterfaceType InterfaceType
    {
        get
        {
            return this.meInterfaceType;
        }
        set
        {
            this.meInterfaceType = value;
            // Unity objects that were destroyed compare equal to null, and calling SetActive on
            // one would throw, so they are dropped first.
            this.interfaceObjects.RemoveWhere(o => o == null);
            foreach (GameObject current in this.interfaceObjects)
                current.SetActive(this.meInterfaceType == EInterfaceType.Full);
        }
    }

    public EState ShowDynamics
    {
        get
        {
            return this.videoSettings.dynamicEffects;
        }
        set
        {
            // Only stores the choice; registered objects switch when SavePrefs or LoadPrefs later
            // calls SetDynamics.
            this.videoSettings.dynamicEffects = value;
        }
    }

    public void AddDynamicsObject(GameObject ob)
    {
        if (ob == null)
            return;
        this.mpDynamicsObjects.Add(ob);
        // A late-registered object takes the current setting at once, so it matches objects
        // already registered.
        ob.SetActive(this.videoSettings.dynamicEffects == EState.On);
    }

    public void AddParticlesObject(GameObject object_)
    {
        if (object_ == null)
            return;
        this.mpParticlesObjects.Add(object_);
        object_.SetActive(this.videoSettings.particleEffects == EState.On);
    }

    public EState ShowParticles
    {
        get
        {
            return this.videoSettings.particleEffects;
        }
        set
        {
            // Like ShowDynamics, this only stores the value until the next save or load applies
            // it.
            this.videoSettings.particleEffects = value;
        }
    }

    public float MouseSensivityConverted
    {
        get
        {
            // The stored value is 0..1 when set through this property, so the reported value is
            // 0.1..1.1; setting 1.5 stores 1 and reads back 1.1.
            return this.mouseSensivity + 0.1f;
        }
        set
        {
            // The clamp applies only through this setter; writes straight to the public field or
            // loads from PlayerPrefs are not clamped.
            this.mouseSensivity = Mathf.Clamp01(value);
        }
    }

    public float KeySensivityConverted
    {
        get
        {
            return this.keySensivity + 0.1f;
        }
        set
        {
            this.keySensivity = Mathf.Clamp01(value);
        }
    }

    public EState PityMode
    {
        set
        {
            this.mbPityMode = value == EState.On;
            if (!this.mbPityMode)
                return;
            // Turning pity mode on stores status BACTERIA_-1, which GetPityModeStatus reports as
            // -1 for every disease type; turning it off leaves the stored status as it was.
            this.SetPityModeStatus(Disease.EDiseaseType.BACTERIA, -1);
        }
    }

    private void Awake()
    {
        // A second copy arriving with a new scene removes itself, so the first instance and its
        // loaded state stay in use.
        if (COptionsManager.instance != null)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
        else
        {
            COptionsManager.instance = this;
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
            // LoadInGamePrefs writes volumes to CSoundManager.instance, so that instance must
            // already exist when this runs.
            this.LoadPrefs();
        }
    }

    public void SetDynamics(bool isActive)
    {
        for (int index = 0; index < this.mpDynamicsObjects.Count; ++index)
            this.mpDynamicsObjects[index].SetActive(isActive);
    }

    public void SetParticles(bool isActive)
    {
        for (int index = 0; index < this.mpParticlesObjects.Count; ++index)
            this.mpParticlesObjects[index].SetActive(isActive);
    }

    public void ResetPityMode()
    {
        // After this, GetPityModeStatus returns 0 for every type until a new status is stored.
        PlayerPrefs.DeleteKey("Pity_Mode_Popup_Status");
    }

    public void SetPityModeStatus(Disease.EDiseaseType type, int completed)
    {
        // Stored as the enum name, an underscore and the count, for example BACTERIA_3.
        PlayerPrefs.SetString("Pity_Mode_Popup_Status", type.ToString() + "_" + completed.ToString());
    }

    public int GetPityModeStatus(Disease.EDiseaseType type)
    {
        // No stored status, or an empty one, means 0 for any type.
        string status = PlayerPrefs.GetString("Pity_Mode_Popup_Status", "");
        if (string.IsNullOrEmpty(status))
            return 0;
        string[] parts = status.Split(new char[1]
        {
      '_'
        }, StringSplitOptions.RemoveEmptyEntries);
        // With BACTERIA_3 stored, parts are BACTERIA and 3: asking for BACTERIA returns 3 and any
        // other type returns 0.
        if (parts.Length >= 2)
        {
            int result = 0;
            // A count that does not parse leaves result at 0.
            int.TryParse(parts[1], out result);
            // A negative count is returned whatever type is asked for, before the type name is
            // compared.
            if (result < 0)
                return result;
            if (parts[0] == type.ToString())
                return result;
        }
        return 0;
    }

    /// <summary>
    /// Writes every option to PlayerPrefs, applies the runtime, quality and effect settings
    /// immediately, then writes the video settings to the config file and mirrors them in
    /// PlayerPrefs.
    /// </summary>
    public void SavePrefs()
    {
        PlayerPrefs.SetString("Pref_Accessability_Language", CLocalisationManager.ActiveLanguage);
        PlayerPrefs.SetFloat("Pref_Audio_MasterVolume", CSoundManager.instance.MasterVolume);
        PlayerPrefs.SetFloat("Pref_Audio_MusicVolume", CSoundManager.instance.MusicVolumeBase);
        PlayerPrefs.SetFloat("Pref_Audio_SFXVolume", CSoundManager.instance.SFXVolumeBase);
        PlayerPrefs.SetInt("Pref_General_BackPause", !this.mbBackPause ? 0 : 1);
        PlayerPrefs.SetInt("Pref_General_AutoPause", !this.mbAutoPause ? 0 : 1);
        PlayerPrefs.SetInt("Pref_General_ExtraPopups", !this.mbExtraPopups ? 0 : 1);
        PlayerPrefs.SetString("Pref_General_Interface", this.meInterfaceType.ToString());
        PlayerPrefs.SetString("Pref_General_Tooltip", this.meTooltips.ToString());
        PlayerPrefs.SetFloat("Pref_General_Mouse_Sensitivity", this.mouseSensivity);
        PlayerPrefs.SetFloat("Pref_General_Key_Sensitivity", this.keySensivity);
        PlayerPrefs.SetInt("Pref_General_PityMode", !this.mbPityMode ? 0 : 1);
        // The game keeps running while unfocused when background pause is off, and always during a
        // multiplayer game.
        Application.runInBackground = !this.mbBackPause || CGameManager.IsMultiplayerGame;
        // Stores the inverse of the back-pause flag: 1 means run in background.
        PlayerPrefs.SetInt("isRunInBG", !this.mbBackPause ? 1 : 0);
        // The enum's underlying value is used directly as the frame rate, sample count and vSync
        // count.
        Application.targetFrameRate = (int)this.videoSettings.targetFps;
        QualitySettings.antiAliasing = (int)this.videoSettings.msaaLevel;
        QualitySettings.vSyncCount = (int)this.videoSettings.vSync;
        QualitySettings.anisotropicFiltering = this.videoSettings.anisotropicFiltering;
        this.SetDynamics(this.videoSettings.dynamicEffects == EState.On);
        this.SetParticles(this.videoSettings.particleEffects == EState.On);
        string data = DataExporter.SerializeData<CVideoSettings>(this.videoSettings, "videooptions", ":");
        // Only UnauthorizedAccessException is caught and logged; other IO exceptions leave this
        // method.
        try
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "VideoConfig.txt"), data);
        }
        catch (UnauthorizedAccessException ex)
        {
            UnityEngine.Debug.LogError(ex.Message);
        }
        // These mirrored keys are what LoadPrefs reads when no config file exists but
        // Pref_Video_ResolutionW does.
        PlayerPrefs.SetString("Pref_General_PlayVideo", this.videoSettings.playVideo.ToString());
        PlayerPrefs.SetString("Pref_Video_Dynamics", this.videoSettings.dynamicEffects.ToString());
        PlayerPrefs.SetString("Pref_Video_Particles", this.videoSettings.particleEffects.ToString());
        PlayerPrefs.SetInt("Pref_Video_ResolutionW", this.videoSettings.windowWidth);
        PlayerPrefs.SetInt("Pref_Video_ResolutionH", this.videoSettings.windowHeight);
        PlayerPrefs.SetString("Pref_Video_WindowMode", this.videoSettings.windowMode.ToString());
        PlayerPrefs.SetString("Pref_Video_AA", this.videoSettings.msaaLevel.ToString());
        PlayerPrefs.SetString("Pref_Video_Anisotropic", this.videoSettings.anisotropicFiltering.ToString());
        PlayerPrefs.SetString("Pref_Video_FPS", this.videoSettings.targetFps.ToString());
        PlayerPrefs.SetString("Pref_Video_VSync", this.videoSettings.vSync.ToString());
    }

    /// <summary>
    /// Fills videoSettings from the persistent config file, then a VideoConfig.txt relative to the
    /// working directory, then the mirrored PlayerPrefs keys, then the bundled default resource. It
    /// then loads the other options, settles the resolution, applies the settings and rewrites the
    /// persistent config file.
    /// </summary>
    public void LoadPrefs()
    {
        var writeConfig = false;
        var writeDefaultConfig = false;
        var configPath = Path.Combine(Application.persistentDataPath, "VideoConfig.txt");
        var localConfigPath = "VideoConfig.txt";
        try
        {
            if (File.Exists(configPath))
            {
                writeConfig = true;
                using (var streamReader = new StreamReader(configPath))
                {
                    // ReadToEnd consumes the whole stream, so the body runs once for a non-empty
                    // file and not at all for an empty one.
                    while (streamReader.Peek() >= 0)
                    {
                        string configText = streamReader.ReadToEnd();
                        DataImporter.UnserializeData<CVideoSettings>(this.videoSettings, configText, "videooptions", false);
                    }
                }
            }
            else if (File.Exists(localConfigPath))
            {
                writeConfig = true;
                using (var streamReader = new StreamReader(localConfigPath))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        string configText = streamReader.ReadToEnd();
                        DataImporter.UnserializeData<CVideoSettings>(this.videoSettings, configText, "videooptions", false);
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("Config file not detected creating default");
                // The width key stands in for the whole mirrored set; a missing or unparsable key
                // among the rest throws into the catch below.
                if (PlayerPrefs.HasKey("Pref_Video_ResolutionW"))
                {
                    this.videoSettings.dynamicEffects = (EState)Enum.Parse(typeof(EState), PlayerPrefs.GetString("Pref_Video_Dynamics"));
                    this.videoSettings.particleEffects = (EState)Enum.Parse(typeof(EState), PlayerPrefs.GetString("Pref_Video_Particles"));
                    this.videoSettings.windowWidth = PlayerPrefs.GetInt("Pref_Video_ResolutionW");
                    this.videoSettings.windowHeight = PlayerPrefs.GetInt("Pref_Video_ResolutionH");
                    this.videoSettings.windowMode = (EWindowedType)Enum.Parse(typeof(EWindowedType), PlayerPrefs.GetString("Pref_Video_WindowMode"));
                    this.videoSettings.msaaLevel = (EAntiAliasing)Enum.Parse(typeof(EAntiAliasing), PlayerPrefs.GetString("Pref_Video_AA"));
                    this.videoSettings.anisotropicFiltering = (AnisotropicFiltering)Enum.Parse(typeof(AnisotropicFiltering), PlayerPrefs.GetString("Pref_Video_Anisotropic"));
                    this.videoSettings.targetFps = (ETargetFPS)Enum.Parse(typeof(ETargetFPS), PlayerPrefs.GetString("Pref_Video_FPS"));
                    this.videoSettings.vSync = (EVSync)Enum.Parse(typeof(EVSync), PlayerPrefs.GetString("Pref_Video_VSync"));
                    this.videoSettings.playVideo = (EState)Enum.Parse(typeof(EState), PlayerPrefs.GetString("Pref_General_PlayVideo"));
                }
                else
                {
                    var defaultConfig = Resources.Load("Data/Config/VideoConfig") as TextAsset;
                    // Writing the default first means the recursive call finds the persistent file
                    // and takes the first branch, doing the full load, resolution check and
                    // rewrite itself.
                    File.WriteAllText(configPath, defaultConfig.text);
                    this.LoadPrefs();
                    // Back in the outer call the default text is applied again over what the inner
                    // call loaded.
                    DataImporter.UnserializeData<CVideoSettings>(this.videoSettings, defaultConfig.text, "videooptions", false);
                }
                // Marks the source as a default, so the code below uses the current screen size
                // rather than a saved resolution.
                writeDefaultConfig = true;
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and loading goes on with whatever videoSettings already holds.
            UnityEngine.Debug.Log(ex.Message);
        }
        // Runs after the try, so it happens whichever source the video settings came from.
        this.LoadInGamePrefs();
        if (writeConfig && !writeDefaultConfig)
        {
            // A saved resolution is raised to at least 800x600 before it is checked.
            this.videoSettings.windowWidth = Mathf.Max(this.videoSettings.windowWidth, 800);
            this.videoSettings.windowHeight = Mathf.Max(this.videoSettings.windowHeight, 600);
            Resolution[] resolutions = Screen.resolutions;
            bool widthSupported = false;
            bool heightSupported = false;
            // Width and height are matched separately, against any supported mode: 1280x720 passes
            // if one mode is 1280 wide and another is 720 high.
            foreach (Resolution resolution in resolutions)
            {
                if (this.videoSettings.windowWidth == resolution.width)
                    widthSupported = true;
                if (this.videoSettings.windowHeight == resolution.height)
                    heightSupported = true;
            }
            if (widthSupported && heightSupported)
            {
                UnityEngine.Debug.Log("Setting resolution: " + this.videoSettings.windowWidth + "x" + this.videoSettings.windowHeight);
                Screen.SetResolution(this.videoSettings.windowWidth, this.videoSettings.windowHeight, this.videoSettings.windowMode == EWindowedType.Fullscreen);
            }
            else
            {
                // An unsupported size is replaced by the current screen size rather than applied.
                this.videoSettings.windowWidth = Screen.width;
                this.videoSettings.windowHeight = Screen.height;
                UnityEngine.Debug.Log("Could not find supported resolution, using native: " + this.videoSettings.windowWidth + "x" + this.videoSettings.windowHeight);
            }
        }
        else
        {
            // Reached for PlayerPrefs or bundled defaults, and when no source was found.
            this.videoSettings.windowWidth = Screen.width;
            this.videoSettings.windowHeight = Screen.height;
            UnityEngine.Debug.Log("Found native resolution: " + this.videoSettings.windowWidth + "x" + this.videoSettings.windowHeight);
        }
        Application.runInBackground = !this.mbBackPause || CGameManager.IsMultiplayerGame;
        PlayerPrefs.SetInt("isRunInBG", !this.mbBackPause ? 1 : 0);
        Application.targetFrameRate = (int)this.videoSettings.targetFps;
        QualitySettings.antiAliasing = (int)this.videoSettings.msaaLevel;
        QualitySettings.vSyncCount = (int)this.videoSettings.vSync;
        QualitySettings.anisotropicFiltering = this.videoSettings.anisotropicFiltering;
        this.SetDynamics(this.videoSettings.dynamicEffects == EState.On);
        this.SetParticles(this.videoSettings.particleEffects == EState.On);
        var data = DataExporter.SerializeData<CVideoSettings>(this.videoSettings, "videooptions", ":");
        // The merged result is written back each load, so the persistent file reflects the clamped
        // or native resolution.
        File.WriteAllText(configPath, data);
    }

    public void LoadInGamePrefs()
    {
        // On first run the language is forced to English and the flag is set, so later runs read
        // the saved language.
        if (PlayerPrefs.GetInt("Pref_Accessability_Language_Initialise", 0) == 0)
        {
            PlayerPrefs.SetInt("Pref_Accessability_Language_Initialise", 1);
            CLocalisationManager.ActiveLanguage = "English";
        }
        else
            CLocalisationManager.ActiveLanguage = PlayerPrefs.GetString("Pref_Accessability_Language", "English");
        CSoundManager.instance.MasterVolume = PlayerPrefs.GetFloat("Pref_Audio_MasterVolume", 1f);
        CSoundManager.instance.MusicVolume = PlayerPrefs.GetFloat("Pref_Audio_MusicVolume", 1f);
        CSoundManager.instance.SFXVolume = PlayerPrefs.GetFloat("Pref_Audio_SFXVolume", 1f);
        this.mbBackPause = PlayerPrefs.GetInt("Pref_General_BackPause", 1) == 1;
        this.mbAutoPause = PlayerPrefs.GetInt("Pref_General_AutoPause", 1) == 1;
        this.mbExtraPopups = PlayerPrefs.GetInt("Pref_General_ExtraPopups", 1) == 1;
        // A default of 0.9 reads back as 1.0 through the converted properties.
        this.mouseSensivity = PlayerPrefs.GetFloat("Pref_General_Mouse_Sensitivity", 0.9f);
        this.keySensivity = PlayerPrefs.GetFloat("Pref_General_Key_Sensitivity", 0.9f);
        this.mbPityMode = PlayerPrefs.GetInt("Pref_General_PityMode", 0) == 1;
        string prefValue = PlayerPrefs.GetString("Pref_General_Interface", EInterfaceType.Full.ToString());
        // A stored string naming no enum member makes Enum.Parse throw.
        this.meInterfaceType = (EInterfaceType)Enum.Parse(typeof(EInterfaceType), prefValue);
        prefValue = PlayerPrefs.GetString("Pref_General_PlayVideo", EState.On.ToString());
        this.videoSettings.playVideo = (EState)Enum.Parse(typeof(EState), prefValue);
        prefValue = PlayerPrefs.GetString("Pref_General_Tooltip", EState.On.ToString());
        this.meTooltips = (EState)Enum.Parse(typeof(EState), prefValue);
    }

    public bool IsCurrentVersion()
    {
        // Without a stored version the default 0.0 is compared with Application.version.
        return PlayerPrefs.GetString("Version_Number", "0.0") == this.version;
    }

    public void SetVersion()
    {
        PlayerPrefs.SetString("Version_Number", this.version);
    }

    public bool IsLocalisationAccepted()
    {
        return PlayerPrefs.GetInt("Localisation_Accept", 0) == 1;
    }

    public void SetLocalisationAccepted(bool isAccepted)
    {
        PlayerPrefs.SetInt("Localisation_Accept", !isAccepted ? 0 : 1);
    }

    /// <summary>
    /// Keeps an active language that exists; otherwise takes the Steam game language through the
    /// conversion, falling back to English, and saves the choice.
    /// </summary>
    public void StatsLoaded()
    {
        string activeLanguage = CLocalisationManager.ActiveLanguage;
        if (!string.IsNullOrEmpty(activeLanguage) && CLocalisationManager.LanguageExists(activeLanguage))
            return;
        string language = null;
        string currentGameLanguage = Steamworks.SteamApps.GetCurrentGameLanguage();
        if (!string.IsNullOrEmpty(currentGameLanguage))
            language = CLocalisationManager.SteamLanguageConversion(currentGameLanguage);
        if (string.IsNullOrEmpty(language))
        {
            language = "English";
        }
        UnityEngine.Debug.Log("SET ACTIVE LANGUAGE: " + language);
        CLocalisationManager.ActiveLanguage = language;
        PlayerPrefs.SetString("Pref_Accessability_Language", language);
    }

    /// <summary>
    /// Fills English only when no language is set, and does not save it to PlayerPrefs.
    /// </summary>
    public void StatsNotLoaded()
    {
        if (!string.IsNullOrEmpty(CLocalisationManager.ActiveLanguage))
            return;
        CLocalisationManager.ActiveLanguage = "English";
    }

    public void RegisterTooltip(TooltipBase tooltip)
    {
        this.tooltipObjects.Add(tooltip);
        if (tooltip.ignoreOptionsSettings)
            return;
        // The new tooltip takes the current tooltip option at once unless it ignores options.
        tooltip.gameObject.SetActive(this.Tooltips == EState.On);
    }

    public void UnregisterTooltip(TooltipBase tooltip)
    {
        this.tooltipObjects.Remove(tooltip);
    }

    /// <summary>
    /// Interface objects are shown only for the Full interface type; no unregister exists here, so
    /// destroyed objects are dropped from the set on register and on interface type change.
    /// </summary>
    public void RegisterInterface(GameObject interface_)
    {
        this.interfaceObjects.RemoveWhere(o => o == null);
        this.interfaceObjects.Add(interface_);
        // The new object is shown at once only if the interface type is Full.
        interface_.SetActive(this.InterfaceType == EInterfaceType.Full);
    }
}
