// Stand-in for the Unity engine (UnityEngine): Application (data folder, quit, URLs, settings), SystemInfo (read from .NET) and SystemLanguage.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Environment variable that, when set, replaces the persistentDataPath folder (tests point it at a temporary folder).</summary>
        public const string DataDirVariable = "GAME_DATA_DIR";

        public static bool isPlaying => true;

        /// <summary>Held only; the frame loop's pace is EngineLoop.FrameDeltaTime.</summary>
        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        /// <summary>The version of the program that started (its entry assembly), "1.0" if it has none.</summary>
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0";

        /// <summary>The user's data folder for the game, created on first use: $GAME_DATA_DIR if set, otherwise
        /// "BravoVel" under the user's local application data (~/.local/share on Linux).</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(DataDirVariable);
                if (string.IsNullOrEmpty(dir))
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                    if (string.IsNullOrEmpty(root)) root = Path.Combine(AppContext.BaseDirectory, "UserData");
                    dir = Path.Combine(root, "BravoVel");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Nothing is opened: the address is written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Saves PlayerPrefs and stops EngineLoop.Run after the current frame.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }
    }

    /// <summary>Machine facts from .NET; there is no graphics device, so the graphics entries are fixed placeholders.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "None";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "None";
        public static int graphicsDeviceID => 0;
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 16384;
    }

    public enum SystemLanguage
    {
        English, French, German, Italian, Japanese, Norwegian, Polish, Portuguese, Russian, Spanish, Turkish,
        ChineseSimplified, ChineseTraditional, Korean, Unknown,
    }
}
