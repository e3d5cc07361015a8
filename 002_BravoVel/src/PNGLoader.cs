/*
 * Loads a PNG from disk into a Texture2D on a coroutine and passes it, or null on failure, to a
 * callback. Awake stores the component in the static instance so other code can reach it, and
 * LocalLoadPNG starts the coroutine on that object. iconsLoading counts loads that have not yet
 * passed their one-frame wait. A maxWidth or maxHeight of -1 turns off that size limit.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class PNGLoader : MonoBehaviour
{
    public static PNGLoader instance;

    public static int iconsLoading;

    private void Awake()
    {
        PNGLoader.instance = this;
    }

    public void LocalLoadPNG(string filename, string path, PNGLoader.TextureLoaded callback, int maxWidth = 184, int maxHeight = 184, TextureFormat format = TextureFormat.ARGB32)
    {
        base.StartCoroutine(this.CoLocalLoadPNG(filename, path, callback, maxWidth, maxHeight, format));
    }

    private IEnumerator CoLocalLoadPNG(string filename, string path, PNGLoader.TextureLoaded callback, int maxWidth = 184, int maxHeight = 184, TextureFormat format = TextureFormat.ARGB32)
    {
        // The counter rises before the first yield and falls after it, before the file is
        // tried, so a missing file or a read error leaves it as it was.
        PNGLoader.iconsLoading++;
        string filepath = Path.Combine(path, filename);
        yield return null;
        PNGLoader.iconsLoading--;
        try
        {
            // A '.png' extension is added only when the path as given does not exist and does not
            // already end with it.
            if (!File.Exists(filepath) && !filepath.EndsWith(".png"))
            {
                filepath += ".png";
            }

            if (File.Exists(filepath))
            {
                byte[] fileBytes = File.ReadAllBytes(filepath);
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(fileBytes);
                // An image is rejected if it is wider than maxWidth, taller than maxHeight, or has
                // a format after LoadImage that differs from format. A rejected image reaches the
                // callback as null.
                if ((maxWidth != -1 && tex.width > maxWidth) || (maxHeight != -1 && tex.height > maxHeight) || tex.format != format)
                {
                    Debug.Log("Error loading Image - Not correct format " + maxWidth + "x" + maxHeight + " " + format.ToString());
                    Debug.Log("Values: " + tex.width + "x" + tex.height + " " + tex.format);
                    if (callback != null)
                    {
                        callback(filename, null);
                        yield break;
                    }
                }
                else if (callback != null)
                {
                    callback(filename, tex);
                    yield break;
                }
            }
            else
            {
                // A missing file and a caught exception also give the callback null, so a set
                // callback hears back on each failure path.
                Debug.Log("Error loading Image - file not found: '" + filepath + "'");
                if (callback != null)
                {
                    callback(filename, null);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error loading Image " + ex);
            if (callback != null)
            {
                callback(filename, null);
            }
            yield break;
        }
        yield break;
    }

    public delegate void TextureLoaded(string name, Texture2D tex);
}
