/*
 * Sends speech to NVDA through its native controller client. Initialize first adds game folders to
 * the process PATH so the DLL can be found, then probes whether NVDA is running; a false result
 * tells the caller to try another backend. After that, IsAvailable re-probes on every read, Speak
 * can cancel current speech before queueing text, and every native call is wrapped so failures
 * become false or are ignored.
 */
namespace PlagueIncAccess.ScreenReader
{
    using System;
    using System.Runtime.InteropServices;

    // Talks directly to nvdaControllerClient64.dll.
    public sealed class NvdaBackend : IScreenReaderBackend
    {
        /// <summary>
        /// DllImport binds lazily, so a missing DLL shows up as DllNotFoundException at the first
        /// call rather than when the class loads.
        /// </summary>
        private const string DLL = "nvdaControllerClient64.dll";

        // ----- P/Invoke -----

        [DllImport(DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int nvdaController_speakText(
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern int nvdaController_cancelSpeech();

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern int nvdaController_testIfRunning();

        [DllImport(DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int nvdaController_brailleMessage(
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        // ----- IScreenReaderBackend -----

        public string Name => "NVDA";
        /// <summary>
        /// Makes a native call on each read; an exception maps to 1, which reads as not available.
        /// </summary>
        public bool IsAvailable => SafeTestRunning() == 0;

        public bool Initialize()
        {
            // Native libraries are looked up through the process's working
            // directory and PATH, not the folder the mod lives in. Append the
            // Managed folder (and its Accessibility subfolder, if present) to
            // PATH before calling any nvdaController_* function.
            try
            {
                // Built from the current working directory, so these paths only point at the
                // game's folders when the game was started from its install folder.
                var gameDir = System.IO.Directory.GetCurrentDirectory();
                var dataDir = System.IO.Path.Combine(gameDir, "PlagueIncEvolved_Data");
                var managedDir = System.IO.Path.Combine(dataDir, "Managed");
                var a11yDir = System.IO.Path.Combine(managedDir, "Accessibility");

                AppendToPath(managedDir);
                if (System.IO.Directory.Exists(a11yDir)) AppendToPath(a11yDir);

                PIALog.Info($"NvdaBackend: PATH augmented with managed=[{managedDir}] accessibility=[{a11yDir}]");
            }
            catch (Exception ex)
            {
                // A PATH failure is only logged; the probe below still runs and can succeed if the
                // DLL is already findable.
                PIALog.Error("NvdaBackend.PATH augment failed", ex);
            }

            try
            {
                var rc = nvdaController_testIfRunning();
                PIALog.Info($"NvdaBackend: nvdaController_testIfRunning => {rc} (0 means NVDA is running)");
                // Any non-zero code, not only 1, is treated as NVDA not running.
                return rc == 0;
            }
            catch (DllNotFoundException dnfe)
            {
                PIALog.Warn(
                    $"NvdaBackend: nvdaControllerClient64.dll not found ({dnfe.Message}). " +
                    "Falling through to Tolk/SAPI.");
                return false;
            }
            catch (Exception ex)
            {
                PIALog.Error("NvdaBackend.Initialize", ex);
                return false;
            }
        }

        private static int SafeTestRunning()
        {
            try { return nvdaController_testIfRunning(); }
            catch { return 1; }
        }

        /// <summary>
        /// Adds <paramref name="dir"/> to the process PATH environment
        /// variable if it isn't already present.
        /// </summary>
        private static void AppendToPath(string dir)
        {
            var path = Environment.GetEnvironmentVariable("PATH",
                System.EnvironmentVariableTarget.Process) ?? "";
            // A case-insensitive substring match: any PATH text containing dir counts as already
            // present, and nothing is appended.
            if (path.IndexOf(dir, StringComparison.OrdinalIgnoreCase) >= 0) return;
            Environment.SetEnvironmentVariable("PATH",
                path + ";" + dir,
                System.EnvironmentVariableTarget.Process);
        }

        public bool Speak(string text, bool interrupt)
        {
            // Empty text returns false without touching the native library.
            if (string.IsNullOrEmpty(text)) return false;
            try
            {
                // Interrupt is a separate cancel before speaking; its return code is ignored.
                if (interrupt) nvdaController_cancelSpeech();
                var rc = nvdaController_speakText(text);
                // NVDA returns 0 when the text was queued, non-zero on errors.
                return rc == 0;
            }
            catch
            {
                // Any exception, a missing DLL included, is reported as a failed speak.
                return false;
            }
        }

        public void Cancel()
        {
            try { nvdaController_cancelSpeech(); }
            catch { /* ignore */ }
        }

        public void Shutdown()
        {
            // Controller client is stateless — nothing to release.
        }
    }
}
