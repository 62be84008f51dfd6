// Stand-in for UnityEngine (the player loop and scene loading, driven by the host): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameTime = 1f / 60f;
        public static List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        internal sealed class Invocation { public MonoBehaviour owner; public string name; public double time; public float rate; }
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static int defer, fixedSteps;
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, double time)> delayedDestroy = new List<(Object, double)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene;
        static string pendingScene;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static GameObject CreatePrefab(string name)
        {
            var g = new GameObject(name) { isAsset = true };
            roots.Remove(g);
            return g;
        }

        /// <summary>
        /// Unity's engine state lives once per process, but this clears every static list, the
        /// time, the module state and the input state, so the host can be started again in the same
        /// process. It then runs the BeforeSceneLoad methods, builds the first scene and runs the
        /// AfterSceneLoad methods.
        /// </summary>
        public static void Start(string dataRoot, string streamingAssetsPath, string firstScene)
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); delayedDestroy.Clear();
            defer = 0; fixedSteps = 0; pendingScene = null; activeScene = null;
            Time.Reset(); QuitRequested = false; OpenedUrls.Clear(); ModuleState.Reset(); Rewired.ReInput.Reset();
            dataRoot = Path.GetFullPath(dataRoot);
            // Unity derives these folders from the platform and the product settings, but here
            // they all sit under dataRoot and are created if they are absent. streamingAssetsPath
            // is taken as given and is not created.
            Application.persistentDataPath = Path.Combine(dataRoot, "persistent");
            Application.temporaryCachePath = Path.Combine(dataRoot, "cache");
            Application.dataPath = Path.Combine(dataRoot, "data");
            Application.streamingAssetsPath = Path.GetFullPath(streamingAssetsPath);
            foreach (var d in new[] { Application.persistentDataPath, Application.temporaryCachePath, Application.dataPath }) Directory.CreateDirectory(d);
            // Unity keeps PlayerPrefs in a platform store such as the Windows registry, while here
            // they go to a JSON file under dataRoot.
            PlayerPrefs.Load(Path.Combine(dataRoot, "PlayerPrefs.json"));
            var init = InitMethods();
            RunInit(init, RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadSceneNow(firstScene);
            RunInit(init, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static bool Framework(string n) => n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard" || n == "mscorlib" || n.StartsWith("xunit") || n.StartsWith("Newtonsoft") || n.StartsWith("testhost") || n.StartsWith("NuGet");
        static List<(MethodInfo m, RuntimeInitializeLoadType t)> InitMethods()
        {
            // Unity knows the script assemblies from the build, but here Assembly-CSharp is loaded
            // by name if it exists. The references of non-framework assemblies are then loaded,
            // and this repeats until a pass meets no assembly it had not seen, so init methods in
            // assemblies that were not yet loaded are still found.
            try { Assembly.Load("Assembly-CSharp"); } catch { }
            var seen = new HashSet<string>();
            for (bool more = true; more;)
            {
                more = false;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (!a.IsDynamic && !Framework(a.GetName().Name) && seen.Add(a.FullName))
                        foreach (var r in a.GetReferencedAssemblies())
                            if (!Framework(r.Name)) try { Assembly.Load(r); more = true; } catch { }
            }
            var list = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (!a.IsDynamic && !Framework(a.GetName().Name)) list.AddRange(initCache.GetOrAdd(a, Scan));
            return list;
        }
        static readonly ConcurrentDictionary<Assembly, List<(MethodInfo, RuntimeInitializeLoadType)>> initCache = new ConcurrentDictionary<Assembly, List<(MethodInfo, RuntimeInitializeLoadType)>>();
        static List<(MethodInfo, RuntimeInitializeLoadType)> Scan(Assembly a)
        {
            var list = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            Type[] types;
            try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
            {
                if (t.ContainsGenericParameters) continue;
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } at && m.GetParameters().Length == 0) list.Add((m, at.loadType));
            }
            return list;
        }
        static void RunInit(List<(MethodInfo m, RuntimeInitializeLoadType t)> init, RuntimeInitializeLoadType lt)
        {
            foreach (var (m, t) in init)
                if (t == lt) try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static void RunSeconds(float seconds) => Step(Math.Max(0, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));

        /// <summary>
        /// Each frame advances time by the fixed EngineHost.FrameTime, not by measured wall-clock
        /// time as in Unity.
        /// </summary>
        static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDelta = FrameTime; Time.scaledDelta = FrameTime * Time.timeScale;
            Time.unscaledTime_ += FrameTime; Time.time_ += Time.scaledDelta;
            Input.NextFrame(); Rewired.ReInput.NextFrame();
            RunStarts();
            // There is no cap like Unity's Time.maximumDeltaTime, so fixed steps run until fixed
            // time catches up with time. For example, a FrameTime of 0.1 with a fixedDeltaTime of
            // 0.02 and a timeScale of 1 gives five FixedUpdate calls in one frame.
            while (Time.fixedDeltaTime > 0 && Time.fixedTime_ + Time.fixedDeltaTime <= Time.time_ + 1e-7)
            {
                Time.fixedTime_ += Time.fixedDeltaTime; Time.inFixed = true;
                try
                {
                    Broadcast("FixedUpdate"); fixedSteps++;
                    foreach (var c in coroutines.ToArray()) if (!c.done && c.wait is WaitForFixedUpdate && fixedSteps > c.waitFixed) c.Step();
                }
                finally { Time.inFixed = false; }
            }
            RunStarts();
            // Update calls follow the order of the behaviours list, and Unity's Script Execution
            // Order settings have no effect here.
            Broadcast("Update");
            foreach (var inv in invokes.ToArray())
            {
                if (Time.time_ + 1e-7 < inv.time || !invokes.Contains(inv)) continue;
                if (inv.rate > 0) inv.time += inv.rate; else invokes.Remove(inv);
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (!Call(inv.owner, inv.name, null, false)) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.name} couldn't be called.");
            }
            foreach (var c in coroutines.ToArray()) if (!c.done && c.ReadyAfterUpdate()) c.Step();
            Broadcast("LateUpdate");
            foreach (var d in delayedDestroy.ToArray()) if (Time.time_ + 1e-7 >= d.time) { delayedDestroy.Remove(d); pendingDestroy.Add(d.obj); }
            FlushDestroys();
            RunStarts();
            foreach (var c in coroutines.Where(c => c.wait is WaitForEndOfFrame).OrderBy(c => c.waitSeq).ToArray()) if (!c.done && c.wait is WaitForEndOfFrame) c.Step();
            coroutines.RemoveAll(c => c.done);
            if (pendingScene != null)
            {
                var s = pendingScene; pendingScene = null;
                LoadSceneNow(s);
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.enabledState && !mb.destroyed) Send(mb, message);
        }

        static void RunStarts()
        {
            for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
            {
                var list = pendingStart.ToArray(); pendingStart.Clear();
                foreach (var mb in list)
                {
                    if (mb.started || mb.destroyed || !mb.enabledState) continue;
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
            }
        }

        static readonly ConcurrentDictionary<(Type, string, bool), MethodInfo> methods = new ConcurrentDictionary<(Type, string, bool), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg) => methods.GetOrAdd((type, name, oneArg), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == k.Item2 && m.GetParameters().Length == (k.Item3 ? 1 : 0) && !m.ContainsGenericParameters) return m;
            return null;
        });
        internal static object Send(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message, false);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }
        internal static bool Call(MonoBehaviour target, string name, object arg, bool allowArg)
        {
            var m = (allowArg ? FindMethod(target.GetType(), name, true) : null) ?? FindMethod(target.GetType(), name, false);
            if (m == null) return false;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        internal static void AwakeEnable(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.m_Enabled && !mb.enabledState && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledState = true; Send(mb, "OnEnable");
                if (!mb.started) pendingStart.Add(mb);
            }
        }
        internal static void Activate(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_GameObject == go) AwakeEnable(mb);
                if (!go.activeInHierarchy) return;
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_Active) Activate(ch.m_GameObject);
        }
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    foreach (var co in coroutines) if (co.owner == mb) co.done = true;
                    if (mb.enabledState) { mb.enabledState = false; Send(mb, "OnDisable"); }
                }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_Active) Deactivate(ch.m_GameObject);
        }
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!nowActive) Deactivate(go);
            else if (defer == 0 && go.IsSceneObject) Activate(go);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed) return;
            if (mb.m_Enabled && !mb.enabledState && mb.gameObject.activeInHierarchy)
            {
                mb.enabledState = true; Send(mb, "OnEnable");
                if (!mb.started) pendingStart.Add(mb);
            }
            else if (!mb.m_Enabled && mb.enabledState) { mb.enabledState = false; Send(mb, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0) delayedDestroy.Add((obj, Time.timeAsDouble + t));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }
        static void FlushDestroys()
        {
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                var list = pendingDestroy.ToArray(); pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            switch (obj)
            {
                case GameObject g:
                    if (g.activeInHierarchy) Deactivate(g);
                    DestroyTree(g);
                    var p = g.m_Transform.m_Parent;
                    if (p != null) p.m_Children.Remove(g.m_Transform); else roots.Remove(g);
                    break;
                case Transform t:
                    Debug.LogError($"Can't destroy Transform component of '{t.name}'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) Finish(mb, true);
                    c.destroyed = true; c.m_GameObject.components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject) { Send(obj, "OnDisable"); Send(obj, "OnDestroy"); }
                    obj.destroyed = true;
                    break;
            }
        }
        static void Finish(MonoBehaviour mb, bool disable)
        {
            foreach (var co in coroutines) if (co.owner == mb) co.done = true;
            invokes.RemoveAll(i => i.owner == mb);
            if (disable && mb.enabledState) { mb.enabledState = false; Send(mb, "OnDisable"); }
            if (mb.awoken) Send(mb, "OnDestroy");
        }
        static void DestroyTree(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var c in g.components.ToArray()) { if (c is MonoBehaviour mb) Finish(mb, false); c.destroyed = true; }
            g.destroyed = true;
            foreach (var ch in g.m_Transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
        }

        internal static IEnumerable<GameObject> SceneGameObjects(bool inactive)
        {
            var stack = new Stack<Transform>();
            foreach (var r in Enumerable.Reverse(roots.ToArray())) stack.Push(r.m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop(); var g = t.m_GameObject;
                if (g.destroyed || (!inactive && !g.m_Active)) continue;
                yield return g;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }
        internal static IEnumerable<Object> SceneObjects(Type type, bool inactive) =>
            type == typeof(GameObject) ? SceneGameObjects(inactive) : SceneGameObjects(inactive).SelectMany(g => g.components).Where(type.IsInstanceOfType);

        internal static void RequestScene(string name) => pendingScene = name;
        static void LoadSceneNow(string name)
        {
            // Scenes are C# builder actions registered by name, not scene assets, and an unknown
            // name logs an error and leaves the current scene in place.
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered with EngineHost.RegisterScene"); return; }
            foreach (var r in roots.ToArray()) if (!r.dontDestroy) DestroyNow(r);
            pendingDestroy.RemoveAll(o => !Object.Alive(o));
            activeScene = name;
            defer++;
            try { build(); } catch (Exception e) { Debug.LogException(e); }
            finally { defer--; }
            if (defer == 0) foreach (var r in roots.ToArray()) if (r.m_Active) Activate(r);
        }
    }
}
