using System;
using System.Collections.Generic;
using System.Threading;
using PlagueIncAccess.ScreenReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestEnvironment
    {
        // Saves, PlayerPrefs and player progress go to a fresh folder of this test run, never
        // to the user's own data folder.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
            System.IO.Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        }
    }

    /// <summary>A screen reader that records what it is asked to say; Hold makes Speak wait.</summary>
    sealed class RecordingReader : IScreenReaderBackend
    {
        readonly bool _works;
        public readonly List<string> Spoken = new List<string>();
        public int Cancels;
        public readonly ManualResetEventSlim Hold = new ManualResetEventSlim(true);
        public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(false);

        public RecordingReader(string name, bool works = true) { Name = name; _works = works; }

        public string Name { get; }
        public bool IsAvailable => _works;
        public bool Initialize() => _works;
        public bool Speak(string text, bool interrupt)
        {
            Entered.Set();
            Hold.Wait(5000);
            lock (Spoken) Spoken.Add(text);
            return true;
        }
        public void Cancel() { Interlocked.Increment(ref Cancels); }
        public void Shutdown() { }

        public string[] WaitFor(int count)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (Spoken) if (Spoken.Count >= count) return Spoken.ToArray();
                Thread.Sleep(10);
            }
            lock (Spoken) return Spoken.ToArray();
        }
    }
}
