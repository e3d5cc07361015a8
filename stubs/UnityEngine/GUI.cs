// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI and GUILayout (nothing is drawn and nothing is clicked or typed).
namespace UnityEngine
{
    public static class GUI
    {
        public static string TextArea(Rect position, string text) => text;

        /// <summary>Returns the text unchanged (cut to maxLength when that is positive).</summary>
        public static string TextField(Rect position, string text, int maxLength) =>
            text != null && maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
    }

    public static class GUILayout
    {
        public static void Label(string text) { }
        public static void Label(Texture image) { }
        public static bool Button(string text) => false;
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
    }
}
