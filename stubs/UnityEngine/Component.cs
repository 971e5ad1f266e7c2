// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: the owner object, component lookup,
// enabled state with OnEnable/OnDisable, StartCoroutine.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started; // live: OnEnable called and OnDisable not yet

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);

        /// <summary>Brings the messages up to date with the object's state: Awake once when first active in
        /// hierarchy, then OnEnable / OnDisable when the component becomes live or stops being live.</summary>
        internal void Refresh()
        {
            if (destroyed || go == null) return;
            bool active = go.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Host.Send(this, "Awake");
                if (destroyed) return;
                active = go.activeInHierarchy;
            }
            bool should = active && (!(this is Behaviour b) || b.enabledField);
            if (should && !live) { live = true; Host.Send(this, "OnEnable"); }
            else if (!should && live) { live = false; Host.Send(this, "OnDisable"); }
            if (!active) Host.StopCoroutines(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool enabledField = true;
        public bool enabled { get => enabledField; set { if (enabledField == value) return; enabledField = value; Refresh(); } }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; refused (null, logged) while the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Host.StartRoutine(this, routine);
        }
    }
}
