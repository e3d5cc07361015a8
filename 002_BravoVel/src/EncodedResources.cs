/*
 * Serves text assets from a list of resources assigned on a component instead of loading them from
 * disk. Awake stores the component in a static instance, so the static Load works only after that
 * Awake has run. A lookup matches a requested path exactly or with ".txt" appended, and
 * GetDirectories derives immediate subfolder names from the stored paths.
 */
using System.Collections.Generic;
using UnityEngine;

public class EncodedResources : MonoBehaviour
{

    [System.Serializable]
    public class Resource
    {
        public string name;
        public TextAsset asset;
        public string path;
    }

    public Resource[] resources;

    public static EncodedResources instance;
    private void Awake()
    {
        instance = this;
    }

    public static TextAsset Load(string name, System.Type type = null)
    {
        if (type == typeof(TextAsset) || type == null)
        {
            return instance.LoadTextAsset(name);
        }
        // Any type other than TextAsset is logged as an error and gives null.
        Debug.LogError("Trying to load something that isn't text from encoded resources: " + type + " name: " + name);
        return null;
    }

    TextAsset LoadTextAsset(string name)
    {
        for (int i = 0; i < resources.Length; i++)
        {
            // Linear scan where the first entry whose path matches wins, so a duplicate path hides
            // later ones; the name field plays no part in the match.
            if ((resources[i].path == name) || (resources[i].path == name + ".txt"))
            {
                return resources[i].asset;
            }
        }

        return null;
    }

    public string[] GetDirectories(string folder)
    {
        if(!folder.EndsWith("/"))
        {
            folder += "/";
        }

        HashSet<string> directories = new HashSet<string>();
                
        for (int i = 0; i < resources.Length; i++)
        {
            if(resources[i].path.StartsWith(folder))
            {
                // Example: folder "a" becomes "a/", so "a/b/c.txt" yields "b", while "a/x.txt" has
                // no further slash and is skipped as a file.
                string path = resources[i].path.Substring(folder.Length);
                int index = path.IndexOf("/");
                if (index < 0)
                {
                    continue;
                }
                path = path.Substring(0, index);
                // The HashSet keeps each subfolder name once however many files sit under it.
                directories.Add(path);
            }
        }

        return new List<string>(directories).ToArray();
    }
}
