// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// RectTransform, ScriptableObject, Time, Debug, Application, Screen, Input (legacy), AsyncOperation, attributes.
// Lifecycle messages are found by reflection and sent by the frame loop in StandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object, component, transform and static service classes in memory, and
    /// hands creation, activation, reparenting and destruction to World, Messages, SceneManager and
    /// Cloner. A destroyed object compares equal to null and tests false. A GameObject keeps its
    /// Transform among its components and replaces it with a RectTransform when one is asked for.
    /// </summary>
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
    public enum HideFlags { None = 0 }

    public class Object
    {
        internal bool _destroyed;
        private string _name;

        public string name
        {
            get => this is Component c && c._go is not null ? c._go.name : _name ?? "";
            set { if (this is Component c && c._go is not null) c._go.name = value; else _name = value; }
        }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = x is null || x._destroyed, yn = y is null || y._destroyed;
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists._destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => World.QueueDestroy(obj);
        public static void Destroy(Object obj, float t) { if (obj) World.Delayed.Add((obj, Time.time + t)); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject._scene = SceneManager.DontDestroy;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Cloner.Instantiate(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Instantiate(original, null, false, (position, rotation));

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => World.Find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => World.Find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).OfType<T>().ToArray();

        internal Object MemberwiseCopy() { var o = (Object)MemberwiseClone(); o.OnCloned(); return o; }
        internal virtual void OnCloned() { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        internal Transform _transform;
        internal SceneData _scene;
        internal bool _activeSelf = true;
        internal bool _isAsset, _dying;
        internal Action _onDestroyed;
        internal void InvokeDestroyed() { var a = _onDestroyed; _onDestroyed = null; try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = World.CreatingAssets > 0;
            bool rect = components.Contains(typeof(RectTransform)) || World.RectByDefault > 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform._go = this;
            _components.Add(_transform);
            if (!_isAsset) { _scene = SceneManager.SceneForNewObjects; World.Objects.Add(this); }
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_isAsset && !_destroyed && !_dying && _activeSelf && (_transform._parent is null || _transform._parent.gameObject.activeInHierarchy);
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set here, whereas Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public Scene scene => new(_transform.root.gameObject._scene);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            World.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            if (componentType == typeof(RectTransform) || NeedsRect(componentType)) UpgradeToRect();
            if (componentType == typeof(RectTransform)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._go = this;
            _components.Add(c);
            if (c is MonoBehaviour mb && !_isAsset) World.AddBehaviour(mb);
            c.OnStandInAdded();
            if (activeInHierarchy) World.Activate(c);
            return c;
        }

        private static bool NeedsRect(Type t) => t.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
            .Any(r => r.m_Type0 == typeof(RectTransform));

        internal void UpgradeToRect()
        {
            if (_transform is RectTransform) return;
            var old = _transform;
            var rt = new RectTransform { _go = this, _parent = old._parent, _children = old._children, _localRotation = old._localRotation, _localScale = old._localScale };
            rt.localPosition = old._localPosition;
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var c in rt._children) c._parent = rt;
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && (component as Object); }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component; }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t) { if (!includeInactive && !t.gameObject.activeInHierarchy) return; list.AddRange(t.gameObject.GetComponents<T>()); foreach (var ch in t._children.ToArray()) Walk(ch); }
            Walk(_transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t is not null; t = t._parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?._transform;
        internal virtual void OnStandInAdded() { }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => _go.TryGetComponent(type, out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (_go != null && _go.activeInHierarchy) World.Activate(this); }
        }
        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy && !_destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _live, _started, _startQueued;
        private CancellationTokenSource _destroyCts;
        public CancellationToken destroyCancellationToken
        {
            get
            {
                _destroyCts ??= new CancellationTokenSource();
                if (_destroyed) _destroyCts.Cancel();
                return _destroyCts.Token;
            }
        }
        internal void CancelDestroyToken() { try { _destroyCts?.Cancel(); } catch (Exception e) { Debug.LogException(e); } }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => Awoken((ScriptableObject)Activator.CreateInstance(type, true));
        internal static ScriptableObject Awoken(ScriptableObject so)
        {
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> _children = new();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public virtual Vector3 localPosition { get => _localPosition; set { _localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => _localRotation; set { _localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => _localScale; set { _localScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public bool hasChanged { get; set; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent is null ? v : _parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(_localRotation) * ((_parent is null ? p : _parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }
        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent => _parent;
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/')) { cur = cur._children.FirstOrDefault(c => c.name == part); if (cur is null) return null; }
            return cur;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p._destroyed) p = null;
            if (ReferenceEquals(p, _parent)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            var old = _parent;
            bool wasActive = _go.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p?.lossyScale ?? Vector3.one;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (old is not null) Messages.ChildrenChanged(old);
            if (p is not null) Messages.ChildrenChanged(p);
            if (wasActive != _go.activeInHierarchy) World.Refresh(_go);
        }
        internal void SetParentRaw(Transform p)
        {
            if (_parent is null && p is not null) _go._scene = null;
            if (_parent is null && p is null) return;
            _parent?._children.Remove(this);
            if (_parent is not null && p is null) _go._scene = _parent.root.gameObject._scene;
            _parent = p;
            p?._children.Add(this);
            hasChanged = true;
        }
        public void SetSiblingIndex(int index)
        {
            if (_parent is null) return;
            var list = _parent._children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
            Messages.ChildrenChanged(_parent);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    // The rect is anchorMin/anchorMax/anchoredPosition/sizeDelta/pivot against the parent's rect (zero size when the
    // parent is not a RectTransform); localPosition's x/y are derived from those.
    public sealed class RectTransform : Transform
    {
        internal Vector2 _anchorMin = new(0.5f, 0.5f), _anchorMax = new(0.5f, 0.5f), _pivot = new(0.5f, 0.5f), _anchoredPosition, _sizeDelta = new(100, 100);

        internal RectTransform() { }

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

        private Rect ParentRect => _parent is RectTransform p ? p.rect : default;
        private Vector2 AnchorRef { get { var pr = ParentRect; return pr.position + Vector2.Scale(pr.size, _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot)); } }
        public override Vector3 localPosition
        {
            get { var a = AnchorRef + _anchoredPosition; return new Vector3(a.x, a.y, _localPosition.z); }
            set { _anchoredPosition = new Vector2(value.x, value.y) - AnchorRef; _localPosition.z = value.z; hasChanged = true; }
        }
        public Rect rect
        {
            get
            {
                var size = _sizeDelta + Vector2.Scale(_anchorMax - _anchorMin, ParentRect.size);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set { var d = value - offsetMin; _sizeDelta -= d; _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
        }
        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set { var d = value - offsetMax; _sizeDelta += d; _anchoredPosition += Vector2.Scale(d, _pivot); }
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        /// <summary>
        /// These write only to standard output, with a text prefix for each level; Unity sends them
        /// to its own log and Console window.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed at true here, unlike Unity, which gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed at false here, while Unity gives true on mobile players.
        /// </summary>
        public static bool isMobilePlatform => false;
        /// <summary>
        /// A fixed string here; Unity returns the version set in the project's Player Settings.
        /// </summary>
        public static string version => "1.0.0";
        public static NetworkReachability internetReachability => Engine.InternetReachability;
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static event Action quitting;
        /// <summary>
        /// Sends OnApplicationQuit to awoken behaviours and raises quitting, but the process keeps
        /// running, whereas Unity shuts the player down and ignores the call in the editor.
        /// </summary>
        public static void Quit()
        {
            foreach (var mb in World.Behaviours.ToArray()) if (mb._awoken) Messages.Send(mb, "OnApplicationQuit");
            quitting?.Invoke();
        }
    }

    public enum ScreenOrientation { LandscapeLeft }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        /// <summary>
        /// A fixed value here; Unity reports the device's DPI, or 0 when it is unknown.
        /// </summary>
        public static float dpi => 160f;
        /// <summary>
        /// Always the full screen here; Unity reports the device's safe area, which can leave out
        /// notches and system bars.
        /// </summary>
        public static Rect safeArea => new(0, 0, width, height);
        public static ScreenOrientation orientation { get; } = ScreenOrientation.LandscapeLeft;
    }

    // Legacy input (FlexibleScrollRect): buttons read the Input System mouse (0 left, 1 right); no wheel turns.
    public static class Input
    {
        /// <summary>
        /// Button 2 gives false here, while Unity maps it to the middle button.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button switch
        {
            0 => InputSystem.Mouse.current.leftButton.wasReleasedThisFrame,
            1 => InputSystem.Mouse.current.rightButton.wasReleasedThisFrame,
            _ => false
        };
        public static Vector2 mouseScrollDelta => Vector2.zero;
    }

    public class AsyncOperation
    {
        private Action<AsyncOperation> _completed;
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove => _completed -= value;
        }
        internal void Complete() { isDone = true; var c = _completed; _completed = null; c?.Invoke(this); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true)] public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// These attributes drop their constructor arguments, unlike Unity, whose HeaderAttribute,
    /// TooltipAttribute and RangeAttribute keep them in public fields.
    /// </summary>
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    /// <summary>
    /// itemName is ignored here; Unity shows the method under that name in the Inspector's context
    /// menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
