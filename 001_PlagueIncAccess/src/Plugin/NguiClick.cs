using System;
using System.Reflection;
using UnityEngine;

namespace PlagueIncAccess.Plugin
{
    /// <summary>
    /// Fires an NGUI button click on a component's GameObject. It tries several delivery paths in turn:
    /// `UICamera.Notify(go, "OnClick", null)`, any `UIButtonMessage` components, the `onClick`
    /// EventDelegate list via `EventDelegate.Execute`, and as a last resort a direct
    /// `SendMessage("OnClick")` on the GameObject.
    /// All calls go through MethodInfo.Invoke() — no static types reference NGUI directly.
    /// </summary>
    internal static class NguiClick
    {
        /// <summary>
        /// The resolved flags record that a lookup was attempted, so a missing NGUI method is
        /// searched for only once per session and never retried.
        /// </summary>
        private static MethodInfo _notifyCache;
        private static bool _notifyResolved;
        private static MethodInfo _executeCache;
        private static bool _executeResolved;

        public static bool Click(object buttonObject)
        {
            // Returns false without firing anything for null, non-Component or inactive targets.
            if (buttonObject == null) return false;
            Component comp = buttonObject as Component;
            if (comp == null) return false;
            GameObject go = comp.gameObject;
            if (go == null || !go.activeInHierarchy) return false;

            // Move the cursor onto the button first so the click lands on the right widget.
            try { AccessibleInputMgr.Instance?.MoveMouseTo(comp); } catch { }

            // Synthetic click through UICamera, the same path as a real mouse release. It reaches
            // every OnClick receiver on the object, so the paths below run only when it is missing
            // and a button gets one click.
            bool delivered = TryUICameraNotify(go, "OnClick", null);

            // UIButtonMessage components SendMessage a configured function name to a target.
            if (!delivered && TryFireUIButtonMessages(go)) delivered = true;

            // Invoke the UIButton.onClick EventDelegate list directly via reflection.
            if (!delivered && TryFireOnClickList(comp)) delivered = true;

            // Last resort: plain GameObject.SendMessage.
            if (!delivered)
            {
                // Runs only when none of the three paths reported delivery.
                try
                {
                    go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    delivered = true;
                }
                catch { }
            }

            return delivered;
        }

        private static bool TryUICameraNotify(GameObject go, string fnName, object obj)
        {
            // The flag is set before the search so a failed lookup leaves the cache null and is
            // not repeated.
            if (!_notifyResolved)
            {
                _notifyResolved = true;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type uicType;
                    try { uicType = asm.GetType("UICamera"); } catch { continue; }
                    if (uicType == null) continue;
                    foreach (MethodInfo m in uicType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (m.Name != "Notify") continue;
                        ParameterInfo[] ps = m.GetParameters();
                        // Matches the three-parameter overload whose first two parameters are
                        // GameObject and string.
                        if (ps.Length == 3 && ps[0].ParameterType == typeof(GameObject) && ps[1].ParameterType == typeof(string))
                        {
                            _notifyCache = m;
                            break;
                        }
                    }
                    if (_notifyCache != null) break;
                }
            }
            // True only means Invoke did not throw, not that any receiver handled the message.
            if (_notifyCache == null) return false;
            try
            {
                _notifyCache.Invoke(null, new object[] { go, fnName, obj });
                return true;
            }
            catch { return false; }
        }

        private static bool TryFireUIButtonMessages(GameObject go)
        {
            bool fired = false;
            Component[] comps = go.GetComponents<Component>();
            foreach (Component c in comps)
            {
                if (c == null) continue;
                // Matched by simple type name so no NGUI type has to be referenced at compile
                // time.
                if (c.GetType().Name != "UIButtonMessage") continue;
                try
                {
                    Type t = c.GetType();
                    FieldInfo tf = t.GetField("target", BindingFlags.Public | BindingFlags.Instance);
                    FieldInfo ff = t.GetField("functionName", BindingFlags.Public | BindingFlags.Instance);
                    GameObject target = (tf != null ? tf.GetValue(c) : null) as GameObject;
                    string fname = (ff != null ? ff.GetValue(c) : null) as string;
                    // A component with no target or no function name is skipped and does not count
                    // as fired.
                    if (target == null || string.IsNullOrEmpty(fname)) continue;
                    target.SendMessage(fname, SendMessageOptions.DontRequireReceiver);
                    fired = true;
                }
                catch { }
            }
            return fired;
        }

        private static bool TryFireOnClickList(Component component)
        {
            try
            {
                FieldInfo f = component.GetType().GetField("onClick", BindingFlags.Public | BindingFlags.Instance);
                System.Collections.IList list = (f != null ? f.GetValue(component) : null) as System.Collections.IList;
                // A missing field, a non-list value or an empty list all report no delivery.
                if (list == null || list.Count == 0) return false;

                if (!_executeResolved)
                {
                    _executeResolved = true;
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type ed;
                        try { ed = asm.GetType("EventDelegate"); } catch { continue; }
                        if (ed == null) continue;
                        foreach (MethodInfo m in ed.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (m.Name != "Execute") continue;
                            ParameterInfo[] ps = m.GetParameters();
                            // Accepts any single parameter that an IList can be passed to.
                            if (ps.Length == 1 && typeof(System.Collections.IList).IsAssignableFrom(ps[0].ParameterType))
                            {
                                _executeCache = m;
                                break;
                            }
                        }
                        if (_executeCache != null) break;
                    }
                }
                if (_executeCache == null) return false;
                _executeCache.Invoke(null, new object[] { list });
                return true;
            }
            catch { return false; }
        }
    }
}
