/*
 * Holds Outbreak mode settings as string values keyed by name, loaded from and saved to the game's
 * save store as one flat array that alternates key and value. Typed setters convert values to
 * strings and mark the store dirty. Getters parse the strings back and fall back to a default when
 * a value is missing or cannot be parsed. Save writes only when something has changed since the
 * last write.
 */
using System.Collections.Generic;
using System.Globalization;

public class OutbreakSettings
{
    private Dictionary<string, string> settings = new Dictionary<string, string>();
    /// <summary>
    /// Set by every setter and by DeleteKey. Clear leaves it unchanged, so clearing alone is not
    /// written by Save.
    /// </summary>
    private bool isDirty;

    public void LoadSettings()
    {
        byte[] bytes = CGameManager.saves.LoadOutbreakSettings();
        if (bytes != null)
        {
            DataSerializer ds = new DataSerializer(bytes);
            string[] keyValues;
            ds.Get(out keyValues);
            // Pairs are read two at a time and an odd last element is ignored. Dictionary.Add
            // throws on a duplicate key, including one already loaded by an earlier call.
            for (int i = 0; i < keyValues.Length - 1; i += 2)
            {
                settings.Add(keyValues[i], keyValues[i + 1]);
            }
        }
    }

    public void Clear()
    {
        settings.Clear();
    }

    public void Save()
    {
        if (isDirty)
        {
            isDirty = false;
            DataSerializer ds = new DataSerializer();
            List<string> keyValues = new List<string>();
            foreach (var kv in settings)
            {
                keyValues.Add(kv.Key);
                keyValues.Add(kv.Value);
            }

            ds.Put(keyValues.ToArray());
            CGameManager.saves.SaveOutbreakSettings(ds.GetBytes());
        }
    }

    public void SetFloat(string key, float f)
    {
        isDirty = true;
        // Invariant culture, so GetFloat parses the value back the same way on any locale.
        settings[key] = f.ToString(CultureInfo.InvariantCulture);
    }

    public void SetInt(string key, int i)
    {
        isDirty = true;
        settings[key] = i.ToString();
    }

    public void SetString(string key, string s)
    {
        isDirty = true;
        settings[key] = s;
    }

    public float GetFloat(string key, float defaultValue = 0f)
    {
        string s = GetString(key);
        float f;
        return string.IsNullOrEmpty(s) || !float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? defaultValue : f;
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        string s = GetString(key);
        int i;
        return string.IsNullOrEmpty(s) || !int.TryParse(s, out i) ? defaultValue : i;
    }

    public string GetString(string key, string defaultValue = null)
    {
        string s;
        return settings.TryGetValue(key, out s) ? s : defaultValue;
    }

    public void DeleteKey(string key)
    {
        isDirty = true;
        settings.Remove(key);
    }
}
