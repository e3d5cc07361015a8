/// <summary>
/// Shared "Continue" resolution for CGSGeneSubScreen and its family.
///
/// The game setup sub-screens have no Continue method of their own; the host
/// CGameSetupScreen carries OnClickNext, which is invoked through the sub-screen's
/// reference to its host.
/// </summary>

using System;
using System.Reflection;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Continue and host lookup shared by the game setup sub-screens.
    /// </summary>
    internal static class GsContinue
    {
        /// <summary>
        /// Resolve an Action that fires the host CGameSetupScreen's OnClickNext through the
        /// sub-screen's <c>gameSetupScreen</c> / <c>cgsScreen</c> field. Returns null when
        /// the sub-screen has no host or the host has no public OnClickNext.
        /// </summary>
        public static Action ResolveContinue(MonoBehaviour subScreen)
        {
            if (subScreen == null) return null;
            var cgs = ResolveCgsScreen(subScreen);
            if (cgs == null) return null;
            var onClickNext = cgs.GetType().GetMethod("OnClickNext",
                BindingFlags.Instance | BindingFlags.Public);
            if (onClickNext == null) return null;
            // The MethodInfo and host are captured at bind time. A later host swap is not
            // followed.
            return () =>
            {
                try { onClickNext.Invoke(cgs, null); }
                catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            };
        }

        public static MonoBehaviour ResolveCgsScreen(MonoBehaviour subScreen)
        {
            if (subScreen == null) return null;
            try
            {
                // The host field is looked up as "gameSetupScreen" first, then "cgsScreen".
                var f = subScreen.GetType().GetField("gameSetupScreen", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? subScreen.GetType().GetField("cgsScreen", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A field holding a non-MonoBehaviour value yields null, the same as an absent
                // field.
                return f?.GetValue(subScreen) as MonoBehaviour;
            }
            catch { return null; }
        }
    }
}
