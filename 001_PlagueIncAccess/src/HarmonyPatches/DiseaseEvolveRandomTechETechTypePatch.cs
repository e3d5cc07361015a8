// DiseaseEvolveRandomTechETechTypePatch.cs
// Harmony postfix on the enum (ETechType) overload of Disease.EvolveRandomTech.
// The evolved result is passed on to AccessibilityMgr.OnRandomMutation, as
// with the string[] overload.
using System;
using System.Reflection;
using PlagueIncAccess.Plugin;
using Accessibility;
using HarmonyLib;
using UnityEngine;

namespace PlagueIncAccess.HarmonyPatches
{
    /// <summary>
    /// ETechType overload hook. The target is found by method name and an
    /// enum parameter, so the enum type itself need not be referenced.
    /// </summary>
    [HarmonyPatch]
    public static class DiseaseEvolveRandomTechETechTypePatch
    {
        /// <summary>
        /// This mirrors the string[] hook. The string[] check runs before the IsEnum check, so the
        /// other overload is never picked, and the first enum overload found wins.
        /// </summary>
        static MethodBase TargetMethod()
        {
            // Search by name and a single enum parameter; the string[]
            // overload is skipped.
            var t = FindGameType("Disease");
            // A missing Disease type returns null rather than throwing, as in the string[] hook.
            if (t == null) return null;
            MethodInfo mi = null;
            foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != "EvolveRandomTech") continue;
                var q = m.GetParameters();
                if (q.Length != 1) continue;
                if (q[0].ParameterType == typeof(string[])) continue;  // not the ETechType caller
                if (q[0].ParameterType.IsEnum) { mi = m; break; }
            }
            if (mi == null) {
                PIALog.Info("DiseaseEvolveRandomTechETechTypePatch: ETechType overload not found.");
                throw new InvalidOperationException("EvolveRandomTech(ETechType) target not found — patch skipped.");
            }
            PIALog.Info("DiseaseEvolveRandomTechETechTypePatch: hooking "
                + mi.DeclaringType.FullName + "." + mi.Name + "(ETechType)");
            return mi;
        }

        /// <summary>
        /// Both overloads report to the same handler. If one overload calls the other, a single
        /// evolution may be announced twice.
        /// </summary>
        static void Postfix(object __result)
        {
            try
            {
                if (__result == null) return;
                AccessibilityMgr.OnRandomMutation(__result);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// This is a copy of the lookup in the string[] patch. Leaf-name matching returns the first
        /// type found in load order.
        /// </summary>
        static Type FindGameType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }
                if (types == null) continue;
                foreach (var t in types) if (t != null && t.Name == name) return t;
            }
            return null;
        }
    }
}
