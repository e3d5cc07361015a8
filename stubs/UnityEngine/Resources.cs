// Stand-in for the Unity engine (UnityEngine): Resources.Load, reading text assets (and images) from files under a resources folder, and TextAsset.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }

        /// <summary>The bytes read as UTF-8 (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes => m_Bytes;

        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>Folder the asset paths are relative to; default "Resources" next to the program.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", "" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };

        /// <summary>Loads "a/b" (path without extension) from RootPath: a TextAsset for .txt, .xml, .json, .bytes, .csv
        /// or extensionless files, else a Texture2D for .png/.jpg files. Null when there is no such file.</summary>
        public static Object Load(string path) => (Object)LoadText(path) ?? LoadImage(path);

        /// <summary>Like Load, but only an asset of the given type (images are looked for first when a texture is asked for).</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == null) return Load(path);
            Object o = typeof(TextAsset).IsAssignableFrom(systemTypeInstance) ? LoadText(path)
                : systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) ? LoadImage(path) : Load(path);
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        static string Find(string path, string[] extensions)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string basePath = Path.Combine(RootPath, path.Replace('\\', '/'));
            foreach (string ext in extensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            return null;
        }

        static TextAsset LoadText(string path)
        {
            string file = Find(path, s_TextExtensions);
            return file == null ? null : new TextAsset(File.ReadAllBytes(file), Path.GetFileName(path));
        }

        static Texture2D LoadImage(string path)
        {
            string file = Find(path, s_ImageExtensions);
            if (file == null) return null;
            var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            tex.LoadImage(File.ReadAllBytes(file));
            return tex;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }
}
