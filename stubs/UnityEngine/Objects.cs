// Stand-in for the Unity engine (UnityEngine.dll), not the engine: objects, components, their
// messages, scenes and a frame loop that the host's part drives. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        internal bool destroyed;
        public Object() { All.Add(this); }
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroy acts at once here; Unity's Destroy waits until after the current frame's update
        /// loop.
        /// </summary>
        public static void Destroy(Object o) { if (!Dead(o)) o.Destroyed(); }
        internal virtual void Destroyed() { destroyed = true; All.Remove(this); }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) =>
            original.Copy(parent, original.name + "(Clone)");
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name) { this.name = name; Attach(new Transform()); }
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { bool was = activeInHierarchy; active = value; Changed(was); }
        internal void Changed(bool was) { if (was != activeInHierarchy) Broadcast(!was); }
        void Broadcast(bool on)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToArray()) b.Activated(on);
            foreach (var child in transform.children.ToArray()) if (child.gameObject.active) child.gameObject.Broadcast(on);
        }

        void Attach(Component c) { c.go = this; components.Add(c); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.Activated(true);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            !includeInactive && !activeInHierarchy ? new T[0]
            : GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        internal GameObject Copy(Transform parent, string copyName)
        {
            var copy = new GameObject(copyName) { active = false };
            copy.transform.localPosition = transform.localPosition; copy.transform.localRotation = transform.localRotation; copy.transform.localScale = transform.localScale;
            foreach (var c in components.Skip(1)) { var k = c.Copy(); All.Add(k); copy.Attach(k); }
            foreach (var child in transform.children) child.gameObject.Copy(copy.transform, child.name);
            copy.transform.SetParent(parent, false);
            copy.SetActive(active);
            return copy;
        }

        internal override void Destroyed()
        {
            foreach (var c in components.Skip(1).ToArray()) Destroy(c);
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.SetParent(null, false);
            transform.destroyed = true;
            base.Destroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// A shallow copy of every field; Unity's Instantiate copies serialized fields only and
        /// points references within the copied hierarchy at the copies.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
        internal override void Destroyed() { base.Destroyed(); go.components.Remove(this); }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        /// <summary>
        /// Only a direct child with that exact name matches here; Unity's Find also takes a path
        /// such as a/b.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = go.activeInHierarchy;
            Transform old = parent;
            old?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            go.Changed(was);
            old?.ChildrenChanged(); p?.ChildrenChanged();
        }
        void ChildrenChanged() { foreach (var b in GetComponents<MonoBehaviour>()) if (b.isActiveAndEnabled) b.Send("OnTransformChildrenChanged"); }
    }

    public class MonoBehaviour : Component
    {
        bool on = true, awoken;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (awoken && go.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable"); }
        }
        public bool isActiveAndEnabled => on && !destroyed && go.activeInHierarchy;

        internal void Activated(bool active)
        {
            if (active && !awoken) { awoken = true; Send("Awake"); }
            if (on && !destroyed) Send(active ? "OnEnable" : "OnDisable");
        }
        internal override Component Copy() { var c = (MonoBehaviour)base.Copy(); c.awoken = false; return c; }
        internal override void Destroyed()
        {
            if (awoken && isActiveAndEnabled) Send("OnDisable");
            if (awoken) Send("OnDestroy");
            base.Destroyed();
        }

        // Messages are found by name on the component's class, as the engine does.
        internal void Send(string message)
        {
            // An exception from a message goes up to the caller here and ends the frame's loop;
            // Unity logs it and goes on with the other components.
            try { GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The engine's player loop: one call is one frame.</summary>
    public static class EngineLoop
    {
        public static void Frame(params Event[] input) => Frame(0.02f, input);

        /// <summary>Runs Update and LateUpdate, then OnGUI once for each input event and once to repaint.</summary>
        public static void Frame(float seconds, params Event[] input)
        {
            Time.frameCount++; Time.unscaledTime += seconds;
            Send("Update"); Send("LateUpdate");
            // No Layout event comes before each event here, unlike Unity's OnGUI passes.
            foreach (var e in input.Append(new Event { type = EventType.Repaint })) { Event.current = e; Send("OnGUI"); }
            Event.current = null;
        }
        static void Send(string message)
        {
            foreach (var b in Object.All.OfType<MonoBehaviour>().ToArray()) if (b.isActiveAndEnabled) b.Send(message);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { handle = 1 };
        public static event Action<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string name)
        {
            // The scene changes at once and nothing is destroyed here; Unity's LoadScene loads in
            // the next frame and destroys the old scene's objects unless they are marked
            // DontDestroyOnLoad.
            Scene old = active;
            active = new Scene { handle = old.handle + 1 };
            activeSceneChanged?.Invoke(old, active);
        }
    }
}
