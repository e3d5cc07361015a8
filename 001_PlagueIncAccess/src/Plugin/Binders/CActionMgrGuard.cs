/*
 * Reaches CActionManager's static instance through reflection and walks its "delegates"
 * dictionary, which holds a list of listener objects for each action. For each listener it
 * removes, it copies the gameObject, callback and priority fields into a private list, so that
 * Restore can re-register them through the manager's public AddListener. The _active flag pairs
 * the calls. Detach sets it even when nothing matched, and Restore clears it only after it has
 * resolved the manager and AddListener. Until Restore has succeeded, further Detach calls do
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Temporarily detaches CActionManager listeners for the given actions so the game's own handlers
    // can't react to keys a screen uses. When GameObjects are given, only listeners owned by them are
    // detached. Restore() re-adds them; Detach() is a no-op while already detached.
    internal sealed class CActionMgrGuard
    {
        /// <summary>
        /// A copy of the listener fields that AddListener needs, kept in the order Restore passes
        /// them.
        /// </summary>
        private struct DetachedListener { public string ActionName; public GameObject GameObject; public Delegate Callback; public int Priority; }

        private readonly List<DetachedListener> _detached = new List<DetachedListener>();
        private bool _active;
        /// <summary>
        /// The number of listeners currently held; it drops to zero after a successful Restore.
        /// </summary>
        public int DetachedCount { get { return _detached.Count; } }

        public void Detach(string[] actionNames, params GameObject[] guardedGameObjects)
        {
            if (_active) return;
            try
            {
                // If the manager or its dictionary can't be found, this returns before _active is
                // set, so a later call tries again.
                object mgr = ResolveCActionManager();
                if (mgr == null) return;
                FieldInfo delegatesField = mgr.GetType().GetField("delegates",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                IDictionary delegates = delegatesField?.GetValue(mgr) as IDictionary;
                if (delegates == null) return;
                // Null entries are dropped from the guard set; an empty set means every listener
                // for the named actions is detached.
                HashSet<GameObject> guard = new HashSet<GameObject>();
                foreach (GameObject go in guardedGameObjects) if (go != null) guard.Add(go);
                foreach (string name in actionNames)
                {
                    // Action names that aren't in the dictionary are skipped silently.
                    if (!delegates.Contains(name)) continue;
                    IList list = delegates[name] as IList;
                    if (list == null) continue;
                    // Runs backwards so RemoveAt(i) never shifts entries not yet visited: in [a,
                    // b, c], removing c at index 2 and then b at index 1 leaves a where it was.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        object l = list[i];
                        if (l == null) continue;
                        Type lt = l.GetType();
                        FieldInfo goF = lt.GetField("gameObject", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        FieldInfo cbF = lt.GetField("callback", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        FieldInfo prF = lt.GetField("priority", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        GameObject go2 = goF?.GetValue(l) as GameObject;
                        Delegate cb = cbF?.GetValue(l) as Delegate;
                        int pr = 0;
                        // The priority defaults to 0 when the field is missing or can't be
                        // converted.
                        try { pr = Convert.ToInt32(prF?.GetValue(l)); } catch { }
                        // When a guard set is given, listeners with no gameObject, or owned by any
                        // other object, stay attached.
                        if (guard.Count > 0 && (go2 == null || !guard.Contains(go2))) continue;
                        _detached.Add(new DetachedListener { ActionName = name, GameObject = go2, Callback = cb, Priority = pr });
                        list.RemoveAt(i);
                    }
                }
                // Set even when zero listeners were detached, so Restore has to run before the
                // next Detach can act.
                _active = true;
                if (_detached.Count > 0)
                    PIALog.Info("CActionMgrGuard: detached " + _detached.Count + " listener(s) for [" + string.Join(", ", actionNames) + "]");
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        public void Restore()
        {
            if (!_active) return;
            try
            {
                object mgr = ResolveCActionManager();
                if (mgr == null) return;
                MethodInfo addM = mgr.GetType().GetMethod("AddListener",
                    BindingFlags.Public | BindingFlags.Instance);
                if (addM == null) return;
                foreach (DetachedListener dl in _detached)
                {
                    // Each re-add has its own try, so one failure doesn't stop the rest; a
                    // listener that fails is still dropped by the Clear below.
                    try { addM.Invoke(mgr, new object[] { dl.ActionName, dl.Callback, dl.GameObject, dl.Priority }); }
                    catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
                }
                // The held list and the flag are reset only on this path; an early return above
                // leaves both as they were.
                _detached.Clear();
                _active = false;
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        private static object ResolveCActionManager()
        {
            try
            {
                Type t = ResolveType("CActionManager");
                if (t == null) return null;
                // The manager is taken from CActionManager's public static "instance" field.
                FieldInfo f = t.GetField("instance", BindingFlags.Public | BindingFlags.Static);
                return f?.GetValue(null);
            }
            catch { return null; }
        }

        /// <summary>
        /// Matches on the simple type name across all loaded assemblies, and the first match wins.
        /// When an assembly throws ReflectionTypeLoadException, the partial type list is still
        /// searched and its null slots are skipped.
        /// </summary>
        private static Type ResolveType(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = asm.GetTypes(); }
                catch (ReflectionTypeLoadException te) { ts = te.Types; }
                catch { continue; }
                if (ts == null) continue;
                foreach (Type t in ts) if (t != null && t.Name == name) return t;
            }
            return null;
        }
    }
}
