// Stands in for Unity: the player's frame loop (messages, physics steps, coroutines, deferred destroys, scene loads).
// Not a Unity type: the start program and the tests drive the game with it.
//   Host.Run()          runs frames at 60 per second until Application.Quit.
//   Host.Frame()        runs exactly one frame.
//   Host.Enqueue(a)     runs a on the loop at the next frame (any thread).
//   Host.scenes         the builder of each scene index, called by SceneManager.LoadScene.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        enum Msg { Awake, Start, OnEnable, OnDisable, OnDestroy, Update, FixedUpdate, LateUpdate, OnApplicationQuit }

        const int FrameRate = 60;

        public static readonly List<Action> scenes = new List<Action>();

        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static Thread s_MainThread;
        internal static volatile bool s_QuitRequested;
        internal static int s_ActiveScene;
        internal static int s_PendingScene = -1;

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_Unstarted = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
        static readonly Dictionary<Type, Action<MonoBehaviour>[]> s_Messages = new Dictionary<Type, Action<MonoBehaviour>[]>();
        static bool s_Ended, s_Started, s_Dirty;
        static double s_LastFrame;

        public static void Enqueue(Action action) { s_Queue.Enqueue(action); }

        public static void Run()
        {
            s_Ended = false;
            while (!s_Ended)
            {
                double start = Time.realtimeSinceStartup;
                Frame();
                int wait = (int)((start + 1.0 / FrameRate - Time.realtimeSinceStartup) * 1000.0);
                if (wait > 0 && !s_Ended) Thread.Sleep(wait);
            }
        }

        public static void Frame()
        {
            s_MainThread = Thread.CurrentThread;
            double now = Time.realtimeSinceStartup;
            if (s_Started)
            {
                // The cap here is always 1/3 s, which is Unity's default Time.maximumDeltaTime, a
                // value Unity lets a script change.
                Time.s_DeltaTime = (float)Math.Min((now - s_LastFrame) * Time.timeScale, 1.0 / 3.0);
                Time.s_Time += Time.s_DeltaTime;
            }
            else
            {
                Time.s_DeltaTime = Time.fixedDeltaTime;
                s_Started = true;
            }
            s_LastFrame = now;
            Time.s_FrameCount++;

            for (int n = s_Queue.Count; n > 0 && s_Queue.TryDequeue(out Action action); n--)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (s_PendingScene >= 0) LoadSceneNow();

            StartPending();
            while (Time.fixedDeltaTime > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    Broadcast(Msg.FixedUpdate);
                    Physics.Step(Time.fixedDeltaTime);
                    Resume(typeof(WaitForFixedUpdate));
                }
                finally { Time.s_InFixed = false; }
                StartPending();
            }
            Broadcast(Msg.Update);
            Resume(null);
            StartPending();
            Broadcast(Msg.LateUpdate);
            Resume(typeof(WaitForEndOfFrame));
            DestroyDue();

            if (s_QuitRequested)
            {
                s_QuitRequested = false;
                Broadcast(Msg.OnApplicationQuit);
                PlayerPrefs.Save();
                foreach (Transform root in s_Roots.ToArray()) DestroyNow(root.gameObject);
                s_Ended = true;
            }
            if (s_Dirty)
            {
                s_Dirty = false;
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_Coroutines.RemoveAll(c => c.m_Done);
            }
        }

        // ---- scene objects and their messages ----

        // Brings a new object (and its children) into the scene: Awake and OnEnable where active.
        internal static void Register(GameObject go)
        {
            MarkScene(go);
            if (go.transform.m_Parent == null) s_Roots.Add(go.transform);
            SyncTree(go);
        }

        static void MarkScene(GameObject go)
        {
            go.m_Asset = false;
            foreach (Component c in go.m_Components) Track(c);
            foreach (Transform child in go.transform.m_Children) MarkScene(child.gameObject);
        }

        static void Track(Component c)
        {
            if (c is Rigidbody rb) Physics.s_Bodies.Add(rb);
            if (c is MonoBehaviour mb)
            {
                mb.m_Messages = MessagesOf(mb.GetType());
                s_Behaviours.Add(mb);
                s_Unstarted.Add(mb);
            }
        }

        internal static void RegisterComponent(Component c)
        {
            if (c.gameObject.m_Asset) return;
            Track(c);
            if (c is MonoBehaviour mb) Sync(mb);
        }

        // Delivers the first Awake and the OnEnable/OnDisable that the object's state calls for.
        internal static void Sync(MonoBehaviour b)
        {
            GameObject go = b.gameObject;
            if (b.m_Destroyed || go.m_Asset) return;
            bool active = go.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, Msg.Awake);
                if (b.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            bool live = active && b.m_Enabled;
            if (live != b.m_Live)
            {
                b.m_Live = live;
                Send(b, live ? Msg.OnEnable : Msg.OnDisable);
            }
            if (!active) StopCoroutines(b);
        }

        internal static void SyncTree(GameObject go)
        {
            if (go.m_Asset || go.m_Destroying) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) Sync(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) SyncTree(child.gameObject);
        }

        static void StartPending()
        {
            if (s_Unstarted.Count == 0) return;
            foreach (MonoBehaviour b in s_Unstarted.ToArray())
            {
                if (!b.m_Destroyed && b.m_Live && !b.m_Started)
                {
                    b.m_Started = true;
                    Send(b, Msg.Start);
                }
            }
            s_Unstarted.RemoveAll(b => b.m_Destroyed || b.m_Started);
        }

        static void Broadcast(Msg msg)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Live && (b.m_Started || msg == Msg.OnApplicationQuit) && !b.m_Destroyed) Send(b, msg);
            }
        }

        // An exception in a message is logged and the loop goes on, as in Unity.
        static void Send(MonoBehaviour b, Msg msg)
        {
            Action<MonoBehaviour> m = b.m_Messages?[(int)msg];
            if (m == null) return;
            try { m(b); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // The messages a type declares, at any access level, inherited ones included (the most derived wins).
        static Action<MonoBehaviour>[] MessagesOf(Type type)
        {
            lock (s_Messages)
            {
                if (s_Messages.TryGetValue(type, out var cached)) return cached;
                var names = Enum.GetNames(typeof(Msg));
                var result = new Action<MonoBehaviour>[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        MethodInfo mi = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (mi == null || mi.ContainsGenericParameters) continue;
                        ParameterExpression p = Expression.Parameter(typeof(MonoBehaviour));
                        // The compiled call discards the method's return value, so an IEnumerator
                        // Start is called but its body never runs, while Unity runs such a Start
                        // as a coroutine.
                        result[i] = Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(p, t), mi), p).Compile();
                        break;
                    }
                }
                return s_Messages[type] = result;
            }
        }

        // ---- destroying ----

        internal static void DestroyLater(Object obj, float t)
        {
            s_PendingDestroy.Add((obj, Time.time + t));
        }

        static void DestroyDue()
        {
            for (int pass = 0; pass < 10 && s_PendingDestroy.Count > 0; pass++)
            {
                var due = s_PendingDestroy.FindAll(p => p.time <= Time.s_Time);
                if (due.Count == 0) break;
                s_PendingDestroy.RemoveAll(p => p.time <= Time.s_Time);
                foreach (var p in due)
                {
                    if (p.obj) DestroyNow(p.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            s_Dirty = true;
            if (obj is GameObject go)
            {
                if (go.m_Destroying) return;
                Teardown(go);
                Transform t = go.transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                else s_Roots.Remove(t);
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Teardown(mb);
                c.gameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        // OnDisable and OnDestroy through the hierarchy while it is still whole.
        static void Teardown(GameObject go)
        {
            go.m_Destroying = true;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) Teardown(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) Teardown(child.gameObject);
        }

        static void Teardown(MonoBehaviour b)
        {
            StopCoroutines(b);
            if (b.m_Live)
            {
                b.m_Live = false;
                Send(b, Msg.OnDisable);
            }
            if (b.m_Awoken)
            {
                b.m_Awoken = false;
                Send(b, Msg.OnDestroy);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            foreach (Transform child in go.transform.m_Children) MarkDestroyed(child.gameObject);
        }

        // ---- scenes ----

        // Destroys what DontDestroyOnLoad did not keep, builds the scene and raises sceneLoaded.
        static void LoadSceneNow()
        {
            int index = s_PendingScene;
            s_PendingScene = -1;
            foreach (Transform root in s_Roots.ToArray())
            {
                if (!root.gameObject.m_DontDestroy) DestroyNow(root.gameObject);
            }
            s_ActiveScene = index;
            try { scenes[index](); }
            catch (Exception e) { Debug.LogException(e); }
            SceneManagement.SceneManager.RaiseLoaded(index);
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            c.m_Owner.m_Running++;
            s_Coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner.m_Running == 0) return;
            foreach (Coroutine c in s_Coroutines)
            {
                if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
            }
        }

        // Resumes the coroutines waiting on the given kind of yield (null: the ones resumed after Update).
        static void Resume(Type kind)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                object w = c.m_Wait;
                if (kind != null ? w != null && w.GetType() == kind : Ready(c)) Step(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.m_Wait;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame || c.m_Frame == Time.s_FrameCount) return false;
            if (w is WaitForSeconds) return Time.s_Time >= c.m_Until;
            if (w is Coroutine other) return other.m_Done;
            return true;
        }

        // Runs the coroutine to its next yield; a nested IEnumerator runs on top of the one that yielded it.
        static void Step(Coroutine c)
        {
            while (true)
            {
                if (!c.m_Owner)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = y;
                c.m_Frame = Time.s_FrameCount;
                if (y is WaitForSeconds ws) c.m_Until = Time.s_Time + ws.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Owner.m_Running--;
            s_Dirty = true;
        }
    }
}
