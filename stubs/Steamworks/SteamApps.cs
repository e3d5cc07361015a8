// Stand-in for the Steam client API (Steamworks): SteamApps, app ownership and language; nothing is owned.
namespace Steamworks
{
    public static class SteamApps
    {
        /// <summary>Always false: no DLC is owned or installed.</summary>
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return false;
        }

        /// <summary>Always false: no other app is owned.</summary>
        public static bool BIsSubscribedApp(AppId_t appID)
        {
            return false;
        }

        /// <summary>Empty: Steam reports no language, so the game picks its own default.</summary>
        public static string GetCurrentGameLanguage()
        {
            return string.Empty;
        }
    }
}
