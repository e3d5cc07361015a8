// Stand-in for the Unity engine (UnityEngine): Object.Instantiate, copying a GameObject with its components and children (or any other object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);

        /// <summary>The copy goes under parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)Clone(original, null, false, beforeActivation: t => { t.position = position; t.rotation = rotation; });
            return copy;
        }

        public static Object Instantiate(Object original) => Clone(original, null, false);

        // A GameObject (or a component of one) copies the whole object with its children: component fields are copied
        // (Object arrays and lists as new ones), and references to anything inside the copied tree point into the copy.
        // The copy is named "<name>(Clone)"; Awake/OnEnable run once it is built, if it is active. Other objects
        // (materials, text assets...) are copied field by field.
        static Object Clone(Object original, Transform parent, bool worldSpace, Action<Transform> beforeActivation = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object flat = CopyObject(original);
                flat.name = original.name + "(Clone)";
                return flat;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (Object copy in map.Values)
                if (copy is Component c && !(copy is Transform)) Remap(c, map);

            // Built inactive so nothing runs until every reference is in place.
            root.m_ActiveSelf = false;
            if (parent != null) root.transform.SetParent(parent, worldSpace);
            beforeActivation?.Invoke(root.transform);
            root.SetActive(source.m_ActiveSelf);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, hideFlags = source.hideFlags };
            go.m_ActiveSelf = source.m_ActiveSelf;
            Transform from = source.transform, to = go.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = go;
            map[from] = to;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || !c.IsAlive) continue;
                var copy = (Component)CopyObject(c);
                copy.m_GameObject = go;
                if (copy is MonoBehaviour mb) { mb.m_Awoken = false; mb.m_Started = false; }
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in from.m_Children.ToArray())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(to, false);
            }
            return go;
        }

        static Object CopyObject(Object original)
        {
            var copy = (Object)original.MemberwiseClone();
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            copy.UnshareCopiedState();
            EngineLoop.Register(copy);
            return copy;
        }

        // A copy made by Instantiate gives itself its own collections (engine classes that hold some override this).
        internal virtual void UnshareCopiedState() { }

        // Whether the engine copies a field: public or [SerializeField], not [NonSerialized], and not a dictionary.
        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized
            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>));

        // Rewrites the fields the game's classes declare (engine bookkeeping fields are left alone).
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    object value = f.GetValue(c);
                    if (value is ICollection && !(value is Array) && !Serialized(f))
                        f.SetValue(c, Activator.CreateInstance(value.GetType())); // not serialized: the copy starts with its own, empty
                    else if (value is Object o)
                    {
                        if (map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                    }
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var fresh = (Array)array.Clone();
                        for (int i = 0; i < fresh.Length; i++)
                            if (fresh.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) fresh.SetValue(m, i);
                        f.SetValue(c, fresh);
                    }
                    else if (value is IList list && value.GetType().IsGenericType
                             && value.GetType().GetGenericTypeDefinition() == typeof(List<>)
                             && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        var fresh = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object e in list) fresh.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
                        f.SetValue(c, fresh);
                    }
                }
            }
        }
    }
}
