/*
 * Speaks through Tolk.dll using cdecl P/Invoke. Initialize loads the library, applies the SAPI
 * choice given to the constructor, records the detected screen reader's name and counts as
 * available only when Tolk reports speech. IsAvailable gates Speak, Cancel and Shutdown, and
 * Shutdown clears it after unloading, so later calls return early until Initialize runs again.
 */
namespace PlagueIncAccess.ScreenReader
{
    using System;
    using System.Runtime.InteropServices;

    // Wraps Tolk.dll. Available only if the DLL ships alongside the mod —
    // otherwise another candidate backend is used.
    public sealed class TolkBackend : IScreenReaderBackend
    {
        private const string TOLK = "Tolk.dll";
        private const CallingConvention CC = CallingConvention.Cdecl;

        [DllImport(TOLK, CallingConvention = CC)] private static extern void Tolk_Load();
        [DllImport(TOLK, CallingConvention = CC)] private static extern void Tolk_Unload();
        /// <summary>
        /// Without a MarshalAs attribute these bool returns are marshalled as 4-byte Win32 BOOL
        /// values.
        /// </summary>
        [DllImport(TOLK, CallingConvention = CC)] private static extern bool Tolk_IsLoaded();
        [DllImport(TOLK, CallingConvention = CC)] private static extern IntPtr Tolk_DetectScreenReader();
        [DllImport(TOLK, CallingConvention = CC)] private static extern bool Tolk_HasSpeech();
        [DllImport(TOLK, CallingConvention = CC, CharSet = CharSet.Unicode)]
        private static extern bool Tolk_Speak([MarshalAs(UnmanagedType.LPWStr)] string str, bool interrupt);
        [DllImport(TOLK, CallingConvention = CC, CharSet = CharSet.Unicode)]
        private static extern bool Tolk_Output([MarshalAs(UnmanagedType.LPWStr)] string str, bool interrupt);
        [DllImport(TOLK, CallingConvention = CC)] private static extern bool Tolk_Silence();
        [DllImport(TOLK, CallingConvention = CC)] private static extern void Tolk_TrySAPI(bool trySAPI);

        /// <summary>
        /// Falls back to "Tolk" when detection returned no name.
        /// </summary>
        public string Name => _detectedReader ?? "Tolk";
        public bool IsAvailable { get; private set; }

        private string _detectedReader;
        private bool _trySapi;

        public TolkBackend(bool trySapi = true)
        {
            _trySapi = trySapi;
        }

        public bool Initialize()
        {
            try
            {
                Tolk_Load();
                Tolk_TrySAPI(_trySapi);
                // A zero pointer means no reader was detected; otherwise the string is copied from
                // native memory and the pointer is not freed here.
                var namePtr = Tolk_DetectScreenReader();
                _detectedReader = namePtr == IntPtr.Zero
                    ? null
                    : Marshal.PtrToStringUni(namePtr);
                // Availability follows Tolk_HasSpeech alone, so the backend can be available while
                // Name still reads "Tolk".
                IsAvailable = Tolk_HasSpeech();
                return IsAvailable;
            }
            catch (DllNotFoundException)
            {
                IsAvailable = false;
                return false;
            }
            catch (Exception)
            {
                IsAvailable = false;
                return false;
            }
        }

        public bool Speak(string text, bool interrupt)
        {
            if (!IsAvailable || string.IsNullOrEmpty(text)) return false;
            try { return Tolk_Output(text, interrupt); }
            catch { return false; }
        }

        public void Cancel()
        {
            if (!IsAvailable) return;
            try { Tolk_Silence(); } catch { /* ignore */ }
        }

        public void Shutdown()
        {
            if (!IsAvailable) return;
            try { Tolk_Unload(); } catch { /* ignore */ }
            IsAvailable = false;
        }
    }
}
