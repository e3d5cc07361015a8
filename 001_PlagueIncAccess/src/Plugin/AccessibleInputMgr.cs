// AccessibleInputMgr.cs
// Virtual mouse position manager for accessibility menu navigation.
//
// WHAT IT DOES:
//   Keeps a virtual mouse position (_virtualMousePosition) that the accessibility
//   coordinator moves via hover and click commands. Hover and click are sent to
//   NGUI through UICamera.hoveredObject and UICamera.Notify (or SendMessage).
//
// WHY:
//   PlagueIncAccess runs buttons/sliders via accessibility handlers that fire game action(s) without
//   needing to move the real OS mouse cursor. The virtual position gives a
//   stable reference point that stays wherever the user navigated.

using System;
using System.Reflection;
using UnityEngine;
using PlagueIncAccess.Plugin;
using Accessibility;

namespace PlagueIncAccess.Plugin
{
    /// <summary>
    /// Virtual-mouse position and left/right click dispatch for the accessibility layer.
    /// Keeps navigation/activation in NGUI inside the Unity runtime that
    /// owns those objects.
    /// </summary>
    public sealed class AccessibleInputMgr : MonoBehaviour
    {
        private System.Action<string> _log;

        // Virtual mouse position in SCREEN space. Must match World-to-Screen space.
        private Vector3 _virtualMousePosition = Vector3.zero;

        public static AccessibleInputMgr Instance { get; private set; }

        /// <summary>
        /// Instance is overwritten on every call, so the last initialised component wins. NGUI is
        /// resolved here so the ready log can report whether UICamera was found.
        /// </summary>
        public void Init(System.Action<string> log)
        {
            Instance = this;
            _log = log;
            ResolveNguiOnce();
            _log?.Invoke($"AccessibleInputMgr ready. UICamera resolved: {_uiCameraType != null}, screen: {Screen.width}x{Screen.height}");
        }

        /// <summary>
        /// A left press left pending by ClickLeftMouseButton (nothing hovered yet) is dispatched one
        /// frame later. Each simulated left click therefore reaches the hovered object at most
        /// once. Right presses are cleared without a dispatch.
        /// </summary>
        private void LateUpdate()
        {
            for (int b = 0; b < _buttonPendingPress.Length; b++)
            {
                if (!_buttonPendingPress[b]) continue;
                _buttonPendingPress[b] = false;
                if (b == 0) DispatchLeftClickToHovered();
            }
            // Down state lasts only until the end of the frame in which it was set.
            for (int b = 0; b < _buttonIsDown.Length; b++) _buttonIsDown[b] = false;
        }

        /// <summary>
        /// Move virtual mouse to component's world-to-screen position and
        /// re-evaluate NGUI hover at that location.
        /// </summary>
        public void MoveMouseTo(Component component)
        {
            if (component == null) return;
            MoveMouseToTransform(component.transform);
        }

        /// <summary>
        /// Move virtual mouse to transform's world position, then make the
        /// transform's game object the NGUI hovered object.
        /// </summary>
        public void MoveMouseToTransform(Transform t)
        {
            if (t == null) return;
            MoveMouseToWorldPosition(t.position);
            UpdateHoveredObject(t.gameObject);
        }

        /// <summary>
        /// Without any camera, the world position is stored unconverted as the screen position.
        /// </summary>
        public void MoveMouseToWorldPosition(Vector3 worldPos)
        {
            Camera cam = Camera.main;
            if (cam == null) cam = FindNguiCamera();
            if (cam == null) { _virtualMousePosition = worldPos; return; }
            Vector3 sp = cam.WorldToScreenPoint(worldPos);
            // z is zeroed because WorldToScreenPoint puts depth in z, and a screen-space mouse
            // position uses only x and y.
            sp.z = 0f;
            _virtualMousePosition = sp;
        }

        public Vector3 GetVirtualMousePosition() => _virtualMousePosition;

        public Vector3 GetScreenPosition(Transform t)
        {
            if (t == null) return Vector3.zero;
            // ?? on a UnityEngine.Object skips Unity's overloaded null check. A destroyed but not
            // collected main camera would be used instead of the fallback, unlike the explicit ==
            // null check in MoveMouseToWorldPosition.
            Camera cam = Camera.main ?? FindNguiCamera();
            if (cam == null) return Vector3.zero;
            Vector3 sp = cam.WorldToScreenPoint(t.position);
            sp.z = 0f;
            return sp;
        }

        public void HideMouse()
        {
            // Reset the virtual position and clear hover.
            _virtualMousePosition = Vector3.zero;
            // Passing null sends OnHover(false) to the previous object and clears
            // UICamera.hoveredObject.
            UpdateHoveredObject(null);
        }

