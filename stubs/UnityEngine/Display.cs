// Stand-in for the Unity engine (UnityEngine): Screen (a held window size), Resolution, Cursor and Camera (a plain orthographic projection).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        /// <summary>A fixed list of common sizes, smallest first, plus the current one.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var list = new System.Collections.Generic.List<Resolution>();
                foreach ((int w, int h) in new[] { (800, 600), (1024, 768), (1280, 720), (1366, 768), (1600, 900), (1920, 1080), (2560, 1440) })
                    list.Add(new Resolution { width = w, height = h });
                if (!list.Exists(r => r.width == width && r.height == height)) list.Add(currentResolution);
                list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        /// <summary>Held only.</summary>
        public static bool visible { get; set; } = true;
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
    }

    /// <summary>
    /// Looks along +z from its transform's position. WorldToScreenPoint is orthographic:
    /// the camera's position maps to the screen centre and orthographicSize is half the screen height in
    /// world units; z is the distance in front of the camera (negative behind it).
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The part of the screen drawn to, from 0 to 1 (held; the projection always uses the whole screen).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);

        /// <summary>Held only.</summary>
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float scale = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width * 0.5f + d.x * scale, Screen.height * 0.5f + d.y * scale, d.z);
        }

        /// <summary>The inverse of WorldToScreenPoint: z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float scale = Screen.height / (2f * orthographicSize);
            return transform.position + new Vector3((position.x - Screen.width * 0.5f) / scale, (position.y - Screen.height * 0.5f) / scale, position.z);
        }

        /// <summary>A ray from the screen point on the camera's plane, along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
    }
}
