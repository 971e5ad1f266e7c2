// Stand-in only: the blanks that a scene would have assigned. When a component is added, its public and
// [SerializeField] fields that are still null get: Sprite, AudioClip, Material - a blank named after the
// field; GameObject, Transform or a concrete Component type - a blank template object named after the
// field carrying that component (inactive and outside the scene; inside a template it is a child of the
// owner, so that copies remap it); arrays of these (and of Color) - ArrayLength elements. Other fields stay.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Placeholders
    {
        /// <summary>Covers every index the scripts use into inspector arrays (largest fixed index 9; data-driven
        /// indices such as store icons, gacha levels and craft icons stay small).</summary>
        internal const int ArrayLength = 64;
        static readonly List<Type> filling = new List<Type>();

        internal static void Fill(Component c)
        {
            var type = c.GetType();
            if (filling.Contains(type) || filling.Count > 4) return;
            filling.Add(type);
            try
            {
                foreach (var f in Cloner.SerializedFields(type))
                {
                    if (IsEngine(f.DeclaringType) || f.GetValue(c) != null) continue;
                    var v = Make(f.FieldType, f.Name, c);
                    if (v != null) f.SetValue(c, v);
                }
            }
            finally { filling.RemoveAt(filling.Count - 1); }
        }

        static bool IsEngine(Type t)
        {
            var ns = t.Namespace ?? "";
            return ns == "UnityEngine" || ns.StartsWith("UnityEngine.") || ns == "TMPro";
        }

        static object Make(Type t, string name, Component owner)
        {
            if (t == typeof(Sprite)) return Sprite.Blank(name);
            if (t == typeof(AudioClip)) return new AudioClip(name);
            if (t == typeof(Material)) return new Material(name);
            if (t == typeof(GameObject)) return Template(name, null, owner);
            if (t == typeof(Transform) || t == typeof(RectTransform)) return Template(name, null, owner).transform;
            if (GameObject.CanAdd(t)) return Template(name, t, owner).Find(t);
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var et = t.GetElementType();
                var a = Array.CreateInstance(et, ArrayLength);
                if (et == typeof(Color)) return a;
                for (int i = 0; i < ArrayLength; i++)
                {
                    var e = Make(et, name + "_" + i, owner);
                    if (e == null) return null;
                    a.SetValue(e, i);
                }
                return a;
            }
            return null;
        }

        /// <summary>A blank template object (inactive, outside the scene), or a child of <paramref name="owner"/>'s
        /// object when that is itself part of a template; optionally with one child and a component.</summary>
        internal static GameObject Template(string name, Type component, Component owner, bool withChild = false)
        {
            var go = new GameObject(name, false);
            var root = owner?.transform;
            while (root != null && root.parentField != null) root = root.parentField;
            if (root != null && !root.go.sceneRoot)
            {
                go.transform.parentField = owner.transform;
                owner.transform.children.Add(go.transform);
            }
            else { go.activeSelfField = false; go.placeholder = true; }
            if (withChild)
            {
                var child = new GameObject(name + " Child", false);
                child.transform.parentField = go.transform;
                go.transform.children.Add(child.transform);
            }
            if (component != null) go.AddComponent(component);
            return go;
        }
    }
}
