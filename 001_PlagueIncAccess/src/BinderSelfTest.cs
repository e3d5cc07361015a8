using System;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess
{
    /// <summary>
    /// Checks every registered binder against the loaded game: its target type must resolve, and
    /// each "Type.member" its contract declares must name a field, property or method of that type.
    /// </summary>
    public static class BinderSelfTest
    {
        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                                             | BindingFlags.Static | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Returns the number of problems. Each distinct contract entry is checked once, so
        /// binders that share a contract (the graph screens) do not report the same miss twice.
        /// </summary>
        public static int Run(List<KeyValuePair<string, IScreenBinder>> binders, Func<string, Type> findType,
                              AccessibilityCore core, bool speakSummary)
        {
            if (binders == null || findType == null) { PIALog.Warn("BinderSelfTest: nothing to check"); return 0; }
            int problems = 0, members = 0;
            HashSet<string> checkedEntries = new HashSet<string>(StringComparer.Ordinal);

            foreach (KeyValuePair<string, IScreenBinder> kv in binders)
            {
                IScreenBinder binder = kv.Value;
                if (binder == null) { problems++; PIALog.Warn("BinderSelfTest: '" + kv.Key + "' has no binder"); continue; }
                string owner = kv.Key + " (" + binder.GetType().Name + ")";

                if (Resolve(findType, binder.TargetTypeName) == null)
                {
                    problems++;
                    PIALog.Warn("BinderSelfTest: " + owner + ": target type '" + binder.TargetTypeName + "' not found");
                }

                IBinderContract contract = binder as IBinderContract;
                string[] required = contract == null ? null : contract.RequiredGameMembers;
                if (required == null) continue;
                foreach (string entry in required)
                {
                    if (entry == null || !checkedEntries.Add(entry)) continue;
                    members++;
                    string problem = Check(findType, entry);
                    if (problem == null) continue;
                    problems++;
                    PIALog.Warn("BinderSelfTest: " + owner + ": " + problem);
                }
            }

            string summary = problems == 0
                ? "Binder self-test passed: " + binders.Count + " binders, " + members + " game members checked."
                : "Binder self-test found " + problems + (problems == 1 ? " problem" : " problems") + " in "
                  + binders.Count + " binders and " + members + " game members. See the log.";
            PIALog.Info(summary);
            if (speakSummary && core != null)
            {
                try { core.Output(summary, SpeechPriority.UI); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }
            return problems;
        }

        /// <summary>Null when the entry resolves, else the problem to report.</summary>
        private static string Check(Func<string, Type> findType, string entry)
        {
            int dot = entry.LastIndexOf('.');
            if (dot <= 0 || dot == entry.Length - 1) return "malformed contract entry '" + entry + "'";
            string typeName = entry.Substring(0, dot);
            string member = entry.Substring(dot + 1);

            Type type = Resolve(findType, typeName);
            if (type == null) return "type '" + typeName + "' not found (for " + entry + ")";
            if (!HasMember(type, member)) return "member '" + entry + "' not found";
            return null;
        }

        private static Type Resolve(Func<string, Type> findType, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            try { return findType(name); }
            catch { return null; }
        }

        /// <summary>
        /// Any field, property or method of that name, of any visibility and arity, declared on
        /// the type, a base type or an implemented interface.
        /// </summary>
        private static bool HasMember(Type type, string member)
        {
            try
            {
                for (Type t = type; t != null; t = t.BaseType)
                    if (t.GetMember(member, MemberTypes.Field | MemberTypes.Property | MemberTypes.Method, AnyMember).Length > 0) return true;
                foreach (Type i in type.GetInterfaces())
                    if (i.GetMember(member, MemberTypes.Field | MemberTypes.Property | MemberTypes.Method, AnyMember).Length > 0) return true;
            }
            catch (Exception ex) { PIALog.Error("BinderSelfTest: reflecting over " + type.Name, ex); }
            return false;
        }
    }
}
