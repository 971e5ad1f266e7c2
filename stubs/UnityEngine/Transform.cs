// Stands in for UnityEngine.Transform and RectTransform: hierarchy, sibling order, Find by '/' path
// (a missing path is created, as the scene is not written), local position/rotation/scale, sizeDelta.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentField; set => SetParent(value); }
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>Child by name, '/' walking levels, a leading '/' starting at the scene root; "" is this
        /// transform. Objects missing on the path are created (active, empty) and returned.</summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            var parts = n.Split('/');
            Transform cur = this;
            int i = 0;
            if (n.StartsWith("/"))
            {
                for (i = 1; i < parts.Length && parts[i].Length == 0; i++) { }
                if (i == parts.Length) return this;
                GameObject root = null;
                foreach (var r in Host.roots) if (!r.destroyed && r.name == parts[i]) { root = r; break; }
                cur = (root ?? new GameObject(parts[i])).transform;
                i++;
            }
            for (; i < parts.Length; i++)
            {
                if (parts[i].Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.children) if (c.go.name == parts[i]) { next = c; break; }
                if (next == null)
                {
                    next = new GameObject(parts[i], false).transform;
                    next.parentField = cur;
                    cur.children.Add(next);
                }
                cur = next;
            }
            return cur;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentField)) return;
            var world = position;
            bool was = go.activeInHierarchy;
            Attach(p);
            // Only the position is kept here. Unity also keeps the world rotation and scale.
            if (worldPositionStays) position = world;
            if (was != go.activeInHierarchy) Host.RefreshTree(go);
        }

        /// <summary>Moves under <paramref name="p"/> (last sibling), or to the scene roots when null; no messages.</summary>
        internal void Attach(Transform p)
        {
            if (parentField != null) parentField.children.Remove(this);
            else if (go.sceneRoot) { Host.roots.Remove(go); go.sceneRoot = false; }
            parentField = p;
            if (p != null) p.children.Add(this);
            else { go.sceneRoot = true; Host.roots.Add(go); }
        }

        public void SetSiblingIndex(int index)
        {
            var list = parentField != null ? parentField.children : null;
            // A root transform is left where it is in this stub. Unity reorders it among the scene
            // roots.
            if (list == null) return;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 position
        {
            // World position here adds only the parents' positions and ignores their rotation and
            // scale. Unity applies both.
            get => parentField == null ? m_LocalPosition : parentField.position + m_LocalPosition;
            set => m_LocalPosition = parentField == null ? value : value - parentField.position;
        }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles
        {
            get => (parentField == null ? m_LocalRotation : Rotation(parentField) * m_LocalRotation).eulerAngles;
            set
            {
                var q = Quaternion.Euler(value);
                if (parentField != null) { var p = Rotation(parentField); q = new Quaternion(-p.x, -p.y, -p.z, p.w) * q; }
                m_LocalRotation = q;
            }
        }
        static Quaternion Rotation(Transform t) => t.parentField == null ? t.m_LocalRotation : Rotation(t.parentField) * t.m_LocalRotation;
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }
}
