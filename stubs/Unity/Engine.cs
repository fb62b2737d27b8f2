// Plain stand-in of the Unity engine's player loop: lifecycle, coroutines, Destroy, Instantiate, scene loads.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal sealed class SceneEntry
    {
        public string name;
        public Action build;
    }

    internal sealed class InvokeEntry
    {
        public MonoBehaviour owner;
        public string method;
        public double due;
        public double rate;
        public bool done;
    }

    /// <summary>Runs posted work on the main thread at the next frame's start, as Unity's does.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback work, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public void RunPending()
        {
            int count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out var item))
            {
                try { item.work(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Transform> assets = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<(GameObject go, double due)> destroyQueue = new List<(GameObject, double)>();
        internal static readonly List<SceneEntry> scenes = new List<SceneEntry>();
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methodCache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static int suspend;       // > 0 while a scene builds or a clone is made: no lifecycle calls
        internal static bool loading;      // a scene's build action runs: listeners added now are persistent
        internal static int pendingLoad = -1;
        internal static int frame;
        internal static double time;
        internal static readonly Stopwatch clock = new Stopwatch();
        internal static int mainThreadId;
        internal static MainThreadContext context = new MainThreadContext();

        internal static bool OnMainThread => mainThreadId == 0 || Environment.CurrentManagedThreadId == mainThreadId;

        // ---- hierarchy ----

        internal static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.go);
                foreach (Transform c in t.children) Walk(c);
            }
            Walk(go.transform);
            return list;
        }

        internal static List<Transform> Siblings(Transform t) =>
            t.parentT != null ? t.parentT.children : t.go.assetRoot ? assets : roots;

        static void Attach(Transform t, Transform parent)
        {
            Siblings(t).Remove(t);
            t.go.assetRoot = false;
            t.parentT = parent;
            (parent != null ? parent.children : roots).Add(t);
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            if (t.go.destroyed || ReferenceEquals(parent, t.parentT)) return;
            Attach(t, parent);
            t.go.keepOnLoad = false;
            SyncTree(t.go);
        }

        // ---- lifecycle ----

        internal static object CreateInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static MethodInfo FindMethod(Type type, string name) =>
            methodCache.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            });

        internal static object InvokeMethod(MonoBehaviour mb, MethodInfo m) =>
            m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            // A method that returns IEnumerator only builds its enumerator here, and the result is
            // dropped, so a Start or other message written as a coroutine never steps; Unity runs
            // a Start declared as IEnumerator as a coroutine.
            try { InvokeMethod(mb, m); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Awake, OnEnable or OnDisable as the object's state makes due.</summary>
        internal static void Sync(MonoBehaviour mb)
        {
            if (suspend > 0 || mb.destroyed || mb.go == null) return;
            GameObject go = mb.go;
            if (!go.activeInHierarchy)
            {
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Call(mb, "OnDisable");
                }
                StopCoroutines(mb);
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !go.activeInHierarchy) return;
            }
            if (mb.enabledFlag && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabledFlag && mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject root)
        {
            if (suspend > 0) return;
            foreach (GameObject go in Subtree(root))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
        }

        static bool Running(MonoBehaviour mb) =>
            !mb.destroyed && mb.enabledFlag && mb.enableCalled && mb.go.activeInHierarchy;

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (mb.destroyed || mb.go == null || !mb.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.stepFrame = frame;
                // resumeAt counts real seconds of the stopwatch read at frame start, with no time
                // scale, while Unity's WaitForSeconds waits on scaled game time.
                if (y is WaitForSeconds w) co.resumeAt = time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            // Those waiting on it go on right away, as in Unity.
            foreach (Coroutine waiting in coroutines.ToArray())
                if (!waiting.done && ReferenceEquals(waiting.wait, co)) Step(waiting);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case Coroutine other: return other.done;
                case UnityWebRequestAsyncOperation op: return frame > co.stepFrame && op.isDone;
                case WaitForSeconds _: return frame > co.stepFrame && time >= co.resumeAt;
                default: return frame > co.stepFrame;
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, mb)) co.done = true;
        }

        // ---- InvokeRepeating ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float rate) =>
            invokes.Add(new InvokeEntry { owner = mb, method = method, due = time + delay, rate = rate });

        internal static void CancelInvokes(MonoBehaviour mb)
        {
            foreach (InvokeEntry e in invokes)
                if (ReferenceEquals(e.owner, mb)) e.done = true;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.done) continue;
                if (e.owner.destroyed) { e.done = true; continue; }
                if (time < e.due) continue;
                e.due = Math.Max(e.due + e.rate, time);
                MethodInfo m = FindMethod(e.owner.GetType(), e.method);
                if (m == null)
                {
                    Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called.");
                    continue;
                }
                try { InvokeMethod(e.owner, m); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(GameObject go, float delay)
        {
            if (go) destroyQueue.Add((go, time + delay));
        }

        static bool DestroyDue()
        {
            var due = destroyQueue.FindAll(d => d.due <= time);
            if (due.Count == 0) return false;
            destroyQueue.RemoveAll(d => d.due <= time);
            foreach (var d in due) DestroyGameObject(d.go);
            return true;
        }

        /// <summary>OnDisable down the tree, then its coroutines and invokes stop.</summary>
        static void DestroyGameObject(GameObject go)
        {
            // No OnDestroy is sent to any behaviour in the tree here, unlike Unity, which calls it
            // after OnDisable on each awoken MonoBehaviour of a destroyed object.
            if (go.destroyed) return;
            List<GameObject> all = Subtree(go);
            foreach (GameObject o in all)
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Call(mb, "OnDisable");
                    }
            foreach (GameObject o in all)
                foreach (Component c in o.components)
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                        CancelInvokes(mb);
                    }
            MarkDestroyed(go);
            Siblings(go.transform).Remove(go.transform);
        }

        // ---- Instantiate ----

        internal static GameObject Instantiate(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            suspend++;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform)) Serial.CopyFields(from, pair.Value, map);
                if (parent != null) Attach(clone.transform, parent);
            }
            finally
            {
                suspend--;
            }
            SyncTree(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { active = source.active };
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)CreateInstance(c.GetType());
                copy.go = clone;
                clone.components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                if (copy is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                Attach(CloneTree(child.go, map).transform, clone.transform);
            return clone;
        }

        // ---- scenes ----

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError($"Scene with build index: {index} couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingLoad = index;
        }

        internal static void LoadNow(int index)
        {
            foreach (Transform t in roots.ToArray())
                if (!t.go.keepOnLoad) DestroyGameObject(t.go);
            suspend++;
            loading = true;
            try { scenes[index].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                loading = false;
                suspend--;
            }
            foreach (Transform t in roots.ToArray())
                if (!t.go.destroyed) SyncTree(t.go);
        }

        // ---- the frame ----

        internal static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            if (!clock.IsRunning) clock.Start();
            frame++;
            time = clock.Elapsed.TotalSeconds;

            context.RunPending();

            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();

            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && Running(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            // Only Start and Update are sent each frame; LateUpdate and FixedUpdate, which Unity
            // also calls, never run here.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Running(mb)) Call(mb, "Update");

            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && Ready(co)) Step(co);

            RunInvokes();

            EndOfFrame();
            keysDown.Clear();

            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.done);
        }

        internal static void EndOfFrame()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool destroyedSome = DestroyDue();
                if (pendingLoad >= 0)
                {
                    int index = pendingLoad;
                    pendingLoad = -1;
                    LoadNow(index);
                    continue;
                }
                if (!destroyedSome) break;
            }
        }

        internal static void Reset()
        {
            foreach (Transform t in roots) MarkDestroyed(t.go);
            foreach (Transform t in assets) MarkDestroyed(t.go);
            roots.Clear();
            assets.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingKeys.Clear();
            keysDown.Clear();
            pendingLoad = -1;
            suspend = 0;
            loading = false;
            frame = 0;
            time = 0;
            clock.Reset();
            context = new MainThreadContext();
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (GameObject o in Subtree(go))
            {
                o.destroyed = true;
                foreach (Component c in o.components) c.destroyed = true;
            }
        }
    }

    /// <summary>Unity's serialization rules, as Instantiate copies and JsonUtility writes fields.</summary>
