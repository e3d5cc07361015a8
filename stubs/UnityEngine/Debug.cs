// Stand-in for the Unity engine (UnityEngine): Debug logging, written to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        /// <summary>The context object (what the message is about) is named after the message.</summary>
        public static void LogWarning(object message, Object context) =>
            LogWarning((message ?? "Null") + (ReferenceEquals(context, null) ? "" : " [" + context.name + "]"));

        static void Write(string prefix, object message) => Console.Error.WriteLine(prefix + (message ?? "Null"));
    }
}
