using System;
using System.Collections.Generic;
using System.Reflection;

namespace PlagueIncAccess
{
    // ---------------------------------------------------------------
    // ReflCache - small reflection-resolution cache shared by the screens.
    //
    // Resolves a named field, property or method once per (type, name) and keeps the
    // MemberInfo, including a miss, so repeated lookups cost a dictionary read.
    public static class ReflCache
    {
        const BindingFlags Inst = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        const BindingFlags Stat = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        static readonly Dictionary<ValueTuple<Type,string>, FieldInfo>    s_fields  = new Dictionary<ValueTuple<Type,string>, FieldInfo>();
        static readonly Dictionary<ValueTuple<Type,string>, PropertyInfo> s_props   = new Dictionary<ValueTuple<Type,string>, PropertyInfo>();
        /// <summary>
        /// Arity is part of the key, so a lookup with -1 and one with a fixed count are cached
        /// apart and may resolve to different overloads.
        /// </summary>
        static readonly Dictionary<ValueTuple<Type,string,int>, MethodInfo> s_methods = new Dictionary<ValueTuple<Type,string,int>, MethodInfo>();

        /// <summary>A (possibly non-public, possibly static) field, or null.</summary>
        public static FieldInfo Field(Type t, string name)
        {
            if (t == null) return null;
            var key = new ValueTuple<Type,string>(t, name);
            FieldInfo f;
            if (s_fields.TryGetValue(key, out f)) return f;
            // Instance is tried before static, so an instance field hides a static one of the same
            // name. A null result is stored too, so a missing member costs one reflection scan and
            // then only dictionary reads.
            f = t.GetField(name, Inst) ?? t.GetField(name, Stat);
            s_fields[key] = f;
            return f;
        }

        /// <summary>A (possibly non-public, possibly static) property, or null.</summary>
        public static PropertyInfo Prop(Type t, string name)
        {
            if (t == null) return null;
            var key = new ValueTuple<Type,string>(t, name);
            PropertyInfo p;
            if (s_props.TryGetValue(key, out p)) return p;
            p = t.GetProperty(name, Inst) ?? t.GetProperty(name, Stat);
            s_props[key] = p;
            return p;
        }

        /// <summary>
        /// A method by name, with optional arity (-1 means any). Resolved once
        /// and held. Returns null if absent.
        /// </summary>
        public static MethodInfo Method(Type t, string name, int paramCount = -1)
        {
            if (t == null) return null;
            var key = new ValueTuple<Type,string,int>(t, name, paramCount);
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m)) return m;
            if (paramCount < 0)
            {
                // GetMethod throws when the name is overloaded, so the exception is swallowed and
                // the scan below picks the first match instead.
                try { m = t.GetMethod(name, Inst); } catch { }
                try { if (m == null) m = t.GetMethod(name, Stat); } catch { }
            }
            // Reached for a fixed arity, or when the name is overloaded; the first match in
            // GetMethods order wins, instance before static.
            if (m == null)
            {
                foreach (var mi in t.GetMethods(Inst))
                    if (mi.Name == name && (paramCount < 0 || mi.GetParameters().Length == paramCount)) { m = mi; break; }
                if (m == null)
                    foreach (var mi in t.GetMethods(Stat))
                        if (mi.Name == name && (paramCount < 0 || mi.GetParameters().Length == paramCount)) { m = mi; break; }
            }
            s_methods[key] = m;
            return m;
        }

        /// <summary>Read a field's value by name, or default if absent or mismatched.</summary>
        public static T FieldValue<T>(object obj, string name)
        {
            if (obj == null) return default(T);
            FieldInfo f = Field(obj.GetType(), name);
            if (f == null) return default(T);
            // A stored value of another type gives default rather than throwing, so a null and a
            // mismatch look the same to the caller.
            try { object v = f.GetValue(obj); return v is T ? (T)v : default(T); } catch { return default(T); }
        }
    }
}
