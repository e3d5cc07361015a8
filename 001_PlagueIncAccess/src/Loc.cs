using System;
using System.Collections.Generic;
using System.IO;

namespace PlagueIncAccess
{
    /// <summary>
    /// The layer's string table, read from lang/en.txt beside the layer's assembly: one
    /// `key=text` per line, `#` starts a comment, `{0}` takes T's number. A key with no text reads
    /// as the key itself, so a missing file never silences a line.
    /// </summary>
    public static class Loc
    {
        static readonly Dictionary<string, string> s_table = new Dictionary<string, string>(StringComparer.Ordinal);

        public static void Init()
        {
            s_table.Clear();
            string path = Path.Combine(Path.GetDirectoryName(typeof(Loc).Assembly.Location) ?? "", "lang", "en.txt");
            if (!File.Exists(path)) { PIALog.Warn("Loc: no string table at " + path); return; }
            foreach (string raw in File.ReadAllLines(path))
            {
                // The text is kept as written: some start with ", " to follow a label.
                int eq = raw.IndexOf('=');
                if (raw.StartsWith("#") || eq <= 0) continue;
                s_table[raw.Substring(0, eq).Trim()] = raw.Substring(eq + 1);
            }
        }

        public static string T(string key) => s_table.TryGetValue(key, out string text) ? text : key;

        public static string T(string key, int n) => string.Format(T(key), n);
    }
}
