using System.Collections;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Speech;

namespace Start
{
    /// <summary>
    /// Whether the layer's speech queue (its SpeechMgr) holds anything still to say. The queue has no
    /// public count, so its lists are read by reflection, as the layer itself reads the game.
    /// </summary>
    static class SpeechQueue
    {
        static readonly FieldInfo s_Queues = typeof(SpeechMgr).GetField("_queues", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo s_Lock = typeof(SpeechMgr).GetField("_lock", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>How long the speech thread may hold a line it has taken before saying it (its coalescing wait), with a margin.</summary>
        public static int LongestDelayMs
        {
            get
            {
                SpeechMgr speech = AccessibilityMgr.Core?.Speech;
                return speech == null ? 0 : (int)speech.CoalesceDelay.TotalMilliseconds + 120;
            }
        }

        public static bool IsEmpty()
        {
            SpeechMgr speech = AccessibilityMgr.Core?.Speech;
            if (speech == null || !(s_Queues?.GetValue(speech) is ICollection[] queues)) return true;
            lock (s_Lock?.GetValue(speech) ?? queues)
            {
                foreach (ICollection q in queues)
                    if (q.Count > 0) return false;
            }
            return true;
        }
    }
}
