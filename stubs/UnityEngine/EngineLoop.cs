// Stand-in for the Unity player loop: a frame loop that tests and Program.cs drive (Awake, OnEnable, Start,
// Update, LateUpdate, coroutines, OnDisable, OnDestroy, end-of-frame destruction and scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives frames by hand. Each Step advances Time by FrameStep and runs queued next-frame
    /// actions. It calls Start once for each active, enabled script, then runs Update, invokes,
    /// coroutines, LateUpdate, end-of-frame coroutines and actions, and scene loads, and does
    /// pending destructions last. Objects and scripts live in static lists filled by Register and
    /// ComponentAdded. Messages are found by reflection and cached per type, name and parameter
    /// count, and an exception they throw is logged, not passed on. All of this state stays until
    /// Reset clears it.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Game time moves by this fixed step each frame, unlike Unity, where deltaTime follows the
        /// real clock; at 1/30, thirty Steps make one second.
        /// </summary>
        public static float FrameStep = 1f / 30f;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> otherObjects = new List<Object>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<double, Object>> timedDestroy = new List<KeyValuePair<double, Object>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Action> endOfFrameActions = new List<Action>();
        static readonly List<Action> nextFrameActions = new List<Action>();

        // Runs an action at the start of the next frame (before Start and Update).
        public static void NextFrame(Action action) { nextFrameActions.Add(action); }

        // One frame.
        public static void Step()
        {
            Time.Advance(FrameStep);
            Action[] queued = nextFrameActions.ToArray();
            nextFrameActions.Clear();
            foreach (Action a in queued) a();
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                object r = CallMessage(mb, "Start");
                if (r is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            foreach (MonoBehaviour mb in snapshot)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallMessage(mb, "Update");
            Invokes.Run();
            Coroutines.Resume(false);
            foreach (MonoBehaviour mb in snapshot)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");
            Coroutines.Resume(true);
            foreach (Action a in endOfFrameActions.ToArray()) a();
            SceneManagement.SceneManager.ProcessLoads();
            DestroyPending();
            PlayerPrefs.Flush();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        // Steps frames until done() is true (checked before each frame); returns whether it became true.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }

        // Destroys every object, clears coroutines and invokes, resets Time and the scene (for tests).
        public static void Reset()
        {
            // What the teardown's OnDisable/OnDestroy create (a manager reached there) goes too.
            for (int pass = 0; pass < 5 && gameObjects.Count > 0; pass++)
                foreach (GameObject g in gameObjects.ToArray())
                    if (!g.destroyed && g.transform.parentValue == null) DestroyNow(g);
            foreach (Object o in otherObjects.ToArray()) o.destroyed = true;
            gameObjects.Clear();
            behaviours.Clear();
            otherObjects.Clear();
            pendingDestroy.Clear();
            timedDestroy.Clear();
            endOfFrameActions.Clear();
            nextFrameActions.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.ResetScenes();
            PlayerPrefs.Unload();
            Resources.ClearCache();
        }

        // The player's application messages, for the start and tests: OnApplicationPause(bool),
        // OnApplicationFocus(bool) and OnApplicationQuit on every active script.
        public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
        public static void ApplicationFocus(bool focused) { Broadcast("OnApplicationFocus", focused); }
        internal static void ApplicationQuit() { Broadcast("OnApplicationQuit", null); }

        static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                MethodInfo m = FindMethod(mb.GetType(), message, arg == null ? 0 : 1);
                if (m == null) continue;
                try { m.Invoke(mb, arg == null ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Register(Object o) { otherObjects.Add(o); }
        internal static IEnumerable<GameObject> LiveGameObjects() { return gameObjects.Where(g => !g.destroyed && !g.isAsset).ToArray(); }
        internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject g in LiveGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (Object o in otherObjects.ToArray())
                if (!o.destroyed && type.IsInstanceOfType(o)) yield return o;
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
            methods[key] = found;
            return found;
        }

        internal static object CallMessage(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            object[] args = new[] { value };
            if (m == null) { m = FindMethod(mb.GetType(), name, 0); args = null; }
            if (m == null) return false;
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        // ---- lifecycle ----
        static void Activate(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awakened)
            {
                c.awakened = true;
                if (c is MonoBehaviour) CallMessage(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                if (b is MonoBehaviour) CallMessage(b, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); }
            if (c is Behaviour b && b.enableCalled)
            {
                b.enableCalled = false;
                if (b is MonoBehaviour) CallMessage(b, "OnDisable");
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            Activate(c);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else if (b.enableCalled)
            {
                b.enableCalled = false;
                if (b is MonoBehaviour) CallMessage(b, "OnDisable");
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        // Called after activeSelf or the parent changed; fires OnEnable/Awake or OnDisable on the subtree.
        internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject g in Subtree(go).ToArray())
            {
                if (now && !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (now) Activate(c); else Deactivate(c);
                }
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0) timedDestroy.Add(new KeyValuePair<double, Object>(Time.timeValue + t, obj));
            else if (!obj.destroyPending) { obj.destroyPending = true; pendingDestroy.Add(obj); }
        }

        static void DestroyPending()
        {
            foreach (var kv in timedDestroy.ToArray())
                if (Time.timeValue >= kv.Key - 1e-9) { timedDestroy.Remove(kv); ScheduleDestroy(kv.Value, 0); }
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                GameObject[] tree = Subtree(go).ToArray();
                if (go.activeInHierarchy)
                    foreach (GameObject g in tree)
                        if (g.activeInHierarchy)
                            foreach (Component c in g.components.ToArray()) Deactivate(c);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                // Removed in one pass each: Object's Equals makes List.Remove quadratic on a large scene.
                foreach (GameObject g in tree) g.destroyed = true;
                gameObjects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                go.transform.DetachFromParent();
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c.gameObject != null && c.gameObject.activeInHierarchy) Deactivate(c);
                DestroyComponent(c);
                behaviours.RemoveAll(b => b.destroyed);
                c.gameObject?.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject) { CallMessage(obj, "OnDisable"); CallMessage(obj, "OnDestroy"); }
                obj.destroyed = true;
                otherObjects.Remove(obj);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.awakened) CallMessage(mb, "OnDestroy");
            }
            c.destroyed = true;
        }
    }
}
