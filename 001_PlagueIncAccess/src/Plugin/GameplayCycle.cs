/*
 * Switches between the world HUD and the disease screen by invoking the game's own methods through
 * reflection. The resolved type, methods and pre-built arguments are kept in static fields and
 * dictionaries. Opening goes through CHUDScreen's static instance and GoToDisease, while closing
 * calls GoToWorld on the disease screen passed in, cached by its concrete type. After either call
 * succeeds, the input gate is reset and two delayed checks rebind the active accessible screen
 * only if it isn't healthy. The public pending-view, map-section, pending-tab and arrival-time
 * fields are state that this class only stores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin
{
    /// <summary>
    /// Gameplay-phase HUD controls: opens the disease screen through CHUDScreen's own GoToDisease and
    /// closes it through the disease screen's GoToWorld, then schedules a fallback rebind so the
    /// accessible screen follows the transition.
    /// </summary>
    public static class GameplayCycle
    {
        // Pending HUD view request; null = no pending request.
        public static HudView? PendingHudView = null;

        public static float LastCountryArrivalAnnounce = -10f;

        /// <summary>Current map view section. Reset via ResetMapSection.</summary>
        public static int MapSection = 0;
        public static void ResetMapSection() => MapSection = 0;

        /// <summary>First HUD tab to open on next landing. -1 = use class default.</summary>
        public static int PendingDiseaseTab = -1;

        private static Type s_hudType;
        private static FieldInfo s_hudInstanceField;
        private static MethodInfo s_goToDiseaseMethod;
        private static object s_goToDiseaseStartArg;

        public static bool OpenDiseaseScreen()
        {
            try
            {
                // Cached once found; a failed lookup stays null and is tried again on the next
                // call.
                if (s_hudType == null) s_hudType = PlagueIncAccess.Plugin.Binders.TypeCache.Resolve("CHUDScreen");
                if (s_hudType == null) return false;
                if (s_hudInstanceField == null)
                    s_hudInstanceField = s_hudType.GetField("instance", BindingFlags.Public | BindingFlags.Static);
                MonoBehaviour hud = s_hudInstanceField?.GetValue(null) as MonoBehaviour;
                if (hud == null) return false;

                // The method and its argument are resolved together, once; if the method isn't
                // found, the lookup is repeated on each call.
                if (s_goToDiseaseMethod == null)
                {
                    s_goToDiseaseMethod = s_hudType.GetMethod("GoToDisease",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (s_goToDiseaseMethod != null) s_goToDiseaseStartArg = BuildStartArg(s_goToDiseaseMethod);
                }
                if (s_goToDiseaseMethod == null) return false;
                bool ok = InvokeCached(s_goToDiseaseMethod, hud, s_goToDiseaseStartArg);
                if (ok) ScheduleFallbackRebind();
                return ok;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[PIA] OpenDiseaseScreen: " + e.Message);
                return false;
            }
        }

        public static bool CloseDiseaseScreen(MonoBehaviour diseaseScreen)
        {
            try
            {
                if (diseaseScreen == null) return false;
                Type dsType = diseaseScreen.GetType();
                MethodInfo m;
                // The result is cached per concrete type even when it is null, so a type without
                // GoToWorld isn't searched again and returns false at once.
                if (!s_goToWorldByType.TryGetValue(dsType, out m))
                {
                    m = dsType.GetMethod("GoToWorld",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    s_goToWorldByType[dsType] = m;
                    s_goToWorldStartByType[dsType] = (m != null ? BuildStartArg(m) : null);
                }
                if (m == null) return false;
                // If no argument is cached, startArg stays null.
                object startArg; s_goToWorldStartByType.TryGetValue(dsType, out startArg);
                bool ok = InvokeCached(m, diseaseScreen, startArg);
                if (ok) ScheduleFallbackRebind();
                return ok;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[PIA] CloseDiseaseScreen: " + e.Message);
                return false;
            }
        }

        // Resets the input gate first, then retries the rebind twice after the transition settles.
        private static void ScheduleFallbackRebind()
        {
            try
            {
                // The gate is reset at once in its own try, so a failure here doesn't stop the
                // delayed checks from being scheduled.
                try { AccessibilityMgr.ResetInputGateNow(); } catch { }
                // Each pass checks health first, so when the 0.1 s pass leaves a healthy screen,
                // the 0.4 s pass returns without rebinding.
                AccessibilityMgr.RunAfterDelay(0.1f, SafeResetAndRebind);
                AccessibilityMgr.RunAfterDelay(0.4f, SafeResetAndRebind);
            }
            catch { }
        }

        private static void SafeResetAndRebind()
        {
            try
            {
                AccessibilityMgr.ResetInputGateNow();
                // Skip the rebind when the active screen is already healthy.
                if (AccessibilityMgr.HasHealthyActiveScreen()) return;
                AccessibilityMgr.ForceRebindActiveScreen();
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("[PIA] fallback reset+rebind: " + e.Message); }
        }

        /// <summary>
        /// No parameters gives no argument. One parameter gives the value 0 of that parameter's
        /// type via Enum.ToObject, which throws for a type that isn't an enum, and that exception
        /// reaches the caller's catch. Two or more parameters give null, and InvokeCached then
        /// refuses to call the method.
        /// </summary>
        private static object BuildStartArg(MethodInfo m)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) return null;
            if (ps.Length == 1) return Enum.ToObject(ps[0].ParameterType, 0);
            return null;
        }

        /// <summary>
        /// Checks the parameter count again when invoking and returns true whenever Invoke returns,
        /// whatever the method did; exceptions from the invoked method go to the caller's catch.
        /// </summary>
        private static bool InvokeCached(MethodInfo m, object target, object preBuiltArg)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args;
            if      (ps.Length == 0) args = null;
            else if (ps.Length == 1) args = new object[] { preBuiltArg };
            else return false;
            m.Invoke(target, args);
            return true;
        }

        public enum HudView { Countries = 0, News = 1 }
        /// <summary>
        /// These caches are filled together, one entry per disease-screen type, in
        /// CloseDiseaseScreen.
        /// </summary>
        private static readonly Dictionary<Type, MethodInfo> s_goToWorldByType = new Dictionary<Type, MethodInfo>();
        private static readonly Dictionary<Type, object>     s_goToWorldStartByType = new Dictionary<Type, object>();
    }
}
