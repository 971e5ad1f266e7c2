// Stand-in only (Unity has no such class): the host's handle on the engine - start, frames, lookup,
// pause/focus - plus the engine's internal frame loop, messages, coroutines and deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static List<Action> nextFrame = new List<Action>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int pendingScene = -1;
        static double fixedTime;

        /// <summary>The scene's root objects.</summary>
        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>A new game: destroys every object, forgets pending work, resets Time, re-reads PlayerPrefs
        /// from their file, forgets loaded bundle assets, then loads scene 0.</summary>
        public static void Start()
        {
            DestroyAll();
            routines.Clear(); nextFrame.Clear(); destroyQueue.Clear();
            pendingScene = -1;
            Time.now = 0; fixedTime = 0; Time.deltaTime = 0; Time.frameCount = 0;
            PlayerPrefs.Reload();
            AssetBundle.ClearCache();
            SceneManager.Build(0);
        }

        /// <summary>One frame of <paramref name="seconds"/>: actions queued for this frame, fixed steps,
        /// Start of new components, Update, coroutines, destroys, end-of-frame coroutines, a pending scene load.</summary>
        public static void Frame(float seconds)
        {
            if (pendingScene >= 0) LoadPending();
            Time.frameCount++;
            Time.deltaTime = seconds;
            Time.now += seconds;
            var actions = nextFrame; nextFrame = new List<Action>();
            foreach (var a in actions)
                try { a(); } catch (Exception e) { Debug.LogError(e); }
            int steps = 0;
            // Fixed steps only resume WaitForFixedUpdate coroutines: no FixedUpdate message is
            // sent, unlike Unity. At most 20 steps run per frame, and then fixed time jumps to
            // now. If the step were 0.02 s, a 1 s frame would run 20 of its 50 steps and drop the
            // rest.
            while (fixedTime + Time.fixedDeltaTime <= Time.now && steps++ < 20) { fixedTime += Time.fixedDeltaTime; Resume(typeof(WaitForFixedUpdate)); }
            if (fixedTime + Time.fixedDeltaTime <= Time.now) fixedTime = Time.now;
            // Repeated passes let components that are added or enabled during a Start also get
            // Start before this frame's Update. The passes stop at 10 even if more keep appearing.
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var c in LiveComponents())
                    if (!c.started && c.live && !c.destroyed) { any = true; c.started = true; Send(c, "Start"); }
                if (!any) break;
            }
            // Only Update is sent each frame. No LateUpdate message is sent, unlike Unity.
            foreach (var c in LiveComponents())
                if (c.started && c.live && !c.destroyed) Send(c, "Update");
            Resume(null);
            FlushDestroys();
            Resume(typeof(WaitForEndOfFrame));
            FlushDestroys();
            if (pendingScene >= 0) LoadPending();
        }

        /// <summary>The object at <paramref name="path"/> ('/'-separated, from the scene root), without creating it.
        /// A part "Name#n" names the n-th (from 1) child called Name, e.g. one of several "X(Clone)" in a list.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            Transform cur = null;
            foreach (var r in roots) if (!r.destroyed && r.name == parts[0]) { cur = r.transform; break; }
            for (int i = 1; i < parts.Length && cur != null; i++)
            {
                Transform next = null;
                foreach (var c in cur.children) if (c.go.name == parts[i]) { next = c; break; }
                int hash = parts[i].LastIndexOf('#');
                if (next == null && hash > 0 && int.TryParse(parts[i].Substring(hash + 1), out int n))
                    foreach (var c in cur.children) if (c.go.name == parts[i].Substring(0, hash) && --n == 0) { next = c; break; }
                cur = next;
            }
            return cur?.go;
        }

        /// <summary>Sends OnApplicationPause(paused) to every live component.</summary>
        public static void Pause(bool paused = true) { foreach (var c in LiveComponents()) Send(c, "OnApplicationPause", paused); }

        /// <summary>Sends OnApplicationFocus(focused) to every live component.</summary>
        public static void Focus(bool focused) { foreach (var c in LiveComponents()) Send(c, "OnApplicationFocus", focused); }

        /// <summary>Runs <paramref name="action"/> at the start of the next frame.</summary>
        internal static void NextFrame(Action action) => nextFrame.Add(action);

        /// <summary>SceneManager.LoadScene: done at the end of the current frame, or at the start of the next.</summary>
        internal static void RequestScene(int index) => pendingScene = index;

        static void LoadPending()
        {
            int index = pendingScene;
            pendingScene = -1;
            DestroyAll();
            SceneManager.Build(index);
        }

        static void DestroyAll()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear();
        }

        static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (var r in roots.ToArray()) Collect(r, list);
            return list;
        }

        static void Collect(GameObject go, List<Component> list)
        {
            if (!go.activeSelfField || go.destroyed) return;
            foreach (var c in go.components) if (c.live && c is MonoBehaviour) list.Add(c);
            foreach (var t in go.transform.children) Collect(t.go, list);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) c.Refresh();
            foreach (var t in go.transform.children.ToArray())
                if (t.go.activeSelfField) RefreshTree(t.go);
        }

        // ---- messages ----

        internal static void Send(Component c, string message, object arg = null)
        {
            if (!(c is MonoBehaviour)) return;
            var key = (c.GetType(), message, arg == null ? 0 : 1);
            MethodInfo m;
            lock (messages)
                if (!messages.TryGetValue(key, out m))
                {
                    for (var t = c.GetType(); m == null && t != null && t != typeof(Component); t = t.BaseType)
                        foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (mi.Name == message && mi.GetParameters().Length == key.Item3 && !mi.IsGenericMethodDefinition) { m = mi; break; }
                    messages[key] = m;
                }
            if (m != null) Call(c, m, arg == null ? null : new[] { arg });
        }

        /// <summary>Calls a message; an exception is logged and ends only this call. A returned IEnumerator runs as a coroutine.</summary>
        internal static void Call(Component c, MethodInfo m, object[] args)
        {
            try
            {
                // Any message that returns an IEnumerator runs as a coroutine here, Update
                // included. Unity does this only for some messages, such as Start.
                if (m.Invoke(c, args) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (var co in routines) if (co.owner == (object)owner) co.done = true;
        }

        /// <summary>Resumes the routines whose wait is over; phase null = after Update, else the WaitFor type.</summary>
        static void Resume(Type phase)
        {
            foreach (var co in routines.ToArray())
            {
                if (co.done) continue;
                var w = co.wait;
                bool ready = w is Coroutine sub ? sub.done
                    : w is WaitForEndOfFrame || w is WaitForFixedUpdate ? phase == w.GetType()
                    : phase == null && co.frame < Time.frameCount && (w is WaitForSeconds ? Time.now >= co.until
                        : !(w is AsyncOperation op) || op.isDone);
                if (ready) Step(co);
            }
            routines.RemoveAll(co => co.done);
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy || co.stack.Count == 0) { co.done = true; break; }
                var e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogError(ex); co.done = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is Coroutine c && c.done) continue;
                if (y is AsyncOperation op && op.isDone) continue;
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds ws) co.until = Time.now + ws.seconds;
                return;
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.destroyed || destroyQueue.Contains(obj)) return;
            destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.dying) return;
                go.dying = true;
                RefreshTree(go);                          // OnDisable, coroutines stopped
                var all = new List<Component>();
                Gather(go, all);
                foreach (var c in all) if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
                var t = go.transform;
                if (t.parentField != null) t.parentField.children.Remove(t);
                else if (go.sceneRoot) { roots.Remove(go); go.sceneRoot = false; }
                t.parentField = null;
                MarkDestroyed(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component comp)
            {
                if (comp.live) { comp.live = false; Send(comp, "OnDisable"); }
                StopCoroutines(comp);
                if (comp.awoken) Send(comp, "OnDestroy");
                comp.go?.components.Remove(comp);
                comp.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Gather(GameObject go, List<Component> all)
        {
            all.AddRange(go.components);
            foreach (var t in go.transform.children) Gather(t.go, all);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; c.live = false; }
            foreach (var t in go.transform.children.ToArray()) MarkDestroyed(t.go);
        }
    }
}
