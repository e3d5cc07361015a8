// OverlaySemanticPatches.cs
// Harmony postfix patches on CConfirmOverlay (ShowLocalised / Hide) and
// CChatOverlay (Open / Hide). Each reports the overlay instance to
// AccessibilityMgr.OnSemanticOverlayShown / OnSemanticOverlayHidden.
//
// Targets are resolved through TypeCache; when a type or method is missing
// the hook is skipped and a log line is written.
using System.Reflection;
using Accessibility;
using HarmonyLib;
using UnityEngine;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.HarmonyPatches
{
    /// <summary>
    /// Shared lookup for the four overlay patch classes below; each passes a type name and a method
    /// name.
    /// </summary>
    internal static class SemanticPatchUtil
    {
        internal static MethodBase Find(string typeName, string methodName)
        {
            // A null result means the type is absent, so the hook is skipped with a log line.
            var t = PlagueIncAccess.Plugin.Binders.TypeCache.Resolve(typeName);
            if (t == null) {
                PIALog.Info("OverlaySemanticPatches: " + typeName + " not found, skipping " + methodName + " hook.");
                return null;
            }
            // Lookup is by name alone over public and non-public instance methods; GetMethod
            // throws AmbiguousMatchException when a name has several overloads, so each target
            // name must be unique on its type.
            var m = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (m == null) PIALog.Info("OverlaySemanticPatches: " + typeName + "." + methodName + " not found, skipping.");
            else           PIALog.Info("OverlaySemanticPatches: hooking " + typeName + "." + methodName);
            return m;
        }
    }

    [HarmonyPatch]
    public static class ConfirmShownPatch
    {
        static MethodBase TargetMethod()
            => SemanticPatchUtil.Find("CConfirmOverlay", "ShowLocalised");

        /// <summary>
        /// The instance is cast with as, so an instance that is not a MonoBehaviour reaches the
        /// manager as null.
        /// </summary>
        static void Postfix(object __instance)
        {
            AccessibilityMgr.OnSemanticOverlayShown(__instance as MonoBehaviour);
        }
    }

    [HarmonyPatch]
    public static class ConfirmHiddenPatch
    {
        static MethodBase TargetMethod()
            => SemanticPatchUtil.Find("CConfirmOverlay", "Hide");

        /// <summary>
        /// Pairs with ConfirmShownPatch, so each confirm dialog is reported once on show and once
        /// on hide.
        /// </summary>
        static void Postfix(object __instance)
        {
            AccessibilityMgr.OnSemanticOverlayHidden(__instance as MonoBehaviour);
        }
    }

    [HarmonyPatch]
    public static class ChatOpenedPatch
    {
        /// <summary>
        /// The chat overlay uses Open rather than ShowLocalised, yet it reports through the same
        /// shown handler as the confirm dialog.
        /// </summary>
        static MethodBase TargetMethod()
            => SemanticPatchUtil.Find("CChatOverlay", "Open");

        static void Postfix(object __instance)
        {
            AccessibilityMgr.OnSemanticOverlayShown(__instance as MonoBehaviour);
        }
    }

    [HarmonyPatch]
    public static class ChatClosedPatch
    {
        static MethodBase TargetMethod()
            => SemanticPatchUtil.Find("CChatOverlay", "Hide");

        /// <summary>
        /// Closing the chat reports through the same hidden handler as ConfirmHiddenPatch.
        /// </summary>
        static void Postfix(object __instance)
        {
            AccessibilityMgr.OnSemanticOverlayHidden(__instance as MonoBehaviour);
        }
    }
}
