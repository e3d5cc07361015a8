using System;
using System.IO;

namespace PlagueIncAccess
{
    /// <summary>
    /// The layer's log file, pia-log.txt, in the folder AccessibilityMgr.Initialize picks (the
    /// current directory when it finds none). Every line is also written through Debug.Log.
    /// </summary>
    public static class PIALog
    {
        static readonly object s_lock = new object();
        static string s_path;

        /// <summary>The folder the log is written in; config.json is read from there too.</summary>
        public static string Folder { get; private set; }

        public static void Init(string dir)
        {
            lock (s_lock)
            {
                Folder = string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir;
                s_path = Path.Combine(Folder, "pia-log.txt");
                // A new run starts a new file.
                try { File.WriteAllText(s_path, string.Empty); } catch { s_path = null; }
            }
        }

        public static void Info(string message) { Write("INFO", message); }
        public static void Warn(string message) { Write("WARN", message); }
        public static void Error(string message) { Write("ERROR", message); }
        public static void Error(string message, Exception ex) { Write("ERROR", message + ": " + ex); }

        static void Write(string level, string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + message;
            lock (s_lock)
            {
                if (s_path == null) return;
                // Logging must never throw into the caller.
                try { File.AppendAllText(s_path, line + Environment.NewLine); } catch { }
            }
        }
    }
}
