using Steamworks;
using UnityEngine;

/// <summary>
/// The application's root object: hosts coroutines that must outlive screens, and answers which
/// expansions the player owns by asking Steam.
/// </summary>
public class Main : MonoBehaviour
{
    /// <summary>Store app id of the aliens expansion.</summary>
    static readonly AppId_t XenolithDLC = new AppId_t(4508320);
    /// <summary>No app id is known for the cure expansion, so Steam reports it as not owned.</summary>
    static readonly AppId_t CureDLC = AppId_t.Invalid;

    static Main s_instance;

    public static Main instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("Main");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<Main>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        s_instance = this;
    }

    public static bool HasCureDLC()
    {
        return SteamApps.BIsDlcInstalled(CureDLC);
    }

    public static bool HasXenolithDLC()
    {
        return SteamApps.BIsDlcInstalled(XenolithDLC);
    }
}
