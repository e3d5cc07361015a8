using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class GameDataTests
    {
        /// <summary>Runs the start program's build on these keys with a fresh data folder; returns what it spoke.</summary>
        static string[] Run(string keys)
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            string tfmDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string program = Path.Combine(dir, "start", "bin", Path.GetFileName(Path.GetDirectoryName(tfmDir)), Path.GetFileName(tfmDir), "start.dll");
            string data = Path.Combine(Path.GetTempPath(), "game-data-test-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("dotnet", program) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.Environment["GAME_DATA_DIR"] = data;
            try
            {
                using Process p = Process.Start(psi);
                p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(keys);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
            finally
            {
                if (Directory.Exists(data)) Directory.Delete(data, true);
            }
        }

        [Fact]
        public void The_quit_dialog_is_told_in_its_texts_and_a_locked_official_scenario_says_why_it_does_not_start()
        {
            string[] spoken = Run("Down\nUp\nEnd\nReturn\nwait 1\nEscape\nwait 1\n"
                + "Down\nUp\nHome\nReturn\nwait 1\nRight\nRight\nRight\nRight\nReturn\nwait 1\nRight\nwait 0.5\nHome\nwait 0.5\nReturn\nwait 1\n");
            Assert.Contains("Confirmation. Quit. Are you sure?. Choices: No. Yes.", spoken);
            Assert.Contains("Official Scenarios. 2 available. Left and right arrows cycle. Enter plays. Space reads details.", spoken);
            Assert.Equal("Long Summer, locked. Win an unlocked scenario to unlock it.", spoken.Last());
        }
    }
}
