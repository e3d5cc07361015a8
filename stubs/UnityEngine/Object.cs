// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object (names, destruction, lookup, Unity's null semantics, hide flags).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
    }

    public partial class Object
    {
        string m_Name;

        // Set once the object is really destroyed; from then on it compares equal to null.
        internal bool m_Destroyed;

        // Set by Destroy until the end of the frame, when the object is really destroyed.
        internal bool m_DestroyPending;

        static int s_NextInstanceId;
        readonly int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);

        public Object()
        {
            EngineLoop.Register(this);
        }

        /// <summary>Unique for each object of the run.</summary>
        public int GetInstanceID() => m_InstanceId;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name ?? string.Empty;
        internal virtual void SetName(string value) => m_Name = value;

        internal bool IsAlive => !m_Destroyed;

        /// <summary>Held only (there is no editor or hierarchy window).</summary>
        public HideFlags hideFlags { get; set; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && this == null;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && exists.IsAlive;

        // Like Unity: a destroyed object equals null, two live objects are equal only when they are the same object.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null), bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (aNull) return !b.IsAlive;
            if (bNull) return !a.IsAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // The object is removed at the end of the current frame (OnDisable/OnDestroy run then).
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            EngineLoop.QueueDestroy(obj);
        }

        /// <summary>Destroys the object now rather than at the end of the frame.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            obj.m_DestroyPending = true;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.AllObjects())
                if (type.IsInstanceOfType(o) && IsFindable(o)) return o;
            return null;
        }

        // The returned array's element type is the requested type, so callers may cast it (e.g. to Component[]).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (Object o in EngineLoop.AllObjects())
                if (type.IsInstanceOfType(o) && IsFindable(o)) found.Add(o);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        // Only live objects count; scene objects only when their GameObject is active in the hierarchy.
        static bool IsFindable(Object o)
        {
            if (!o.IsAlive) return false;
            if (o is GameObject go) return go.activeInHierarchy;
            if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy;
            return true;
        }
    }
}
