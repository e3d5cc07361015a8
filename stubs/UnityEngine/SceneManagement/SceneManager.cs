// Stand-in for the Unity engine (UnityEngine.SceneManagement): one always-loaded scene holding every root GameObject.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";

        public bool isLoaded => true;

        // Root objects (no parent) that are alive, except those marked DontDestroyOnLoad, as in Unity.
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (Object o in EngineLoop.AllObjects())
                if (o is GameObject go && go.IsAlive && go.transform.parent == null && !go.m_DontDestroyOnLoad) roots.Add(go);
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static int sceneCount => 1;

        public static Scene GetSceneAt(int index) => new Scene();
    }
}