        public void MoveMouseToCenterOfScreen()
        {
            // Example: on a 1920x1080 screen this gives (960, 540, 0). Hover is not updated here.
            _virtualMousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        /// <summary>Move virtual mouse to t and fire a left-click.</summary>
        public bool Click(Transform t)
        {
            if (t == null) return false;
            MoveMouseToTransform(t);
            return ClickLeftMouseButton();
        }

        /// <summary>Move virtual mouse to component and fire a left-click.</summary>
        public bool Click(Component component)
        {
            if (component == null) return false;
            return Click(component.transform);
        }

        /// <summary>Simulate a left-click (0).</summary>
        public bool ClickLeftMouseButton()
        {
            // Returns false when nothing is hovered. The pending flag is still set, so LateUpdate
            // will try again.
            _buttonIsDown[0] = true;
            bool sent = DispatchLeftClickToHovered();
            _buttonPendingPress[0] = !sent;
            return sent;
        }

        /// <summary>Simulate a right-click (1).</summary>
        public void RightClick(Transform t)
        {
            if (t == null) return;
            MoveMouseToTransform(t);
            _buttonIsDown[1] = true;
            _buttonPendingPress[1] = true;
            // Direct dispatch of a press/release pair to the hovered object.
            DispatchHoveredNgui("OnPress", true);
            DispatchHoveredNgui("OnPress", false);
        }

        // Left-click: hover, press, release, then click on the hovered object.
        private bool DispatchLeftClickToHovered()
        {
            GameObject go = TryGetHoveredObject();
            if (go == null) return false;
            // The order hover, press down, press up, click follows a real NGUI mouse click. Some
            // handlers react only to OnPress and others only to OnClick.
            DispatchNgui(go, "OnHover", true);
            // Fire both the press/release pair and OnClick so either
            // dispatch path lands.
            DispatchNgui(go, "OnPress", true);
            DispatchNgui(go, "OnPress", false);
            DispatchNgui(go, "OnClick", null);
            return true;
        }

        // Moving onto the object that is already hovered changes nothing.
        // Otherwise the old object gets OnHover(false), UICamera.hoveredObject
        // is written directly, and the new object gets OnHover(true).
        private void UpdateHoveredObject(GameObject go)
        {
            ResolveNguiOnce();
            GameObject old = TryGetHoveredObject();
            // Returning early avoids sending OnHover(false) and then OnHover(true) to the same
            // object.
            if (old == go) return;
            if (old != null) DispatchNgui(old, "OnHover", false);
            if (_hoveredObjectField != null) {
                // With the field unresolved, or if the write fails, hover events are still sent
                // but UICamera keeps its old hovered object.
                try { _hoveredObjectField.SetValue(null, go); } catch { /* static field write may fail */ }
            }
            if (go != null) DispatchNgui(go, "OnHover", true);
        }

        /// <summary>
        /// Inspect UICamera.hoveredObject only.
        /// </summary>
        private GameObject TryGetHoveredObject()
        {
            ResolveNguiOnce();
            if (_hoveredObjectField == null) return null;
            try { return _hoveredObjectField.GetValue(null) as GameObject; }
            catch { return null; }
        }

        private void DispatchHoveredNgui(string fnName, object arg)
        {
            GameObject go = TryGetHoveredObject();
            if (go == null) return;
            DispatchNgui(go, fnName, arg);
        }

        private static void DispatchNgui(GameObject go, string fnName, object arg)
        {
            if (go == null) return;
            ResolveNguiOnce();
            if (_notifyMethod != null)
            {
                // Notify is tried first. SendMessage runs only when Notify is unresolved or
                // throws, so a message never goes through both paths.
                try { _notifyMethod.Invoke(null, new object[] { go, fnName, arg }); return; }
                catch { /* fall through */ }
            }
            // Fallback: plain SendMessage.
            try { go.SendMessage(fnName, arg, SendMessageOptions.DontRequireReceiver); }
            catch { /* not every component implements this message */ }
        }

        // ---- UICamera lookup (resolved ONCE via reflection — never LINQ at runtime) ----
        private static Type _uiCameraType;
        private static FieldInfo _hoveredObjectField;
        private static FieldInfo _selectedObjectField;
        private static MethodInfo _notifyMethod;
        private static bool _resolvedNgui = false;
        private readonly bool[] _buttonIsDown = new bool[3];
        private readonly bool[] _buttonPendingPress = new bool[3];

        private static void ResolveNguiOnce()
        {
            // The flag is set before the search, so a failed lookup is never retried. A UICamera
            // assembly loaded later is not picked up.
            if (_resolvedNgui) return;
            _resolvedNgui = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t;
                // GetType with a bare name finds only UICamera in the global namespace.
                try { t = asm.GetType("UICamera"); } catch { continue; }
                if (t == null) continue;
                _uiCameraType = t;
                _hoveredObjectField  = t.GetField("hoveredObject",  BindingFlags.Static | BindingFlags.Public);
                _selectedObjectField = t.GetField("selectedObject", BindingFlags.Static | BindingFlags.Public);
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public)) {
                    if (m.Name != "Notify") continue;
                    var ps = m.GetParameters();
                    // The third parameter's type is not checked. It receives a bool or null
                    // depending on the message.
                    if (ps.Length == 3 && ps[0].ParameterType == typeof(GameObject) && ps[1].ParameterType == typeof(string)) {
                        _notifyMethod = m; break;
                    }
                }
                if (_uiCameraType != null) break;
            }
        }

        private static Camera FindNguiCamera()
        {
            ResolveNguiOnce();
            if (_uiCameraType == null) return null;
            // Return the first Camera found on an object that carries a
            // UICamera component.
            var comps = (Component[])FindObjectsOfType(_uiCameraType);
            for (int i = 0; i < comps.Length; i++) {
                var c = comps[i].GetComponent<Camera>();
                if (c != null) return c;
            }
            return null;
        }
    }
}
