// Stands in for UnityEngine.SceneManagement.SceneManager. Scene 0 is the text file Main.txt: one object a
// line, `path [(inactive)] [(locked)] [: Component, Component]`, paths from the scene root, '#' starts a
// comment; `(locked)` is a button that starts not interactable. An item `Component.field = value` in the
// list sets an inspector field of the object's component of that type (added if missing): another
// object of the scene by its path, or a plain value.
// Its folder is $VALNODOR_SCENES, else the first `scenes/` folder found walking up from the current
// directory or from the program's directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys every object and builds the scene, at the end of the current frame (or the start of the next).</summary>
        public static void LoadScene(int sceneBuildIndex) => Host.RequestScene(sceneBuildIndex);

        /// <summary>Creates every object of the scene with its active state, then adds the components in file order.</summary>
        internal static void Build(int index)
        {
            var file = index == 0 ? SceneFile() : null;
            if (file == null) { Debug.LogError("Scene " + index + " not found (scenes/Main.txt; VALNODOR_SCENES)"); return; }
            var entries = new List<(GameObject go, string[] components)>();
            var locked = new List<GameObject>();
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                string[] comps = Array.Empty<string>();
                int colon = line.IndexOf(':');
                if (colon >= 0)
                {
                    comps = line.Substring(colon + 1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    line = line.Substring(0, colon);
                }
                line = line.Trim();
                bool isLocked = line.EndsWith("(locked)");
                if (isLocked) line = line.Substring(0, line.Length - "(locked)".Length).Trim();
                bool inactive = line.EndsWith("(inactive)");
                if (inactive) line = line.Substring(0, line.Length - "(inactive)".Length).Trim();
                var parts = line.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var root = Host.Find(parts[0])?.transform ?? new GameObject(parts[0]).transform;
                var go = root.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
                if (inactive) go.activeSelfField = false;
                if (isLocked) locked.Add(go);
                entries.Add((go, comps));
            }
            foreach (var (go, comps) in entries)
                foreach (var item in comps)
                {
                    int eq = item.IndexOf('=');
                    var name = eq < 0 ? item : item.Substring(0, item.LastIndexOf('.', eq));
                    var type = ComponentType(name);
                    if (type == null) Debug.LogError("Scene: unknown component " + name);
                    else if (go.destroyed) continue;
                    else if (eq < 0) go.AddComponent(type);
                    else SetField(go.Find(type) ?? go.AddComponent(type), item.Substring(name.Length + 1, eq - name.Length - 1).Trim(), item.Substring(eq + 1).Trim());
                }
            foreach (var go in locked) go.GetComponent<UI.Button>().interactable = false;
        }

        /// <summary>An inspector field: for an object reference the scene object at the path <paramref name="value"/>
        /// (or its component of the field's type), else a plain value (a Vector2 as "x y").</summary>
        static void SetField(Component c, string field, string value)
        {
            var f = Array.Find(Cloner.SerializedFields(c.GetType()), x => x.Name == field);
            if (f == null) { Debug.LogError("Scene: no field " + field + " on " + c.GetType().Name); return; }
            var t = f.FieldType;
            if (typeof(Object).IsAssignableFrom(t))
            {
                var go = c.transform.Find("/" + value).gameObject;
                f.SetValue(c, t == typeof(GameObject) ? go : go.Find(t) ?? go.AddComponent(t));
            }
            else if (t == typeof(Vector2))
            {
                var xy = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                f.SetValue(c, new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
            }
            else f.SetValue(c, Convert.ChangeType(value, t, CultureInfo.InvariantCulture));
        }

        static string SceneFile()
        {
            var dir = Environment.GetEnvironmentVariable("VALNODOR_SCENES");
            if (!string.IsNullOrEmpty(dir)) return File.Exists(Path.Combine(dir, "Main.txt")) ? Path.Combine(dir, "Main.txt") : null;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var f = Path.Combine(d.FullName, "scenes", "Main.txt");
                    if (File.Exists(f)) return f;
                }
            return null;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A component type by simple (or full) name over the loaded assemblies and those they reference.</summary>
        static Type ComponentType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            for (int attempt = 0; attempt < 2 && found == null; attempt++)
            {
                if (attempt == 1) LoadReferences();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (var t in all)
                        if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
                            && (found == null || found.Assembly == typeof(Component).Assembly))
                            found = t;
                }
            }
            return types[name] = found;
        }

        static void LoadReferences()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
                foreach (var r in queue.Dequeue().GetReferencedAssemblies())
                    if (!r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && seen.Add(r.FullName))
                        try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
        }
    }
}
