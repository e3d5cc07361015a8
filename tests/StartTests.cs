using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>The start program's own build (start/bin/CONFIG/TFM/start.dll), beside this test's.</summary>
        internal static string StartProgram()
        {
            string tfmDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string tfm = Path.GetFileName(tfmDir);
            string config = Path.GetFileName(Path.GetDirectoryName(tfmDir));
            string dir = tfmDir;
            while (dir != null && !File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            Assert.NotNull(dir);
            return Path.Combine(dir, "start", "bin", config, tfm, "start.dll");
        }

        [Fact]
        public void The_program_starts_on_the_main_menu_the_layer_announces_and_keys_from_its_input_drive_it()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-start-test-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(StartProgram());
            psi.Environment["GAME_DATA_DIR"] = data;
            try
            {
                using Process program = Process.Start(psi);
                var errors = program.StandardError.ReadToEndAsync();
                program.StandardInput.Write("Down\nno such key\nReturn\n");
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(60000), "the program did not end after its input");

                // Standard output carries only what the screen reader stand-in was given to speak.
                string[] spoken = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                Assert.Matches(@"^Main menu\. \d+ options\. ", spoken.First(l => l.StartsWith("Main menu.")));
                Assert.Contains("New game, 1 of ", string.Join("\n", spoken));
                Assert.StartsWith("Game mode. ", spoken.Last());
                Assert.Contains("\"no such key\"; skipped", errors.Result);
                Assert.Equal(0, program.ExitCode);
            }
            finally
            {
                if (Directory.Exists(data)) Directory.Delete(data, true);
            }
        }
    }
}
