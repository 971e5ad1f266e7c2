// Stands in for UnityEngine.GameObject: name, components, active state, SendMessage. Every object's
// transform is a RectTransform. GetComponent<T> of a concrete component type that is missing adds it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool sceneRoot;   // a root of the scene (not a template/prefab)
        internal bool placeholder; // a blank template standing for a prefab the scene would give
        internal bool dying;       // being destroyed: counts as inactive
        readonly RectTransform rect;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            rect = new RectTransform { go = this };
            components.Add(rect);
            if (inScene) { sceneRoot = true; Host.roots.Add(this); }
        }

        public Transform transform => rect;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = rect; ; t = t.parentField)
                {
                    var g = t.go;
                    if (!g.activeSelfField || g.destroyed || g.dying) return false;
                    if (t.parentField == null) return g.sceneRoot;
                }
            }
        }

        /// <summary>OnEnable/OnDisable (and a first Awake) run at once for the components that change state.</summary>
        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) Host.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent: not a concrete component type: " + type);
            if (typeof(Transform).IsAssignableFrom(type)) return rect;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Placeholders.Fill(c);
            c.Refresh();
            return c;
        }

        internal Component Find(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal static bool CanAdd(Type t) =>
            typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
            && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        public T GetComponent<T>()
        {
            var c = Find(typeof(T));
            if (c == null && !destroyed && CanAdd(typeof(T))) c = AddComponent(typeof(T));
            return c == null ? default : (T)(object)c;
        }

        /// <summary>Looks only: never adds the component.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            var c = Find(typeof(T));
            component = c == null ? default : (T)(object)c;
            return c != null;
        }

        /// <summary>Self first, then children depth first; active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var c = Find(typeof(T));
            if (c != null) return (T)(object)c;
            foreach (var child in rect.children)
            {
                var r = child.go.GetComponentInChildren<T>();
                if (r != null) return r;
            }
            return default;
        }

        /// <summary>Calls the method of that name (any access) on every MonoBehaviour of this active object.
        /// A string argument is converted to the parameter type where needed.</summary>
        public void SendMessage(string methodName) => SendMessage(methodName, null);

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.destroyed) continue;
                    var m = FindReceiver(c.GetType(), methodName, value != null);
                    if (m == null) continue;
                    received = true;
                    object[] args = null;
                    if (m.GetParameters().Length == 1)
                    {
                        var pt = m.GetParameters()[0].ParameterType;
                        object arg = value;
                        if (value is string s && pt != typeof(string) && pt != typeof(object))
                            arg = pt.IsEnum ? Enum.Parse(pt, s, true) : Convert.ChangeType(s, pt, CultureInfo.InvariantCulture);
                        args = new[] { arg };
                    }
                    Host.Call(c, m, args);
                }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static MethodInfo FindReceiver(Type type, string name, bool withArg)
        {
            MethodInfo best = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == (withArg ? 1 : 0)) return m;
                    if (n <= 1 && best == null) best = m;
                }
            return best;
        }
    }
}
