// Stand-in for the Unity engine's object model: objects, components, the lifecycle and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1 }

    public class Object
    {
        string _name = "";
        public HideFlags hideFlags;
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>Copies the object; GameObjects copy their hierarchy, assets their data.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = copy.pendingDestroy = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)original.CloneObject();

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            if (obj is GameObject go) foreach (var c in go.AllComponents()) c.pendingDestroy = true;
            EngineHost.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.pendingDestroy = true;
            EngineHost.DestroyNow(obj);
        }

        /// <summary>
        /// Does nothing in this stub. In Unity it keeps the object alive when a new scene loads,
        /// but here EngineHost.Clear destroys everything regardless.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _activeSelf = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            EngineHost.objects.Add(this);
            foreach (var t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t) transform = t;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.OnAttached();
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !(c as Object).destroyed);

        /// <summary>Self first, then the active children, depth first.</summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list)
        {
            list.AddRange(go.components.OfType<T>().Where(c => !(c as Object).destroyed));
            foreach (var child in go.transform.children)
                if (child.gameObject.activeSelf) Collect(child.gameObject, list);
        }

        internal IEnumerable<Component> AllComponents() =>
            components.Concat(transform.children.SelectMany(c => c.gameObject.AllComponents())).ToList();

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree())).ToList();

        /// <summary>Active objects only.</summary>
        public static GameObject Find(string name) =>
            EngineHost.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal override Object CloneObject()
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(this, null, map, pairs);
            root._activeSelf = false;
            root.name = name + "(Clone)";
            foreach (var (src, dst) in pairs) Cloning.CopyFields(src, dst, map);
            root.SetActive(_activeSelf);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.transform.CopyLocal(src.transform);
            if (parent != null) go.transform.Reparent(parent);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children.ToList()) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }
    }

    /// <summary>Copies serialized-style fields of a component, pointing references inside the copy at their copies.</summary>
    static class Cloning
    {
        public static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
            // Copies every field not marked NonSerialized, private ones without SerializeField
            // included, and skips UnityEvent fields. Unity's Instantiate copies only public or
            // SerializeField fields, and it does copy a UnityEvent's persistent listeners.
            for (Type t = src.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Copy(e, map));
                    return list;
            }
            var type = v.GetType();
            // A reference to a class not marked Serializable is shared between the original and
            // the copy, where Unity does not carry such a field over.
            if (type.IsValueType || !type.IsSerializable) return v;
            var clone = Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(clone, Copy(f.GetValue(v), map));
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal virtual void OnAttached() { }

        /// <summary>
        /// Clones the whole tree from the root object down and returns the matching component in
        /// that copy. Unity's Instantiate of a component clones only that component's own
        /// GameObject and its children.
        /// </summary>
        internal override Object CloneObject()
        {
            var go = transform.root.gameObject;
            var copy = (GameObject)go.CloneObject();
            // The component sits at the same place in the copied hierarchy.
            var path = new List<int>();
            for (var t = transform; t != go.transform; t = t.parent) path.Insert(0, t.parent.children.IndexOf(t));
            var target = copy.transform;
            foreach (int i in path) target = target.GetChild(i);
            return target.gameObject.components[gameObject.components.IndexOf(this)];
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) { if (value) mb.TryEnable(); else mb.TryDisable(); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method by name, private ones too; missing ones are skipped.</summary>
        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (Type t = GetType(); t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            if (mi == null) return;
            try { mi.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal void Wake()
        {
            if (!awoken && !pendingDestroy) { awoken = true; Call("Awake"); }
            TryEnable();
        }

        internal void TryEnable()
        {
            if (awoken && enabled && !enableCalled && gameObject.activeInHierarchy) { enableCalled = true; Call("OnEnable"); }
        }

        internal void TryDisable()
        {
            if (enableCalled) { enableCalled = false; Call("OnDisable"); }
        }

        /// <summary>Calls the method once frame time has passed the delay.</summary>
        public void Invoke(string methodName, float time) => EngineHost.invokes.Add((this, methodName, Time.time + time));
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!worldPositionStays) { Reparent(p); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Reparent(p);
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            _localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        internal void Reparent(Transform p)
        {
            bool was = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (was != gameObject.activeInHierarchy) EngineHost.ActiveChanged(gameObject, !was);
        }

        internal virtual void CopyLocal(Transform src)
        {
            _localPosition = src._localPosition;
            _localRotation = src._localRotation;
            _localScale = src._localScale;
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => localToWorldMatrix.inverse.MultiplyPoint3x4(p);
    }

    /// <summary>The canvas is screen space, so position is a screen position in pixels.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// A plain field with no tie to localPosition, so setting one leaves the other as it was;
        /// in Unity, moving either one moves the other.
        /// </summary>
        public Vector2 anchoredPosition;

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z);
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r) { sizeDelta = r.sizeDelta; anchoredPosition = r.anchoredPosition; }
        }
    }

    /// <summary>
    /// The host's side of the stand-in: one RunFrame call runs one frame (Start, Update, Invoke, tweens,
    /// LateUpdate, then the destroys of the frame). Clear empties the scene.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(MonoBehaviour, string, float)> invokes = new List<(MonoBehaviour, string, float)>();
        public static bool quitRequested;

        public static void RunFrame(float deltaTime = 1f / 60)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            foreach (var mb in Live()) if (!mb.started) { mb.started = true; mb.Call("Start"); }
            foreach (var mb in Live()) mb.Call("Update");
            foreach (var inv in invokes.Where(i => i.Item3 <= Time.time + 1e-6f).ToList())
            {
                invokes.Remove(inv);
                if (inv.Item1 && !inv.Item1.pendingDestroy) inv.Item1.Call(inv.Item2);
            }
            DG.Tweening.DOTween.Step();
            foreach (var mb in Live()) mb.Call("LateUpdate");
            foreach (var o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>())
            .Where(m => m.enabled && m.awoken && !m.pendingDestroy && !m.destroyed).ToList();

        /// <summary>Destroys every object and resets time, input and the quit request.</summary>
        public static void Clear()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null).ToList()) Object.DestroyImmediate(go);
            objects.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            DG.Tweening.DOTween.KillAll();
            Time.time = 0;
            Time.frameCount = 0;
            quitRequested = false;
            Input.Reset();
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var o in go.Tree())
            {
                if (o != go && !o.activeSelf) continue;
                foreach (var mb in o.components.OfType<MonoBehaviour>().ToList())
                    if (nowActive) mb.Wake(); else mb.TryDisable();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = go.Tree();
                foreach (var mb in tree.SelectMany(o => o.components).OfType<MonoBehaviour>()) mb.TryDisable();
                foreach (var mb in tree.SelectMany(o => o.components).OfType<MonoBehaviour>()) if (mb.awoken) mb.Call("OnDestroy");
                go.transform._parent?.children.Remove(go.transform);
                go.transform._parent = null;
                foreach (var o in tree)
                {
                    o.destroyed = true;
                    foreach (var c in o.components) c.destroyed = true;
                    objects.Remove(o);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { mb.TryDisable(); if (mb.awoken) mb.Call("OnDestroy"); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60;
        public static float time;
        public static int frameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity reports the size of the actual window or screen.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// A relative path in this stub; Unity gives the full path of the project's Assets folder,
        /// or of the player's data folder in a build.
        /// </summary>
        public static string dataPath = "Assets";
        /// <summary>
        /// Always true here; in Unity it is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>Ends the host's loop.</summary>
        public static void Quit() => EngineHost.quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    /// <summary>Mouse state that the host sets for each frame.</summary>
    public static class Input
    {
        static readonly bool[] held = new bool[3], wasHeld = new bool[3], down = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static void SetMouseButton(int button, bool isHeld) => held[button] = isHeld;
        /// <summary>Sets an axis for the next frame only (mouse moves and the scroll wheel are per frame).</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        /// <summary>
        /// An axis not set this frame reads as 0. Unity throws an ArgumentException for an axis
        /// name that is not defined in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++) { down[i] = held[i] && !wasHeld[i]; wasHeld[i] = held[i]; }
        }

        internal static void EndFrame()
        {
            axes.Clear();
            Array.Clear(down);
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(held);
            Array.Clear(wasHeld);
            mousePosition = Vector3.zero;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped; Unity's RangeAttribute keeps them in its public min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InspectorNameAttribute : Attribute
    {
        /// <summary>
        /// displayName is dropped, where Unity's attribute keeps it for display in the Inspector.
        /// </summary>
        public InspectorNameAttribute(string displayName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}
