// Stand-in for the Unity player loop, written for this project: object registry, MonoBehaviour
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines,
// Instantiate as a deep copy, Destroy at the end of the frame, and scene loading from the start's
// table. Exceptions thrown by scripts are logged and swallowed, as the player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth;
        static bool startPending;

        /// <summary>While true, new GameObjects are prefab assets of the start's table.</summary>
        public static bool BuildingAssets { get; set; }
        /// <summary>Set by the start: called at the start of every frame (input, commands).</summary>

        internal static void Register(GameObject go) { if (!go.isAsset) objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToArray(); }
        internal static int RootIndex(Transform t) { return objects.Where(g => g.transform.parent == null).Select(g => g.transform).ToList().IndexOf(t); }
        public static IEnumerable<GameObject> Roots() { return SceneObjects().Where(g => g.transform.parent == null); }
        /// <summary>Work still to run; calls scheduled by Invoke are timers, not work the player waits for.</summary>
        public static bool Pending { get { return startPending || nextFrame.Count > 0 || routines.Any(c => !c.invoke) || pendingDestroy.Count > 0 || SceneManagement.SceneManager.loadPending; } }

        static readonly List<Action> nextFrame = new List<Action>();
        /// <summary>Engine work that starts at the next frame (a video told to play prepares then).</summary>
        internal static void NextFrame(Action action) { nextFrame.Add(action); }

        /// <summary>True while a coroutine waits for a web request or another operation still running.</summary>
        public static bool WaitingOnIO { get { return Networking.UnityWebRequest.AnyInFlight || routines.Any(c => c.WaitsOnIO); } }

        /// <summary>Objects built inside this scope wake up together when it ends, as a loaded scene does.</summary>
        public static void Build(Action build)
        {
            deferDepth++;
            try { build(); }
            finally { deferDepth--; }
            if (deferDepth == 0) foreach (var root in Roots().ToArray()) Awaken(root);
        }

        // ---------------------------------------------------------------- messages
        /// <summary>A message's method (one parameter at most, or exactly two for OnRenderImage), looked up once per type.</summary>
        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            bool image = name == "OnRenderImage";
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && (image ? x.GetParameters().Length == 2 : x.GetParameters().Length <= 1));
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message or a method by name, logging what the script throws.</summary>
        internal static object Call(MonoBehaviour target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static void Message(MonoBehaviour mb, string name)
        {
            var result = Call(mb, name, null);
            // Any message whose method returns an IEnumerator is started as a coroutine here,
            // Awake and OnEnable included, while Unity documents that Awake cannot act as a
            // coroutine.
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            Collect(go.transform, list);
            return list;
        }
        static void Collect(Transform t, List<MonoBehaviour> list)
        {
            if (!t.gameObject.activeSelf || t.destroyed) return;
            list.AddRange(t.gameObject.components.OfType<MonoBehaviour>().Where(m => !m.destroyed));
            foreach (var c in t.children.ToArray()) Collect(c, list);
        }

        internal static void Awaken(GameObject go)
        {
            if (go.isAsset || deferDepth > 0 || !go.activeInHierarchy) return;
            foreach (var mb in Behaviours(go).ToArray()) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Message(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.onEnabled = true; Message(mb, "OnEnable"); }
            if (!mb.started) startPending = true;
        }
        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Message(mb, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject.isAsset && deferDepth == 0 && c.gameObject.activeInHierarchy) Wake(mb);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject.isAsset || deferDepth > 0) return;
            if (b.enabled) Wake(mb); else Sleep(mb);
        }
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || deferDepth > 0) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Awaken(go);
            else
            {
                var list = new List<MonoBehaviour>();
                CollectAll(go.transform, list);
                foreach (var mb in list) { Sleep(mb); foreach (var c in mb.coroutines.ToArray()) c.Stop(); }
            }
        }
        static void CollectAll(Transform t, List<MonoBehaviour> list)
        {
            list.AddRange(t.gameObject.components.OfType<MonoBehaviour>());
            foreach (var c in t.children) CollectAll(c, list);
        }

        // ---------------------------------------------------------------- frame
        public static void Frame()
        {
            Time.Advance();
            foreach (var action in nextFrame.ToArray()) { nextFrame.Remove(action); action(); }
            startPending = false;
            var live = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
            foreach (var mb in live)
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Message(mb, "Start"); }
            foreach (var mb in live) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update", null);
            Step(false);
            foreach (var mb in live) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate", null);
            RenderImages(live);
            Step(true);
            EndOfFrame();
            Input.EndFrame();
        }

        static RenderTexture renderSource, renderTarget;

        /// <summary>Cameras draw nothing: their OnRenderImage scripts get a blank frame of the screen's size.</summary>
        static void RenderImages(MonoBehaviour[] live)
        {
            foreach (var mb in live)
            {
                var m = Method(mb.GetType(), "OnRenderImage");
                if (m == null || !mb.isActiveAndEnabled || mb.destroyed) continue;
                var camera = mb.GetComponent<Camera>();
                if (camera == null || !camera.enabled) continue;
                if (renderSource == null || renderSource.width != Screen.width || renderSource.height != Screen.height)
                {
                    renderSource = new RenderTexture(Screen.width, Screen.height, 24);
                    renderTarget = new RenderTexture(Screen.width, Screen.height, 24);
                }
                try { m.Invoke(mb, new object[] { renderSource, renderTarget }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void EndOfFrame()
        {
            foreach (var d in pendingDestroy.Where(d => d.at <= Time.time).ToArray()) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            SceneManagement.SceneManager.LoadPendingScene();
        }

        static void Step(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
                if (!c.done && c.Ready(endOfFrame)) c.Resume();
            routines.RemoveAll(c => c.done);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            routines.Add(c);
            c.Resume();
            return c;
        }
        internal static void Forget(Coroutine c) { c.owner.coroutines.Remove(c); }

        internal static IEnumerator Later(float time, Action action) { yield return new WaitForSeconds(time); action(); }

        // ---------------------------------------------------------------- find
        internal static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in Roots())
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        var t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var gos = SceneObjects().Where(g => includeInactive || g.activeInHierarchy);
            if (type == typeof(GameObject)) return gos;
            return gos.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)
                && (includeInactive || !(c is Behaviour b) || b.enabled)).ToArray();
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            // The object itself is searched even when inactive; its children only when active.
            var list = new List<Component>();
            void Walk(Transform t)
            {
                if (!includeInactive && t != go.transform && !t.gameObject.activeInHierarchy) return;
                list.AddRange(t.gameObject.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
                foreach (var c in t.children) if (!c.destroyed) Walk(c);
            }
            Walk(go.transform);
            return list;
        }

        // ---------------------------------------------------------------- destroy
        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (!go.isAsset)
                {
                    var list = new List<MonoBehaviour>();
                    CollectAll(go.transform, list);
                    foreach (var mb in list) Sleep(mb);
                    foreach (var mb in list) if (mb.awoken) Message(mb, "OnDestroy");
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                MarkDestroyed(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    if (mb.awoken) Message(mb, "OnDestroy");
                    foreach (var r in mb.coroutines.ToArray()) r.Stop();
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void MarkDestroyed(Transform t)
        {
            foreach (var c in t.children.ToArray()) MarkDestroyed(c);
            var go = t.gameObject;
            go.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) foreach (var r in mb.coroutines.ToArray()) r.Stop();
            }
            objects.Remove(go);
        }

        /// <summary>Ends the loaded scene: every root that is not kept across loads.</summary>
        internal static void UnloadScene()
        {
            foreach (var root in Roots().Where(r => !r.dontDestroyOnLoad).ToArray()) DestroyNow(root);
            pendingDestroy.RemoveAll(d => d.obj.destroyed);
        }

        /// <summary>Clears every object and routine: a fresh player (tests).</summary>
        public static void Reset()
        {
            foreach (var root in Roots().ToArray()) DestroyNow(root);
            objects.Clear(); routines.Clear(); pendingDestroy.Clear(); nextFrame.Clear();
            SceneManagement.SceneManager.Reset();
        }

        // ---------------------------------------------------------------- instantiate
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();
            GameObject copy;
            bool assets = BuildingAssets;
            BuildingAssets = false;
            deferDepth++;
            try { copy = CloneHierarchy(source); }
            finally { deferDepth--; BuildingAssets = assets; }
            copy.name = source.name + "(Clone)";
            copy.dontDestroyOnLoad = false;
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            Awaken(copy);
            if (original is Component comp)
                return copy.components[source.components.IndexOf(comp)];
            return copy;
        }

        /// <summary>A deep copy of a hierarchy whose references to objects inside it point into the copy.</summary>
        internal static GameObject CloneHierarchy(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyObjects(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
                else if (pair.Key is Transform ft)
                {
                    var tt = (Transform)pair.Value;
                    tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
                    if (ft is RectTransform fr && tt is RectTransform tr)
                    { tr.sizeDelta = fr.sizeDelta; tr.anchorMin = fr.anchorMin; tr.anchorMax = fr.anchorMax; tr.pivot = fr.pivot; }
                }
            return copy;
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform);
            copy.activeSelfValue = source.activeSelfValue;
            copy.tag = source.tag; copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                if (child.destroyed) continue;
                var cc = CopyObjects(child.gameObject, map);
                cc.transform.parentValue = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsStandIn(t);
                    if (!serialized) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        /// <summary>Engine and plug-in stand-ins copy all their state; the project's scripts only what Unity serializes.</summary>
        static bool IsStandIn(Type t) { return t.Namespace != null && !t.Namespace.StartsWith("com.pelvania") && t.Namespace != "VideoRecording"; }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case Array a when a.GetType().GetElementType().IsSubclassOf(typeof(Object)) || a.GetType().GetElementType() == typeof(Object):
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(arr.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map));
                    return list;
                case ValueType v when v.GetType().IsSerializable && !v.GetType().IsEnum && !IsStandIn(v.GetType()):
                    CopyFields(v, v, map);   // the project's serializable structs: their references too point into the copy
                    return v;
                // Reference values that are not engine objects, UnityEvents, arrays or lists of
                // engine objects, or the project's serializable structs come back unchanged. A
                // List<int>, an int[] or a plain serializable class field of the copy therefore
                // shares one instance with the original. Unity's Instantiate serializes such
                // fields and gives the copy its own independent values.
                default: return value;
            }
        }
    }

    // -------------------------------------------------------------------- coroutines
    public class YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        internal bool done;
        internal bool invoke;   // a call scheduled by Invoke or InvokeRepeating

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool WaitsOnIO { get { return !done && waitingOn is AsyncOperation op && !op.isDone; } }
        internal void Stop() { done = true; Runtime.Forget(this); }

        internal bool Ready(bool endOfFrame)
        {
            switch (waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= resumeAt;
                case WaitForSecondsRealtime w: return !endOfFrame && !w.keepWaiting;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case Coroutine c: return !endOfFrame && c.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        internal void Resume()
        {
            waitingOn = null;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (current is Coroutine c && c.done) continue;
                if (current is AsyncOperation op && op.isDone) { waitingOn = null; return; }
                waitingOn = current;
                return;
            }
            if (stack.Count == 0) Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    /// <summary>
    /// Unlike Unity's WaitForSecondsRealtime, this stub has no constructor that takes a number of
    /// seconds. The until field is never assigned and stays at DateTime.MinValue, so keepWaiting is
    /// always false and a coroutine that yields one resumes at the next frame's step.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly DateTime until;
        public override bool keepWaiting { get { return DateTime.UtcNow < until; } }
    }
    /// <summary>
    /// This stub has none of the completed event, allowSceneActivation or priority that Unity's
    /// AsyncOperation offers. Code waiting on an operation here can only poll isDone or yield the
    /// operation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        /// <summary>
        /// Progress here only jumps from 0 to 1 when isDone is set. Unity reports intermediate
        /// values between 0 and 1 while the operation runs, and a scene load held by
        /// allowSceneActivation stops at 0.9.
        /// </summary>
        public virtual float progress { get { return isDone ? 1 : 0; } }
    }
}
