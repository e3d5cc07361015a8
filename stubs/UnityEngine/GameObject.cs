// Stand-in for the Unity engine (UnityEngine): GameObject, the container of components, with activation and messaging.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        /// <summary>Held only (nothing renders or collides).</summary>
        public int layer { get; set; }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return IsAlive;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.OnActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Components the type requires come first, as the engine adds them.
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { r.m_Type0, r.m_Type1 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);
            // This stub does not check DisallowMultipleComponent, unlike Unity, which refuses to
            // add a second component of such a type.
            var c = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy) EngineLoop.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && c.IsAlive) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && c.IsAlive) return c;
            return null;
        }

        // By class name (without namespace); components of derived classes match too.
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.IsAlive) continue;
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                    if (t.Name == type) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t && c.IsAlive) list.Add(t);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && c.IsAlive) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        // Depth first, this object first; inactive objects (and their subtrees) only with includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in m_Transform.Subtree(includeInactive))
                list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            foreach (GameObject go in m_Transform.Subtree(includeInactive))
                list.AddRange(go.GetComponents(type));
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (Object o in EngineLoop.AllObjects())
                if (o is GameObject go && go.IsAlive && go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        // Calls the named method (any visibility, no parameter or one) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (!activeInHierarchy) return; // like Unity, inactive objects get no messages
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.IsAlive) continue;
                MethodInfo m = EngineLoop.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                EngineLoop.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
