// Stands in for UnityEngine.Object: destroyed objects compare equal to null; Instantiate deep-copies a
// hierarchy (serialized fields copied, references inside the copy remapped); Destroy / DestroyImmediate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (Dead(a) && Dead(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
        /// <summary>Destroys at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj) => Host.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);
    }

    /// <summary>Instantiate's copy, and the list of serialized fields (public or [SerializeField]).</summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = Build(srcRoot, map);
            // A placeholder template stands for a prefab, which would be active: its copies are.
            clone.activeSelfField = srcRoot.placeholder || srcRoot.activeSelfField;
            clone.name = srcRoot.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c) CopyFields(c, kv.Value, map, 0);
            clone.transform.Attach(parent);
            Host.RefreshTree(clone);
            return map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { activeSelfField = src.activeSelfField };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.go = go;
                    go.components.Add(copy);
                    map[c] = copy;
                }
            foreach (var child in src.transform.children)
            {
                var k = Build(child.gameObject, map);
                k.transform.parentField = go.transform;
                go.transform.children.Add(k.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = CloneValue(f.GetValue(src), map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || SerializableClass(t);

        static bool SerializableClass(Type t) =>
            t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (depth > 10) return Skip;
            if (v is Array a)
            {
                var et = t.GetElementType();
                if (a.Rank != 1 || !Serializable(et)) return Skip;
                var r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), map, depth + 1); if (e != Skip) r.SetValue(e, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (!Serializable(t.GetGenericArguments()[0])) return Skip;
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { var e = CloneValue(x, map, depth + 1); r.Add(e == Skip ? null : e); }
                return r;
            }
            if (SerializableClass(t))
            {
                var r = RuntimeHelpers.GetUninitializedObject(t);
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                ctor?.Invoke(r, null);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return Skip;
        }
    }
}
