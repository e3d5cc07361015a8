using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using HarmonyLib;
using UnityEngine;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.HarmonyPatches
{
    [HarmonyPatch]
    public static class ScreenOnEnablePatches
    {
        /// <summary>
        /// OnEnable and OnDisable are Unity messages, so a postfix fires each time the component is
        /// enabled or disabled, including at scene load.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
            => PanelLifecycle.Find("OnEnable");

        static void Postfix(MonoBehaviour __instance)
        {
            try
            {
                // Enabling a component is reported the same way as SetActive(true).
                AccessibilityMgr.OnScreenSetActive(__instance, true);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
    }

    [HarmonyPatch]
    public static class ScreenOnDisablePatches
    {
        static IEnumerable<MethodBase> TargetMethods()
            => PanelLifecycle.Find("OnDisable");

        static void Postfix(MonoBehaviour __instance)
        {
            try
            {
                // Disabling a component, which includes object destruction, is reported the same
                // way as SetActive(false).
                AccessibilityMgr.OnScreenSetActive(__instance, false);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
    }

    /// <summary>
    /// Shared TargetMethods enumeration for Unity panel lifecycle hooks.
    /// </summary>
    internal static class PanelLifecycle
    {
        /// <summary>
        /// Yields every concrete type's own <paramref name="methodName"/> override,
        /// skipping types that define SetActive and relying on
        /// ScreenSetActivePatches for those (avoids double-announce).
        /// </summary>
        public static IEnumerable<MethodBase> Find(string methodName)
        {
            // This is an iterator. Nothing is resolved and the log below does not run until
            // Harmony enumerates it.
            int found = 0;

            foreach (var name in ScreenSetActivePatches.s_screenTypeNames)
            {
                var t = ScreenSetActivePatches.FindGameType(name);
                if (t == null) continue;

                // Skip types that define SetActive — ScreenSetActivePatches
                // already announces them, and announcing twice would produce
                // double speech for the same visibility transition.
                var hasSetActive = t.GetMethod("SetActive",
                    BindingFlags.Public | BindingFlags.Instance,
                    null, new Type[]{ typeof(bool) }, null);
                // Only a SetActive declared on the type itself excludes it. A type that only
                // inherits SetActive still gets OnEnable and OnDisable hooks here as well.
                if (hasSetActive != null && hasSetActive.DeclaringType == t)
                    continue;

                // Type.EmptyTypes restricts the match to the parameterless Unity message.
                // NonPublic is included because these messages are usually private.
                var m = t.GetMethod(methodName, BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                // Inherited overrides are skipped so that a base method shared by several types is
                // patched at most once.
                if (m == null || m.DeclaringType != t) continue;

                found++;
                yield return m;
            }

            PIALog.Info(string.Format("Harmony Screen{0}Patches: matched {1} panel screens.",
                methodName, found));
        }
    }
}
