/// <summary>
/// A screen's own exit control resolved directly: the first non-null field
/// among the known exit-control names is clicked direct.
/// </summary>

using System;
using System.Reflection;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Finds a screen's exit control by a fixed list of field names and clicks it.
    /// </summary>
    internal static class BackButtonHelper
    {
        // The exit control's field names on the screens that use it.
        private static readonly string[] s_fieldNames =
        {
            "buttonBack", "backButton", "back",
            "buttonExit", "exit",
            "buttonClose", "closeButton", "close",
            "buttonCancel", "cancelButton",
            "backToMenuButton", "buttonMainMenu", "buttonMap",
        };

        /// <summary>
        /// Returns an action that clicks the screen's exit control directly,
        /// or null when this screen carries no field-named exit control — the
        /// caller then keeps its own resolution.
        /// </summary>
        public static Action ResolveClickBack(MonoBehaviour screen)
        {
            if (screen == null) return null;
            var t = screen.GetType();

            // The order is priority: the first name whose field holds a non-null value wins, even
            // if a later field also exists.
            foreach (var name in s_fieldNames)
            {
                try
                {
                    var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    var btn = f?.GetValue(screen);
                    if (btn == null) continue;

                    var captured = btn;
                    return () =>
                    {
                        try { NguiClick.Click(captured); }
                        catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
                    };
                }
                catch { continue; }
            }

            return null;
        }
    }
}
