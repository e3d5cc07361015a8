/*
 * Thin helpers over Unity's Screen and Camera APIs, with NGUI's UICamera type found by name
 * through reflection. FindNguiCamera prefers an active camera that carries a UICamera, and
 * FindWorldCamera prefers Camera.main and otherwise the first active camera without one.
 * TryWorldToScreen chains the two camera lookups to project world positions into pixel
 * coordinates.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace PlagueIncAccess.Plugin
{
    public static class ScreenInfo
    {
        public static int Width { get => Screen.width; }
        public static int Height { get => Screen.height; }
        /// <summary>
        /// For example, a 1920×1080 screen gives (960, 540).
        /// </summary>
        public static Vector2 Center { get => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f); }
        public static bool IsFullScreen { get => Screen.fullScreen; }
        public static Vector2 NativeResolution {
            get
            {
                // Uses the display's current resolution and falls back to the window size if
                // reading it throws.
                try { var r = Screen.currentResolution; return new Vector2(r.width, r.height); }
                catch { return new Vector2(Width, Height); }
            }
        }

        public static Camera FindNguiCamera()
        {
            Type uicType = ResolveType("UICamera");
            // Returns the first UICamera whose GameObject has an active, enabled Camera; otherwise
            // Camera.main, which may be null.
            if (uicType == null) return Camera.main;
            Component[] all = (Component[])UnityEngine.Object.FindObjectsOfType(uicType);
            for (int i = 0; i < all.Length; i++)
            {
                Camera c = all[i].GetComponent<Camera>();
                if (c != null && c.isActiveAndEnabled) return c;
            }
            return Camera.main;
        }

        public static Camera FindWorldCamera()
        {
            // Camera.main is returned even if it carries a UICamera.
            if (Camera.main != null) return Camera.main;
            Camera[] all = UnityEngine.Object.FindObjectsOfType<Camera>();
            for (int i = 0; i < all.Length; i++)
            {
                Camera c = all[i];
                if (!c.isActiveAndEnabled) continue;
                bool isNgui = false;
                Type uicType = ResolveType("UICamera");
                if (uicType != null && c.GetComponent(uicType) != null) isNgui = true;
                // The first active camera without a UICamera component wins; if none qualifies,
                // the result is null.
                if (!isNgui) return c;
            }
            return null;
        }

        public static bool TryWorldToScreen(Vector3 worldPos, out Vector2 screenPos)
        {
            // The NGUI camera is used only when no world camera is found.
            Camera c = FindWorldCamera() ?? FindNguiCamera();
            if (c == null) { screenPos = Vector2.zero; return false; }
            Vector3 sp = c.WorldToScreenPoint(worldPos);
            // A negative z means the point is behind the camera: the coordinates are still filled
            // in, but the result is false.
            if (sp.z < 0) { screenPos = new Vector2(sp.x, sp.y); return false; }
            screenPos = new Vector2(sp.x, sp.y);
            return true;
        }

        /// <summary>
        /// Pixel coordinates whose right and top edges are exclusive, so on a 1920-wide screen x =
        /// 1920 is off screen.
        /// </summary>
        public static bool IsOnScreen(Vector2 screenPos) =>
            screenPos.x >= 0 && screenPos.x < Screen.width && screenPos.y >= 0 && screenPos.y < Screen.height;

        /// <summary>
        /// Assembly.GetType with a bare name matches only a type whose full name is exactly that
        /// name; the first assembly that has one wins.
        /// </summary>
        private static Type ResolveType(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t;
                try { t = asm.GetType(name); }
                catch { continue; }
                if (t != null) return t;
            }
            return null;
        }
    }
}
