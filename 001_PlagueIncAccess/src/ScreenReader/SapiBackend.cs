namespace PlagueIncAccess.ScreenReader
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    // Managed-only SAPI wrapper. Uses reflection so we don't need to reference
    // the COM interop DLL at compile time (keeps the build surface portable).
    public sealed class SapiBackend : IScreenReaderBackend
    {
        private object _spVoice;
        private Type _spVoiceType;

        // SAPI constants
        private const int SVSFlagsAsync = 1;
        /// <summary>
        /// SVSFPurgeBeforeSpeak. Combined with async it gives 3, the value Cancel passes.
        /// </summary>
        private const int SVSFPurgeBeforeSpeak = 2;

        public string Name => "SAPI";
        public bool IsAvailable { get; private set; }

        public bool Initialize()
        {
            try
            {
                // Looked up through the registered COM ProgID. When it is absent, null is returned
                // instead of an exception.
                _spVoiceType = Type.GetTypeFromProgID("SAPI.SpVoice", throwOnError: false);
                if (_spVoiceType == null) return false;

                _spVoice = Activator.CreateInstance(_spVoiceType);
                IsAvailable = _spVoice != null;
                return IsAvailable;
            }
            catch
            {
                IsAvailable = false;
                return false;
            }
        }

        public bool Speak(string text, bool interrupt)
        {
            if (!IsAvailable || string.IsNullOrEmpty(text)) return false;

            try
            {
                var flags = SVSFlagsAsync;
                if (interrupt) flags |= SVSFPurgeBeforeSpeak;
                // This is a late-bound COM call. The flags are passed as a boxed int matching the
                // SpeakFlags argument.
                _spVoiceType.InvokeMember(
                    "Speak",
                    BindingFlags.InvokeMethod,
                    binder: null,
                    target: _spVoice,
                    args: new object[] { text, flags });
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Cancel()
        {
            if (!IsAvailable) return;
            try
            {
                // Speaking an empty string with the purge flag drops the
                // in-flight utterance without speaking anything.
                _spVoiceType.InvokeMember(
                    "Speak",
                    BindingFlags.InvokeMethod,
                    binder: null,
                    target: _spVoice,
                    args: new object[] { string.Empty, 3 });
            }
            catch { /* ignore */ }
        }

        public void Shutdown()
        {
            try
            {
                // Release the COM wrapper if it's actually a COM object.
                if (_spVoice != null && System.Runtime.InteropServices.Marshal.IsComObject(_spVoice))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_spVoice);
            }
            catch { /* ignore */ }
            // Cleared even if the release threw. After Shutdown, Speak and Cancel return early
            // until Initialize runs again.
            _spVoice = null;
            _spVoiceType = null;
            IsAvailable = false;
        }
    }
}
