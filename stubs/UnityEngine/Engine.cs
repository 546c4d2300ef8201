// Stand-in for the Unity player loop. Not a Unity API: the host program drives it. It keeps the live
// objects, runs the lifecycle messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnDisable, OnDestroy, OnApplicationQuit), coroutines, animators, scene loads and unloads, registered
// prefabs, work posted from other threads, and reads the settings (environment variables).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly List<(string name, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        private static readonly List<string> pendingUnloads = new List<string>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<MonoBehaviour> deferred;
        private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static Scene BuildingScene;
        internal static readonly List<Scene> LoadedScenes = new List<Scene>();

        /// <summary>Set by Application.Quit; the host's loop ends after the frame that saw it.</summary>
        public static bool QuitRequested { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        public static int FrameCount { get; private set; }

        /// <summary>Reads a setting: an environment variable, or the fallback when it is unset or empty.</summary>
        public static string Setting(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        public static void Post(Action action) => posted.Enqueue(action);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void RegisterPrefab(string name, Func<GameObject> build) => prefabs[name] = build;

        /// <summary>Makes the calling thread the main thread (the host's frame-loop thread).</summary>
        public static void TakeMainThread() => mainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>Destroys every object and forgets all running work; the registrations stay.</summary>
        public static void Reset()
        {
            TakeMainThread();
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            objects.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            pendingLoads.Clear();
            pendingUnloads.Clear();
            LoadedScenes.Clear();
            while (posted.TryDequeue(out _))
            {
            }
            Input.Clear();
            QuitRequested = false;
        }

        internal static void Register(GameObject go) => objects.Add(go);

        // ---- lifecycle ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out var m))
                {
                    for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, Type.EmptyTypes, null);
                    }
                    methods[(type, name)] = m;
                }
                return m;
            }
        }

        /// <summary>Calls a message method if the behaviour has one; an exception is logged, as Unity does.</summary>
        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                if (m.Invoke(mb, null) is IEnumerator routine && name == "Start")
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.isActiveAndEnabled && !mb.destroyed)
            {
                Call(mb, "OnEnable");
            }
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (deferred != null)
            {
                deferred.Add(mb);
            }
            else
            {
                Wake(mb);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours(GameObject go) =>
            go.GetComponentsInChildren<MonoBehaviour>(true);

        internal static HashSet<MonoBehaviour> ActiveBehaviours(GameObject go) =>
            new HashSet<MonoBehaviour>(Behaviours(go).Where(b => b.isActiveAndEnabled));

        internal static void ActiveChanged(GameObject go, HashSet<MonoBehaviour> before)
        {
            foreach (var mb in Behaviours(go).ToList())
            {
                if (!mb.awoken)
                {
                    if (deferred == null)
                    {
                        Wake(mb);
                    }
                }
                else if (mb.isActiveAndEnabled && !before.Contains(mb))
                {
                    Call(mb, "OnEnable");
                }
                else if (!mb.isActiveAndEnabled && before.Contains(mb))
                {
                    Call(mb, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool wasActive)
        {
            if (b is MonoBehaviour mb && mb.awoken && wasActive != mb.isActiveAndEnabled)
            {
                Call(mb, mb.isActiveAndEnabled ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Runs a builder with Awake held back until every object it makes exists, as a scene load does.</summary>
        internal static T Build<T>(Func<T> build)
        {
            var saved = deferred;
            deferred = new List<MonoBehaviour>();
            T result;
            try
            {
                result = build();
            }
            finally
            {
                var made = deferred;
                deferred = saved;
                foreach (var mb in made)
                {
                    Added(mb);
                }
            }
            return result;
        }

        internal static IEnumerable<Object> FindActive(Type type)
        {
            foreach (var go in objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (var c in go.components.ToList())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go?.factory == null)
            {
                // Unity's Instantiate can copy any GameObject or component. Here, an original
                // whose GameObject has no factory throws instead. LoadResource gives a factory to
                // names registered with RegisterPrefab.
                throw new NotSupportedException("Instantiate of an object that is not a registered prefab: " + original);
            }
            var copy = Build(() =>
            {
                // The clone is rebuilt by the factory rather than copied. Any changes made to the
                // original after it was built never reach the clone, unlike Unity, which copies
                // the original's current state.
                var made = go.factory();
                made.name = go.name + "(Clone)";
                if (parent != null)
                {
                    made.transform.SetParent(parent, false);
                }
                return made;
            });
            return original is Component ? copy.GetComponent(original.GetType()) : (Object) copy;
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                go.destroyed = true;
                go.transform.parentTransform?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                // Unity refuses to destroy a Transform component and logs an error instead. This
                // stub destroys the Transform's whole GameObject, with its children.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.isActiveAndEnabled)
                {
                    Call(mb, "OnDisable");
                }
                Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- coroutines ----

        public static Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        internal static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            if (owner != null && !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return new Coroutine(routine, owner) { done = true };
            }
            var co = new Coroutine(routine, owner);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && (routine == null || c.Runs(routine))))
            {
                co.Stop();
            }
        }

        // ---- scenes and resources ----

        internal static void QueueLoad(string name, LoadSceneMode mode) => pendingLoads.Add((name, mode));

        internal static void QueueUnload(string name) => pendingUnloads.Add(name);

        /// <summary>Destroys the scene's own root objects (not those kept on load) and forgets the scene.</summary>
        private static void UnloadNow(string name)
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && g.scene.name == name).ToList())
            {
                DestroyNow(go);
            }
            LoadedScenes.RemoveAll(s => s.name == name);
        }

        private static void LoadNow(string name, LoadSceneMode mode)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                {
                    DestroyNow(go);
                }
                LoadedScenes.Clear();
            }
            var scene = new Scene(name);
            LoadedScenes.Add(scene);
            var saved = BuildingScene;
            BuildingScene = scene;
            Build(() =>
            {
                build();
                return 0;
            });
            BuildingScene = saved;
        }

        internal static Object LoadResource(string path, Type type)
        {
            if (prefabs.TryGetValue(path, out var factory) && (type == null || type.IsAssignableFrom(typeof(GameObject))))
            {
                if (!assets.TryGetValue(path, out var prefab) || !(prefab is GameObject))
                {
                    var go = new GameObject(path) { factory = factory, active = false };
                    objects.Remove(go);
                    assets[path] = prefab = go;
                }
                return prefab;
            }
            if (type == null || type == typeof(Object) || type == typeof(GameObject) || type.IsAbstract)
            {
                return null;
            }
            // Art (materials, sprites, textures) is a blank placeholder carrying the asked name.
            var key = type.FullName + ":" + path;
            if (!assets.TryGetValue(key, out var art))
            {
                // Unity's Resources.Load gives null when no asset exists at the path. Here, any
                // path asked for with a concrete type other than Object or GameObject gets a new
                // placeholder, kept per type and path. A mistyped path still gives an object.
                art = (Object) Activator.CreateInstance(type, true);
                art.name = path.Substring(path.LastIndexOf('/') + 1);
                assets[key] = art;
            }
            return art;
        }

        // ---- the frame ----

        private static IEnumerable<MonoBehaviour> Live() =>
            objects.ToList().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToList())
                .Where(mb => !mb.destroyed && mb.awoken && mb.isActiveAndEnabled);

        /// <summary>Runs one frame.</summary>
        public static void Tick()
        {
            FrameCount++;
            Time.Advance();
            Input.NextFrame();
            while (posted.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            var unloads = pendingUnloads.ToList();
            pendingUnloads.Clear();
            unloads.ForEach(UnloadNow);
            var loads = pendingLoads.ToList();
            pendingLoads.Clear();
            foreach (var (name, mode) in loads)
            {
                LoadNow(name, mode);
            }
            foreach (var mb in Live().Where(m => !m.started).ToList())
            {
                if (!mb.destroyed && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            // Unity runs FixedUpdate on a fixed timestep, zero or more times per frame. Here every
            // started, active behaviour gets FixedUpdate exactly once per frame, just before
            // Update, however much time has passed.
            foreach (var message in new[] { "FixedUpdate", "Update" })
            {
                foreach (var mb in Live().Where(m => m.started).ToList())
                {
                    if (mb.isActiveAndEnabled)
                    {
                        Call(mb, message);
                    }
                }
            }
            foreach (var co in coroutines.ToList())
            {
                co.Resume();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (Animator animator in FindActive(typeof(Animator)).ToList())
            {
                if (animator.enabled)
                {
                    animator.Tick();
                }
            }
            foreach (var mb in Live().Where(m => m.started).ToList())
            {
                if (mb.isActiveAndEnabled)
                {
                    Call(mb, "LateUpdate");
                }
            }
            var dying = toDestroy.ToList();
            toDestroy.Clear();
            dying.ForEach(DestroyNow);
            if (QuitRequested)
            {
                foreach (var mb in objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).Where(m => m.awoken && !m.destroyed))
                {
                    Call(mb, "OnApplicationQuit");
                }
                // Then the player unloads everything: OnDisable and OnDestroy, as Unity does on quit.
                foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
                {
                    DestroyNow(go);
                }
            }
        }

        internal static void RequestQuit() => QuitRequested = true;

        /// <summary>Runs frames in real time (about 100 a second) until the condition holds or the time runs out.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            var limit = Clock.Elapsed.TotalSeconds + seconds;
            while (!condition())
            {
                if (QuitRequested || Clock.Elapsed.TotalSeconds > limit)
                {
                    return condition();
                }
                Tick();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