#pragma warning disable SYSLIB0050 // Unity's own rules read the [Serializable] and [NonSerialized] marks
    internal static class Serial
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        static bool EngineBase(Type t) =>
            t == null || t == typeof(object) || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);

        /// <summary>Public or [SerializeField], not readonly or [NonSerialized], of a serializable type; base class first.</summary>
        internal static FieldInfo[] Fields(Type type) =>
            fieldCache.GetOrAdd(type, t =>
            {
                var chain = new List<Type>();
                for (Type c = t; !EngineBase(c); c = c.BaseType) chain.Insert(0, c);
                var list = new List<FieldInfo>();
                foreach (Type c in chain)
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            && Serializable(f.FieldType))
                            list.Add(f);
                return list.ToArray();
            });

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Element(Type t) => !t.IsArray && !IsList(t) && Serializable(t);

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (IsList(t)) return Element(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t == typeof(object)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case UnityEventBase e:
                    return e.CloneFor(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return array;
                case IList list when IsList(value.GetType()):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Copy(item, map, depth + 1));
                    return newList;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (depth > 10) return null;
            object copy = t.IsValueType ? value : Engine.CreateInstance(t);   // a boxed struct is already a copy
            foreach (FieldInfo f in Fields(t))
                f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
            return copy;
        }
    }
}
