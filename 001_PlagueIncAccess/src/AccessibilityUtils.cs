using System;

namespace PlagueIncAccess
{
    /// <summary>
    /// Error and debug reporting for the layer. AccessibilityMgr.Initialize routes both sinks to
    /// PIALog; until then, or while logs are disabled, messages go nowhere.
    /// </summary>
    public static class AccessibilityUtils
    {
        static bool s_logsEnabled;

        // No debug messages are raised yet; the sink is kept for AccessibilityMgr's routing.
        public static Action<string> DebugSink { private get; set; }
        public static Action<string> ErrorSink { private get; set; }

        public static void EnableLogs(bool enabled) { s_logsEnabled = enabled; }

        // Called from every catch in the layer, so it swallows its own failures.
        public static void LogFatalError(Exception ex)
        {
            if (!s_logsEnabled || ex == null) return;
            try { ErrorSink?.Invoke(ex.ToString()); } catch { }
        }
    }
}
