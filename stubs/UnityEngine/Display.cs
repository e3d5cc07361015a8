// Stand-in for the Unity engine (UnityEngine): Screen (a held window size), Resolution and Camera (a plain orthographic projection).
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

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>
    /// Looks along +z from its transform's position. WorldToScreenPoint is orthographic:
    /// the camera's position maps to the screen centre and orthographicSize is half the screen height in
    /// world units; z is the distance in front of the camera (negative behind it).
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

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
    }
}
