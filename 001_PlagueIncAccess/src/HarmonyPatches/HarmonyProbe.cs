// HarmonyProbe.cs
//
// Plain-C# static entry point. Proves that Harmony can be dispatched from
// the loaded mod path safely.
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.HarmonyPatches
{
    /// <summary>
    /// Static probe callable from the Harmony path.
    /// </summary>
    public static class HarmonyProbe
    {
        public static void RunProbe()
        {
            // Has no side effects beyond logging. It only confirms that this code path runs.
            PIALog.Info("Harmony probe ran — HarmonyX is wired and patches can be added.");
        }
    }
}
