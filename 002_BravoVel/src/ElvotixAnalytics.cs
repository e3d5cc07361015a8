using UnityEngine;

/// <summary>
/// Analytics host. Records nothing; it opens links and lends its object to coroutines.
/// </summary>
public class ElvotixAnalytics : MonoBehaviour
{
    static ElvotixAnalytics s_instance;

    public static ElvotixAnalytics instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("ElvotixAnalytics");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<ElvotixAnalytics>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        s_instance = this;
    }

    public static void OpenURL(string url)
    {
        if (!url.Contains("://"))
        {
            url = "https://" + url;
        }
        Application.OpenURL(url);
    }
}
