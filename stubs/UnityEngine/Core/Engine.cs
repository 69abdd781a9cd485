// Host-only frame loop standing in for the Unity player: lifecycle calls, coroutines, Invoke, destroy, scene loads (not a Unity type; not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameTime = 1f / 60f;
        public static List<string> SceneNames = new List<string>();
        public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static readonly List<string> LoadedScenes = new List<string>();
        public static readonly List<Exception> ExceptionsLogged = new List<Exception>();
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool QuitRequested;

        internal static double time, unscaledTime, fixedTime;
        internal static float deltaTime, unscaledDeltaTime, timeScale = 1f, fixedDeltaTime = 0.02f, maximumDeltaTime = 1f / 3f;
        internal static int frameCount;
        internal static bool inFixedStep;
        static int fixedStepCount;
        static bool inStep, inEndOfFrame;
        static int deferDepth;
        static long invokeSeq;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static readonly List<SceneLoad> syncLoads = new List<SceneLoad>();
        static readonly List<SceneLoad> asyncLoads = new List<SceneLoad>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static SceneData activeScene;
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad", -1);

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public long seq;
            public bool cancelled;
        }

        class SceneLoad
        {
            public string name;
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        // ---- host API ----

        public static void Step()
        {
            if (inStep) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            inStep = true;
            try
            {
                ProcessSceneLoads(true);
                frameCount++;
                // Every frame advances by exactly FrameTime, however much real time passes,
                // whereas Unity measures each frame's real duration; at the default of 1/60 and
                // timeScale 1, sixty Steps make one second of game time.
                unscaledDeltaTime = FrameTime;
                unscaledTime += FrameTime;
                deltaTime = Math.Min(FrameTime, maximumDeltaTime) * timeScale;
                time += deltaTime;
                Input.BeginFrame();
                RunStarts();
                while (fixedDeltaTime > 0f && fixedTime + fixedDeltaTime <= time + 1e-7)
                {
                    fixedTime += fixedDeltaTime;
                    fixedStepCount++;
                    inFixedStep = true;
                    try
                    {
                        RunPhase("FixedUpdate");
                        ResumeWaiting(c => c.waitingOn is WaitForFixedUpdate && c.yieldFrame < fixedStepCount);
                    }
                    finally
                    {
                        inFixedStep = false;
                    }
                }
                RunStarts();
                RunPhase("Update");
                RunInvokes();
                ResumeWaiting(FrameReady);
                RunPhase("LateUpdate");
                ProcessDestroys();
                inEndOfFrame = true;
                ResumeWaiting(c => c.waitingOn is WaitForEndOfFrame && !(c.yieldFrame == frameCount && c.yieldedInEndOfFrame));
                inEndOfFrame = false;
                ProcessDestroys();
                ProcessSceneLoads(false);
                gameObjects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                coroutines.RemoveAll(c => c.done);
                invokes.RemoveAll(i => i.cancelled);
            }
            finally
            {
                inStep = false;
                inFixedStep = false;
                inEndOfFrame = false;
            }
        }

        public static void Run(float seconds)
        {
            double end = unscaledTime + seconds - 1e-6;
            while (unscaledTime < end) Step();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double end = unscaledTime + maxSeconds - 1e-6;
            while (!done())
            {
                if (unscaledTime >= end) return false;
                Step();
            }
            return true;
        }

        public static void Reset()
        {
            // As when the player quits: every live script gets OnDisable and OnDestroy before all is dropped.
            foreach (GameObject go in gameObjects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && !mb.destroyed) EndBehaviour(mb);
                }
            }
            foreach (GameObject go in gameObjects)
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            gameObjects.Clear();
            behaviours.Clear();
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            syncLoads.Clear();
            asyncLoads.Clear();
            activeScene = null;
            loadedScenes.Clear();
            DontDestroyScene = new SceneData("DontDestroyOnLoad", -1);
            time = unscaledTime = fixedTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = fixedStepCount = deferDepth = 0;
            FrameTime = 1f / 60f;
            SceneNames.Clear();
            SceneBuilders.Clear();
            LoadedScenes.Clear();
            lock (ExceptionsLogged) ExceptionsLogged.Clear();
            OpenedURLs.Clear();
            QuitRequested = false;
            Input.ResetState();
            Screen.ResetState();
            Application.ResetState();
            Social.ResetState();
            Resources.ResetState();
            SceneManager.ClearHandlers();
            CharacterController.GroundHeight = null;
        }

        // host: builds a prefab asset, as a project's prefab file holds one: the objects that build makes are kept
        // out of the scenes (no lifecycle calls, not found, not unloaded); Instantiate copies it into the scene.
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            GameObject root;
            deferDepth++;
            try
            {
                root = build();
            }
            finally
            {
                deferDepth--;
            }
            Unregister(root);
            return root;
        }

        public static void ApplicationPause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        public static void ApplicationQuit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            SendToAll("OnApplicationQuit", null);
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        // Takes an object and its children out of the frame loop and the scene (a prefab asset).
        internal static void Unregister(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectSubtree(go, tree);
            foreach (GameObject g in tree)
            {
                gameObjects.Remove(g);
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
                }
            }
        }

        internal static void MarkDestroyed(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectSubtree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
        }

        internal static List<GameObject> LiveGameObjects()
        {
            List<GameObject> list = new List<GameObject>(gameObjects.Count);
            foreach (GameObject go in gameObjects)
            {
                if (!go.destroyed) list.Add(go);
            }
            return list;
        }

        internal static double CurrentTime()
        {
            return inFixedStep ? fixedTime : time;
        }

        // ---- lifecycle ----

        internal static void Activate(MonoBehaviour mb)
        {
            if (deferDepth > 0 || mb.destroyed) return;
            GameObject go = mb.owner;
            if (!go.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !go.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.enableNotified)
            {
                mb.enableNotified = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.enableNotified) return;
            mb.enableNotified = false;
            Call(mb, "OnDisable");
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            List<GameObject> affected = new List<GameObject>();
            CollectActiveSubtree(go, affected);
            foreach (GameObject g in affected)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb == null || mb.destroyed) continue;
                    if (nowActive)
                    {
                        Activate(mb);
                    }
                    else
                    {
                        Deactivate(mb);
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        static void CollectActiveSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.childList)
            {
                if (child.gameObject.activeSelf) CollectActiveSubtree(child.gameObject, list);
            }
        }

        static void CollectSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.childList) CollectSubtree(child.gameObject, list);
        }

        internal static void ActivateAll(IEnumerable<GameObject> objects)
        {
            if (deferDepth > 0) return;
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null) Activate(mb);
                }
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || mb.destroyed || !mb.enableNotified) continue;
                mb.started = true;
                IEnumerator routine = Call(mb, "Start") as IEnumerator;
                if (routine != null) StartCoroutine(mb, routine, null);
            }
        }

        static void RunPhase(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || !mb.enableNotified || mb.destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, 0);
                if (m != null) Invoke(mb, m, null);
            }
        }

        static void SendToAll(string method, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.owner.activeInHierarchy) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, arg == null ? 0 : 1);
                if (m != null) Invoke(mb, m, arg == null ? null : new object[] { arg });
            }
        }

        // ---- reflection calls ----

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                methodCache[type] = byName;
            }
            string key = name + "/" + argCount;
            MethodInfo found;
            if (byName.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            byName[key] = found;
            return found;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : Invoke(target, m, null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool SendMessageTo(GameObject go, string method, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.destroyed) continue;
                MethodInfo one = FindMethod(mb.GetType(), method, 1);
                MethodInfo none = FindMethod(mb.GetType(), method, 0);
                if (one != null && (value != null ? one.GetParameters()[0].ParameterType.IsInstanceOfType(value) : none == null))
                {
                    Type pt = one.GetParameters()[0].ParameterType;
                    object arg = value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null);
                    received = true;
                    Invoke(mb, one, new object[] { arg });
                }
                else if (none != null)
                {
                    received = true;
                    Invoke(mb, none, null);
                }
            }
            return received;
        }

        internal static IEnumerator CallForRoutine(MonoBehaviour mb, string method)
        {
            MethodInfo m = FindMethod(mb.GetType(), method, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + method + "' couldn't be started!");
                return null;
            }
            return Invoke(mb, m, null) as IEnumerator;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = mb;
            c.routine = routine;
            c.methodName = methodName;
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
            {
                if (!c.done && (object)c.owner == mb && match(c)) c.done = true;
            }
        }

        static void Advance(Coroutine c)
        {
            if (c.done) return;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                foreach (Coroutine w in c.waiters.ToArray())
                {
                    if (!w.done && w.waitingOn == c) Advance(w);
                }
                return;
            }
            object y = c.routine.Current;
            c.waitingOn = y;
            c.yieldFrame = y is WaitForFixedUpdate ? fixedStepCount : frameCount;
            c.yieldedInEndOfFrame = inEndOfFrame;
            if (y is WaitForSeconds)
            {
                c.wakeTime = CurrentTime() + ((WaitForSeconds)y).seconds;
            }
            else if (y is IEnumerator)
            {
                Coroutine child = StartCoroutine(c.owner, (IEnumerator)y, null);
                c.waitingOn = child;
                if (child == null || child.done) c.waitingOn = null;
                else child.waiters.Add(c);
            }
            else if (y is Coroutine)
            {
                Coroutine child = (Coroutine)y;
                if (child.done) c.waitingOn = null;
                else child.waiters.Add(c);
            }
        }

        static bool FrameReady(Coroutine c)
        {
            object w = c.waitingOn;
            if (c.yieldFrame >= frameCount) return false;
            if (w is WaitForSeconds) return time >= c.wakeTime - 1e-6;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame || w is Coroutine) return false;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            return true;
        }

        static void ResumeWaiting(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed)
                {
                    c.done = true;
                    continue;
                }
                if (ready(c)) Advance(c);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay)
        {
            if (FindMethod(mb.GetType(), method, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            InvokeEntry e = new InvokeEntry();
            e.target = mb;
            e.method = method;
            e.due = CurrentTime() + delay;
            e.seq = invokeSeq++;
            invokes.Add(e);
        }

        internal static void CancelInvokes(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if ((object)e.target == mb && (method == null || e.method == method)) e.cancelled = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if (!e.cancelled && (object)e.target == mb && (method == null || e.method == method)) return true;
            }
            return false;
        }

        static void RunInvokes()
        {
            List<InvokeEntry> due = invokes.FindAll(e => !e.cancelled && e.due <= time + 1e-6);
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
            foreach (InvokeEntry e in due)
            {
                if (e.cancelled) continue;
                if (e.target.destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                e.cancelled = true;
                Call(e.target, e.method);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, CurrentTime() + delay));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                List<KeyValuePair<Object, double>> due = pendingDestroys.FindAll(p => p.Value <= time + 1e-6);
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.Value <= time + 1e-6);
                foreach (KeyValuePair<Object, double> p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            Component comp = obj as Component;
            if ((object)comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if ((object)mb != null) EndBehaviour(mb);
                comp.destroyed = true;
                comp.owner.components.Remove(comp);
                return;
            }
            // Any other Object is only flagged here, so a destroyed ScriptableObject gets neither
            // OnDisable nor OnDestroy, whereas Unity calls both on it.
            obj.destroyed = true;
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            Deactivate(mb);
            StopCoroutines(mb, x => true);
            CancelInvokes(mb, null);
            if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            CollectSubtree(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null) Deactivate(mb);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null) EndBehaviour(mb);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            Transform t = go.transform;
            if ((object)t.parentTransform != null) t.parentTransform.childList.Remove(t);
        }

        // ---- scenes ----

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (activeScene == null)
                {
                    // A scene made here only takes the first name in SceneNames; its builder is
                    // not run, unlike Unity, which loads build index 0 with its contents at
                    // start-up.
                    activeScene = new SceneData(SceneNames.Count > 0 ? SceneNames[0] : "", SceneNames.Count > 0 ? 0 : -1);
                    loadedScenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        internal static AsyncOperation RequestLoad(string name, int index, LoadSceneMode mode, bool async)
        {
            if (name == null)
            {
                if (index < 0 || index >= SceneNames.Count)
                {
                    Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                    return null;
                }
                name = SceneNames[index];
            }
            else
            {
                index = SceneNames.IndexOf(name);
                // A name that has a builder but is not in SceneNames is accepted with index -1,
                // whereas Unity refuses any scene missing from the build settings.
                if (index < 0 && !SceneBuilders.ContainsKey(name))
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                    return null;
                }
            }
            SceneLoad load = new SceneLoad();
            load.name = name;
            load.index = index;
            load.mode = mode;
            if (async)
            {
                load.op = new AsyncOperation();
                asyncLoads.Add(load);
            }
            else
            {
                syncLoads.Add(load);
            }
            return load.op;
        }

        static void ProcessSceneLoads(bool syncOnly)
        {
            while (syncLoads.Count > 0)
            {
                SceneLoad load = syncLoads[0];
                syncLoads.RemoveAt(0);
                PerformLoad(load);
            }
            if (syncOnly || asyncLoads.Count == 0) return;
            SceneLoad next = asyncLoads[0];
            // An async load takes no real loading time here. At the end of the frame that
            // requested it, progress jumps from 0 to 0.9. The scene is built at a later frame end,
            // once allowSceneActivation is true, so at least two Steps pass. Unity's timing
            // follows the actual loading.
            if (next.op.progress < 0.9f)
            {
                next.op.progress = 0.9f;
            }
            else if (next.op.allowSceneActivation)
            {
                asyncLoads.RemoveAt(0);
                PerformLoad(next);
                next.op.progress = 1f;
                next.op.isDone = true;
            }
        }

        static void PerformLoad(SceneLoad load)
        {
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in gameObjects.ToArray())
                {
                    if (!go.destroyed && (object)go.transform.parentTransform == null && go.sceneData != DontDestroyScene) DestroyNow(go);
                }
                pendingDestroys.RemoveAll(p => p.Key.destroyed);
                loadedScenes.Clear();
            }
            SceneData scene = new SceneData(load.name, load.index);
            loadedScenes.Add(scene);
            SceneData previous = activeScene;
            activeScene = scene;
            LoadedScenes.Add(load.name);
            Action builder;
            // Scene contents come only from a builder delegate, run with lifecycle calls held
            // back; Awake and OnEnable then go out to every live object. A scene without a builder
            // loads empty, whereas Unity builds the scene from its asset.
            if (SceneBuilders.TryGetValue(load.name, out builder) && builder != null)
            {
                deferDepth++;
                try
                {
                    builder();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    deferDepth--;
                }
                ActivateAll(LiveGameObjects());
            }
            if (load.mode == LoadSceneMode.Additive && previous != null) activeScene = previous;
            // Only sceneLoaded is raised here; on a single load Unity also raises sceneUnloaded
            // for each replaced scene and activeSceneChanged.
            SceneManager.RaiseSceneLoaded(new Scene(scene), load.mode);
        }
    }
}
