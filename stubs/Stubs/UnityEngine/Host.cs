// Stand-in for the engine's player loop, and the host API that the start calls in place of the
// engine's scene loading and input: the life-cycle messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy, ...), coroutines, the end-of-frame destroys, Instantiate's deep
// copy, and the lines that report what the player would see and hear.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly List<string> reports = new List<string>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static bool loaded;

        /// <summary>Set once Application.Quit has run; the start then ends.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>A line of what the player would see or hear, printed by the start.</summary>
        public static void Report(string line)
        {
            reports.Add(line);
        }

        public static List<string> TakeReports()
        {
            List<string> taken = new List<string>(reports);
            reports.Clear();
            return taken;
        }

        /// <summary>A template object held outside the scene: its copies are live, it never is.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.isPrefab = true;
            return prefab;
        }

        /// <summary>Wakes every active object of the scene that the start has built, as a scene load does.</summary>
        public static void LoadScene()
        {
            loaded = true;
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null && IsInScene(go) && go.activeSelf)
                {
                    Activated(go);
                }
            }
        }

        public static void MouseMove(float x, float y)
        {
            Input.mousePosition = new Vector3(x, y, 0);
        }

        public static void MouseButton(bool down)
        {
            if (down)
            {
                Input.mouseDown = true;
            }
            else
            {
                Input.mouseUp = true;
            }
        }

        public static void Key(KeyCode key)
        {
            Input.keysDown.Add(key);
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>One frame: physics, Start, Update, coroutines, LateUpdate, then the frame's destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            // Every step adds exactly 1/60 s of game time, whatever time really passes, whereas
            // Unity measures each frame's length.
            Time.time += FrameTime;
            Time.deltaTime = FrameTime;
            Time.unscaledDeltaTime = FrameTime;

            List<Action> due = new List<Action>(nextFrame);
            nextFrame.Clear();
            foreach (Action action in due)
            {
                action();
            }

            // Physics moves once per step by that same time, whereas Unity runs its fixed steps on
            // their own interval, so zero or several can fall in one frame.
            Physics2D.Step(FrameTime);

            foreach (MonoBehaviour mb in LiveBehaviours().Where(b => !b.started).ToList())
            {
                if (IsRunning(mb) && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in LiveBehaviours().Where(b => b.started).ToList())
            {
                if (IsRunning(mb))
                {
                    Send(mb, "Update");
                }
            }

            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
                else if (Time.frameCount >= co.resumeFrame && Time.time + 0.0001f >= co.resumeTime &&
                         (co.waitFor == null || co.waitFor.done))
                {
                    co.waitFor = null;
                    Advance(co);
                }
            }
            coroutines.RemoveAll(co => co.done);

            foreach (MonoBehaviour mb in LiveBehaviours().Where(b => b.started).ToList())
            {
                if (IsRunning(mb))
                {
                    Send(mb, "LateUpdate");
                }
            }

            foreach (KeyValuePair<Object, float> entry in destroys.ToList())
            {
                if (Time.time + 0.0001f >= entry.Value)
                {
                    destroys.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }

            Input.mouseDown = false;
            Input.mouseUp = false;
            Input.keysDown.Clear();
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationQuit, OnApplicationFocus, ...).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in LiveBehaviours().ToList())
            {
                Send(mb, message, args);
            }
        }

        /// <summary>Sends a message to each behaviour of one object.</summary>
        internal static void SendMessage(GameObject go, string message, params object[] args)
        {
            // When no behaviour has the method, nothing happens here, whereas Unity's SendMessage
            // by default logs an error when there is no receiver.
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed && mb.enabled)
                {
                    Send(mb, message, args);
                }
            }
        }

        /// <summary>Runs an action at the start of the next frame (an answer that the platform gives later).</summary>
        internal static void Later(Action action)
        {
            nextFrame.Add(action);
        }

        /// <summary>Components of the live scene: in the scene, not destroyed, active in hierarchy.</summary>
        internal static IEnumerable<T> SceneComponents<T>()
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!go.destroyed && IsInScene(go) && go.activeInHierarchy)
                {
                    foreach (Component c in go.components.ToList())
                    {
                        if (c is T t && !c.destroyed)
                        {
                            yield return t;
                        }
                    }
                }
            }
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            return behaviours.Where(mb => mb.awoken && !mb.destroyed && IsInScene(mb.gameObject) && mb.gameObject.activeInHierarchy);
        }

        static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        static bool IsInScene(GameObject go)
        {
            Transform t = go.transform;
            while (t.parent != null)
            {
                t = t.parent;
            }
            return !t.gameObject.isPrefab;
        }

        static bool IsLive(GameObject go)
        {
            return loaded && !go.destroyed && IsInScene(go) && go.activeInHierarchy;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour added)
            {
                behaviours.Add(added);
            }
            if (!IsLive(c.gameObject))
            {
                return;
            }
            c.EngineEnable();
            if (c is MonoBehaviour mb)
            {
                Wake(mb);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>The object has just become active in hierarchy: wake it and its active children.</summary>
        internal static void Activated(GameObject go)
        {
            if (!IsLive(go))
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                if (!c.destroyed && go.activeInHierarchy)
                {
                    c.EngineEnable();
                    if (c is MonoBehaviour mb)
                    {
                        Wake(mb);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                {
                    Activated(child.gameObject);
                }
            }
        }

        /// <summary>The object is about to leave the live scene: OnDisable down the hierarchy, coroutines stop.</summary>
        internal static void Deactivating(GameObject go)
        {
            if (!IsLive(go))
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
                c.EngineDisable();
            }
            foreach (Coroutine co in coroutines)
            {
                if (co.owner.gameObject == go)
                {
                    co.done = true;
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivating(child.gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !IsLive(b.gameObject))
            {
                return;
            }
            if (mb.enabled)
            {
                Wake(mb);
            }
            else if (mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                Deactivating(go);
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                }
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (IsLive(c.gameObject))
                {
                    if (c is MonoBehaviour mb && mb.enableSent)
                    {
                        mb.enableSent = false;
                        Send(mb, "OnDisable");
                    }
                    c.EngineDisable();
                }
                if (c is MonoBehaviour awake && awake.awoken)
                {
                    Send(awake, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
            }
            go.destroyed = true;
            objects.Remove(go);
            foreach (Coroutine co in coroutines)
            {
                if (co.owner.gameObject == go)
                {
                    co.done = true;
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                MarkDestroyed(child.gameObject);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!IsLive(owner.gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done)
            {
                coroutines.Add(co);
            }
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                co.resumeFrame = Time.frameCount + 1;
                co.resumeTime = 0;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        co.resumeTime = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        co.waitFor = other;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    // Any other yielded value resumes on the next step, whereas Unity resumes an
                    // end-of-frame wait within the same frame.
                    default:
                        return;
                }
            }
            co.done = true;
        }

        static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo method = FindMessage(mb.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(mb, args);
                // Only Start is run as a coroutine when it returns an enumerator, whereas Unity
                // also does so for some other messages, such as the collision callbacks.
                if (result is IEnumerator routine && message == "Start")
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            string key = type.FullName + "." + message + "/" + argCount;
            if (messages.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
                if (found != null)
                {
                    break;
                }
            }
            messages[key] = found;
            return found;
        }

        internal static Object Instantiate(Object original, Transform parent, bool placed,
            Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
        {
            // Only a GameObject original is taken here, whereas Unity's Instantiate also copies
            // from a component and returns the matching component of the copy.
            GameObject source = (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (copy.activeInHierarchy)
            {
                Activated(copy);
            }
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.gameObject = copy;
                    copy.components.Add(cc);
                    if (cc is MonoBehaviour mb)
                    {
                        behaviours.Add(mb);
                    }
                    map[c] = cc;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>Copies the fields the engine serializes: public ones and [SerializeField] private ones.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabled = b.enabled;
            }
            for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A public field marked NonSerialized is copied here, though Unity does not
                    // serialize it, and a field holding a plain serializable class keeps the same
                    // instance in both objects, whereas Unity gives the copy its own.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly)
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
