using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Fills a component's serialized fields the way a scene would hand them over, with blank
    /// placeholders: a field of a component type gets a child GameObject named after the field,
    /// carrying that component (a GameObject field gets the child itself, a Transform field its
    /// transform); a field of a screen, sub-screen or overlay type is pointed at the one the scene
    /// holds, one of the field's own screen first (so a screen that stands more than once gets its own
    /// parts), then any (the one named like the field first, then one of that very type, then any that fits),
    /// or left empty when there is none. Arrays and lists start empty, strings empty, and classes
    /// marked [Serializable] as new objects, as Unity hands them over. The game's own components
    /// made this way are filled in turn, down to MaxDepth; engine and NGUI widgets keep their
    /// defaults.
    /// </summary>
    static class Blanks
    {
        const int MaxDepth = 3;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Assembly s_Game = typeof(CUIManager).Assembly;

        /// <summary>The scene's screens, sub-screens and overlays, which fields point at rather than get new blanks of.</summary>
        public static readonly List<MonoBehaviour> SceneObjects = new List<MonoBehaviour>();

        static bool IsSceneObjectType(Type t) =>
            typeof(IGameScreen).IsAssignableFrom(t) || typeof(IGameSubScreen).IsAssignableFrom(t) || typeof(CGameOverlay).IsAssignableFrom(t);

        /// <summary>How many blanks an array or list field of components starts with, where the code needs some ("Class.field").</summary>
        public static readonly Dictionary<string, int> Counts = new Dictionary<string, int>();

        /// <summary>Components a blank of a type also carries (beyond what its own code fetches with GetComponent).</summary>
        public static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>();

        /// <summary>Components the blank of one field carries ("Class.field"), e.g. a template the code copies and reads.</summary>
        public static readonly Dictionary<string, Type[]> FieldCarries = new Dictionary<string, Type[]>();

        public static void Fill(Component c, int depth = 0)
        {
            AddFetchedComponents(c);
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    object value = f.GetValue(c);
                    object filled = Counts.TryGetValue(t.Name + "." + f.Name, out int count)
                        ? Several(f.FieldType, f.Name, value, count, c.transform, depth)
                        : Blank(f.FieldType, f.Name, value, c.transform, depth);
                    if (!ReferenceEquals(filled, value)) f.SetValue(c, filled);
                    if (!ReferenceEquals(filled, value) && FieldCarries.TryGetValue(t.Name + "." + f.Name, out Type[] carried))
                    {
                        GameObject holder = filled is GameObject g ? g : ((Component)filled).gameObject;
                        foreach (Type k in carried)
                        {
                            Component made = holder.AddComponent(k);
                            if (depth < MaxDepth && k.Assembly == s_Game) Fill(made, depth + 1);
                        }
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        // The value the scene would give a field that holds value now (kept when it is already set).
        static object Blank(Type type, string name, object value, Transform parent, int depth)
        {
            if (type == typeof(string)) return value ?? "";
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                if (value is UnityEngine.Object o && o != null) return value;
                if (IsTemplate(name)) parent = Templates.transform;
                if (type == typeof(GameObject)) return Child(name, parent);
                if (type == typeof(Transform)) return Child(name, parent).transform;
                if (type == typeof(Material)) return new Material((Shader)null) { name = name };
                if (!typeof(Component).IsAssignableFrom(type)) return value; // other assets: textures, clips, fonts
                if (IsSceneObjectType(type)) return Linked(type, name, parent);
                if (type.IsAbstract || type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component)) return value;
                Component made = Child(name, parent).AddComponent(type);
                if (Companions.TryGetValue(type, out Type[] more))
                    foreach (Type m in more) made.gameObject.AddComponent(m);
                if (depth < MaxDepth && type.Assembly == s_Game) Fill(made, depth + 1);
                return made;
            }
            if (value != null) return value;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract
                && type.Assembly == s_Game && type.GetConstructor(Type.EmptyTypes) != null && depth < MaxDepth)
            {
                object made = Activator.CreateInstance(type);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!IsSerialized(f)) continue;
                    object v = f.GetValue(made);
                    object filled = Blank(f.FieldType, f.Name, v, parent, depth + 1);
                    if (!ReferenceEquals(filled, v)) f.SetValue(made, filled);
                }
                return made;
            }
            return value;
        }

        // An array or list of count blanks, named field_0, field_1, …
        static object Several(Type type, string name, object value, int count, Transform parent, int depth)
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = new List<object>();
            for (int i = 0; i < count; i++) items.Add(Blank(element, name + "_" + i, null, parent, depth));
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, count);
                for (int i = 0; i < count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }

        /// <summary>
        /// Adds to the component's GameObject the engine and NGUI components its own code fetches
        /// with GetComponent&lt;T&gt;() (read from its methods' calls), as the scene's object has them.
        /// </summary>
        static void AddFetchedComponents(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly == s_Game; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Fields))
                {
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch { continue; }
                    if (il == null) continue;
                    for (int i = 0; i + 4 < il.Length; i++)
                    {
                        if (il[i] != 0x28 && il[i] != 0x6F) continue; // call, callvirt
                        MethodBase called;
                        try { called = t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), t.IsGenericType ? t.GetGenericArguments() : null, m.IsGenericMethod ? m.GetGenericArguments() : null); }
                        catch { continue; }
                        if (called == null || called.Name != "GetComponent" || !called.IsGenericMethod) continue;
                        Type wanted = ((MethodInfo)called).GetGenericArguments()[0];
                        if (wanted.Assembly == s_Game || wanted.IsAbstract || wanted.IsInterface || !typeof(Component).IsAssignableFrom(wanted)
                            || wanted == typeof(Transform) || c.gameObject.GetComponent(wanted) != null) continue;
                        c.gameObject.AddComponent(wanted);
                    }
                }
            }
        }

        /// <summary>
        /// Prefabs and templates ("...Prefab", "...Pfb", "...Template" fields) are assets, not scene
        /// objects: their blanks are kept under an inactive holder outside the scene, so they never
        /// wake or update, while copies made of them (Instantiate) are active.
        /// </summary>
        static GameObject Templates
        {
            get
            {
                if (s_Templates == null)
                {
                    s_Templates = new GameObject("Prefabs");
                    s_Templates.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(s_Templates);
                }
                return s_Templates;
            }
        }
        static GameObject s_Templates;

        static bool IsTemplate(string fieldName) =>
            fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || fieldName.EndsWith("Pfb", StringComparison.Ordinal)
            || fieldName.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        static MonoBehaviour Linked(Type type, string fieldName, Transform from)
        {
            while (from.parent != null && from.parent.parent != null) from = from.parent; // the screen or overlay the field is on
            return Linked(type, fieldName, SceneObjects.FindAll(s => s.transform.IsChildOf(from))) ?? Linked(type, fieldName, SceneObjects);
        }

        static MonoBehaviour Linked(Type type, string fieldName, List<MonoBehaviour> among)
        {
            MonoBehaviour byName = among.Find(s => type.IsInstanceOfType(s) && string.Equals(s.name, fieldName, StringComparison.OrdinalIgnoreCase));
            return byName ?? among.Find(s => s.GetType() == type) ?? among.Find(type.IsInstanceOfType);
        }
    }
}
