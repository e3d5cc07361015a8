using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

    /// <summary>This checkout's folders, found upward from the test's build.</summary>
    static class Checkout
    {
        internal static readonly string Root = Up(AppContext.BaseDirectory);
        /// <summary>The shipped resources folder, which the game's loaders read from.</summary>
        internal static readonly string Resources = Path.Combine(Root, "002_BravoVel", "Resources");
        static string Up(string dir) => File.Exists(Path.Combine(dir, "Game.sln")) ? dir : Up(Path.GetDirectoryName(dir));
    }

    /// <summary>The start program's own build (start/bin/CONFIG/TFM/start.dll, beside this test's), run on keys.</summary>
    static class StartProgramRun
    {
        internal static string Path()
        {
            string tfmDir = AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return System.IO.Path.Combine(Checkout.Root, "start", "bin", System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(tfmDir)), System.IO.Path.GetFileName(tfmDir), "start.dll");
        }

        /// <summary>What the program speaks for the keys (one a line) and writes to standard error, with a
        /// fresh data folder deleted afterwards unless the caller gives its own; env adds (or, with null, removes) variables.</summary>
        internal static (string[] spoken, string errors) Run(string keys, IDictionary<string, string> env = null, string dataFolder = null, int timeoutMs = 120000)
        {
            string data = dataFolder ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-run-test-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path());
            psi.Environment["GAME_DATA_DIR"] = data;
            foreach (var v in env ?? new Dictionary<string, string>())
                if (v.Value == null) psi.Environment.Remove(v.Key); else psi.Environment[v.Key] = v.Value;
            try
            {
                using Process program = Process.Start(psi);
                var errors = program.StandardError.ReadToEndAsync();
                program.StandardInput.Write(keys);
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(timeoutMs), "the program did not end after its input");
                Assert.Equal(0, program.ExitCode);
                return (output.Split('\n', StringSplitOptions.RemoveEmptyEntries), errors.Result);
            }
            finally
            {
                if (dataFolder == null && Directory.Exists(data)) Directory.Delete(data, true);
            }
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
