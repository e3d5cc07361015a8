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
    /// screen reader stand-in; logs go to standard error and the layer's log file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            FirstScene.Load(DataFolder());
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
