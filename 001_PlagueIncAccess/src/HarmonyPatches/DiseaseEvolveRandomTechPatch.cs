// DiseaseEvolveRandomTechPatch.cs
// Harmony postfix on Disease.EvolveRandomTech(string[]). The evolved result
// is passed on to AccessibilityMgr.OnRandomMutation.
using System;
using System.Reflection;
using PlagueIncAccess.Plugin;
using Accessibility;
using HarmonyLib;
using UnityEngine;

namespace PlagueIncAccess.HarmonyPatches
{
    /// <summary>
    /// Hooks the string[] overload of EvolveRandomTech. The Postfix takes only
    /// __result and logs any failure through LogFatalError.
    /// </summary>
    [HarmonyPatch]
    public static class DiseaseEvolveRandomTechPatch
    {
        /// <summary>
        /// Harmony calls this to choose the method to patch; a missing Disease type yields null,
        /// while a Disease type without the string[] overload throws, and both cases log first.
        /// </summary>
        static MethodBase TargetMethod()
        {
            var t = FindGameType("Disease");
            if (t == null) { PIALog.Info("DiseaseEvolveRandomTechPatch: Disease type not found."); return null; }

            // Find EvolveRandomTech with a single string[] parameter.
            MethodInfo mi = null;
            // Only public instance methods are scanned, so a static or non-public EvolveRandomTech
            // is never matched.
            foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != "EvolveRandomTech") continue;
                var ps = m.GetParameters();
                if (ps.Length != 1) continue;
                // The first match wins; the enum overload also has one parameter but fails this
                // type test, so it stays with the ETechType patch class.
                if (ps[0].ParameterType == typeof(string[])) { mi = m; break; }
            }
            if (mi == null)
            {
                PIALog.Info("DiseaseEvolveRandomTechPatch: EvolveRandomTech(string[]) not found.");
                throw new InvalidOperationException("EvolveRandomTech(string[]) target not found — patch skipped.");
            }

            PIALog.Info("DiseaseEvolveRandomTechPatch: hooking "
                + mi.DeclaringType.FullName + "." + mi.Name + "(string[])");
            return mi;
        }

        /// <summary>
        /// Runs after the original returns, with __result holding its boxed return value; null
        /// results are dropped and exceptions are logged through LogFatalError.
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
        /// Matches on the short type name across loaded assemblies, so the first assembly
        /// containing any type named Disease wins.
        /// </summary>
        static Type FindGameType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                // A partial load still yields its loadable types, with null slots filtered below;
                // any other failure skips that assembly.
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
