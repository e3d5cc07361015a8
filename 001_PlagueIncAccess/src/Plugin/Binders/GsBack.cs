/*
 * Builds the back action for a game-setup sub-screen. It finds the host through
 * GsContinue.ResolveCgsScreen, takes OnClickPrevious or else OnClickBack at any visibility, and
 * returns a closure that invokes it and logs any failure. It returns null when the sub-screen, the
 * host or both methods are missing.
 */
using System;
using System.Reflection;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    internal static class GsBack
    {
        public static Action ResolveBack(MonoBehaviour subScreen)
        {
            if (subScreen == null) return null;
            var cgs = GsContinue.ResolveCgsScreen(subScreen);
            if (cgs == null) return null;

            // CGameSetupScreen exposes OnClickPrevious. OnClickBack is fallback.
            var m = cgs.GetType().GetMethod("OnClickPrevious",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? cgs.GetType().GetMethod("OnClickBack",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return null;

            return () =>
            {
                try { m.Invoke(cgs, null); }
                catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            };
        }
    }
}
