using System;
using System.IO;
using Accessibility;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The program: loads the first scene, then runs the frame loop with keys read from standard
    /// input (UnityEngine.KeyScript) until Application.Quit, or the end of input once the speech
    /// queue is empty. What the accessibility layer speaks reaches standard output through the
    /// screen reader stand-in; logs go to standard error and the layer's log file. The game runs in
    /// its own folder (where it finds ScenarioCreator/), and its web hosts are answered by the web
    /// services stand-in on this machine unless GAME_WEB_SERVER already names a server.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string resources = DataFolder();
            string data = Environment.GetEnvironmentVariable(Application.DataDirVariable);
            if (!string.IsNullOrEmpty(data)) Environment.SetEnvironmentVariable(Application.DataDirVariable, Path.GetFullPath(data));
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(UnityEngine.Networking.UnityWebRequest.ServerVariable)))
            {
                var web = WebServices.WebServer.Start(Path.Combine(AppContext.BaseDirectory, "WebScenarios"), Path.Combine(Application.persistentDataPath, "WebServices"));
                Environment.SetEnvironmentVariable(UnityEngine.Networking.UnityWebRequest.ServerVariable, web.Address);
            }
            FirstScene.Load(resources);
            KeyScript.Run(Console.In, SpeechSettled);
            // Frames have stopped, so nothing new is queued: let the reader finish the last line.
            for (int i = 0; i < 100 && !SpeechQueue.IsEmpty(); i++) System.Threading.Thread.Sleep(20);
            System.Threading.Thread.Sleep(SpeechQueue.LongestDelayMs);
            return 0;
        }

        /// <summary>The game's shipped data folder: $GAME_RESOURCES, else 002_BravoVel/Resources in the
        /// working folder or one of the folders above it or above the program.</summary>
        static string DataFolder()
        {
            string set = Environment.GetEnvironmentVariable("GAME_RESOURCES");
            if (!string.IsNullOrEmpty(set)) return Path.GetFullPath(set);
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
                {
                    string candidate = Path.Combine(dir, "002_BravoVel", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "002_BravoVel", "Resources");
        }

        static DateTime s_quietSince = DateTime.UtcNow;

        /// <summary>True once the speech queue has stayed empty for a quarter of a second (the layer
        /// binds a new screen a frame after it shows, and the reader waits a little on some lines).</summary>
        static bool SpeechSettled()
        {
            if (!SpeechQueue.IsEmpty()) { s_quietSince = DateTime.UtcNow; return false; }
            return (DateTime.UtcNow - s_quietSince).TotalMilliseconds >= 250;
        }
    }
}
