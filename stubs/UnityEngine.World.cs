// Stand-in for the inside of the Unity engine: the object registry, lifecycle messages, Destroy, Instantiate's
// clone, Unity's serialization rules, and the blank placeholders that StandIn.Engine.Create puts in empty fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class World
    {
        internal static List<GameObject> Objects = new();
        internal static List<MonoBehaviour> Behaviours = new();
        internal static List<MonoBehaviour> PendingStart = new();
        internal static List<Object> DestroyQueue = new();
        internal static List<(Object obj, float at)> Delayed = new();
        internal static int CreatingAssets, RectByDefault, Suppress;

        internal static void Reset()
        {
            foreach (var go in Objects) { go._destroyed = true; foreach (var c in go._components) c._destroyed = true; }
            _version++;
            Objects = new(); Behaviours = new(); PendingStart = new(); DestroyQueue = new(); Delayed = new();
            CreatingAssets = RectByDefault = Suppress = 0;
        }

        internal static IEnumerable<Object> Find(Type t, bool includeInactive)
        {
            foreach (var go in Objects.ToArray())
            {
                if (go._destroyed || go._isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (t.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components.ToArray()) if (!c._destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        // Awake/OnEnable/OnDisable for a whole hierarchy after its active state may have changed.
        internal static void Refresh(GameObject go)
        {
            if (Suppress > 0 || go._isAsset || go._destroyed) return;
            foreach (var c in go._components.ToArray()) Activate(c);
            foreach (var ch in go._transform._children.ToArray()) Refresh(ch._go);
        }

        internal static void Activate(Component c)
        {
            if (Suppress > 0 || c._destroyed || c is not MonoBehaviour mb || mb._go._isAsset) return;
            if (!mb._awoken && mb._go.activeInHierarchy)
            {
                mb._awoken = true;
                Messages.Send(mb, "Awake");
            }
            bool live = mb._awoken && mb._enabled && !mb._destroyed && mb._go.activeInHierarchy;
            if (live && !mb._live)
            {
                mb._live = true;
                if (!mb._started && !mb._startQueued) { mb._startQueued = true; PendingStart.Add(mb); }
                Messages.Send(mb, "OnEnable");
            }
            else if (!live && mb._live)
            {
                mb._live = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void RunStarts()
        {
            var list = PendingStart.OrderBy(b => Messages.Order(b.GetType())).ToArray();
            PendingStart.Clear();
            foreach (var mb in list)
            {
                mb._startQueued = false;
                if (mb._started || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                Messages.Send(mb, "Start");
            }
        }

        private static int _version, _sortedVersion = -1;
        private static readonly Dictionary<string, MonoBehaviour[]> Sorted = new();

        internal static void AddBehaviour(MonoBehaviour mb) { Behaviours.Add(mb); _version++; }

        internal static void RunUpdate(string message)
        {
            if (_sortedVersion != _version) { Sorted.Clear(); _sortedVersion = _version; }
            if (!Sorted.TryGetValue(message, out var list))
                Sorted[message] = list = Behaviours.Where(b => Messages.Has(b.GetType(), message)).OrderBy(b => Messages.Order(b.GetType())).ToArray();
            foreach (var mb in list)
                if (mb._started && mb._live && !mb._destroyed) Messages.Send(mb, message);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj && !DestroyQueue.Contains(obj)) DestroyQueue.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            foreach (var d in Delayed.Where(d => d.at <= Time.time + 1e-5f).ToArray()) { Delayed.Remove(d); QueueDestroy(d.obj); }
            for (int i = 0; i < 16 && DestroyQueue.Count > 0; i++)
            {
                var q = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
            }
            if (Behaviours.RemoveAll(b => b._destroyed) > 0) _version++;
            Objects.RemoveAll(g => g._destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o._destroyed) return;
            switch (o)
            {
                case GameObject go:
                    var all = go.GetComponentsInChildren<Transform>(true).Select(t => t._go).ToArray();
                    foreach (var g in all) g._dying = true;
                    Refresh(go);
                    foreach (var g in all)
                        foreach (var mb in g._components.OfType<MonoBehaviour>().ToArray())
                            if (mb._awoken && !mb._destroyed) { Messages.Send(mb, "OnDestroy"); mb.CancelDestroyToken(); }
                    var parent = go._transform._parent;
                    foreach (var g in all)
                    {
                        g._destroyed = true;
                        foreach (var c in g._components) c._destroyed = true;
                        g.InvokeDestroyed();
                    }
                    if (parent is not null)
                    {
                        parent._children.Remove(go._transform);
                        go._transform._parent = null;
                        if (!parent._destroyed) Messages.ChildrenChanged(parent);
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m._live) { m._live = false; Messages.Send(m, "OnDisable"); }
                        if (m._awoken) { Messages.Send(m, "OnDestroy"); m.CancelDestroyToken(); }
                    }
                    c._go?._components.Remove(c);
                    c._destroyed = true;
                    break;
                default:
                    o._destroyed = true;
                    break;
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();
        private static readonly Dictionary<Type, int> Orders = new();
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name)
        {
            lock (Methods)
            {
                if (Methods.TryGetValue((type, name), out var m)) return m;
                int argc = name == "OnApplicationPause" ? 1 : 0;
                for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                    m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethod);
                return Methods[(type, name)] = m;
            }
        }

        internal static bool Has(Type t, string name) => Find(t, name) != null;

        internal static int Order(Type t)
        {
            lock (Orders)
                return Orders.TryGetValue(t, out var o) ? o : Orders[t] = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
        }

        internal static void Send(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            // The return value is dropped, so calling a Start written as an IEnumerator only
            // builds the iterator and none of its body runs, unlike Unity, which runs such a Start
            // as a coroutine.
            try { m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void ChildrenChanged(Transform parent)
        {
            if (World.Suppress > 0 || parent._destroyed || !parent._go.activeInHierarchy) return;
            foreach (var mb in parent._go._components.OfType<MonoBehaviour>().ToArray())
                if (mb._awoken && !mb._destroyed) Send(mb, "OnTransformChildrenChanged");
        }
    }

    // Unity's serialization rules: public or [SerializeField]/[SerializeReference] instance fields, not readonly, not
    // [NonSerialized], base classes first. Fields of the stand-ins' own classes (not the core object model) all count.
    internal static class Fields
    {
        private static readonly Dictionary<Type, FieldInfo[]> Cache = new();
        private static readonly HashSet<Type> Core = new() { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(GameObject) };

        internal static FieldInfo[] Serialized(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var r)) return r;
                var chain = new List<Type>();
                for (var t = type; t != null && !Core.Contains(t); t = t.BaseType) chain.Insert(0, t);
                r = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (t.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))))).ToArray();
                return Cache[type] = r;
            }
        }

        internal static bool IsList(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        internal static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !IsList(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;

        internal static object New(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static object EmptyList(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);

        // Unity never leaves a serialized string, list or plain serializable class null.
        internal static void Normalize(object target, int depth = 0)
        {
            if (depth > 8) return;
            foreach (var f in Serialized(target.GetType()))
            {
                var ft = f.FieldType;
                var v = f.GetValue(target);
                if (f.IsDefined(typeof(SerializeReference))) { if (v != null && !(v is Object)) Normalize(v, depth + 1); continue; }
                if (v == null && ft == typeof(string)) f.SetValue(target, "");
                else if (v == null && IsList(ft)) f.SetValue(target, EmptyList(ft));
                else if (v == null && IsSerializableClass(ft)) { v = New(ft); Normalize(v, depth + 1); f.SetValue(target, v); }
                else if (v != null && IsSerializableClass(ft)) Normalize(v, depth + 1);
            }
        }
    }

    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                var copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                CopyFields(original, copy, new Dictionary<Object, Object>());
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            World.Suppress++;
            try
            {
                clone = CloneTree(srcGo, map);
                foreach (var (s, d) in map.ToArray()) if (s is Component and not Transform) CopyFields(s, d, map);
            }
            finally { World.Suppress--; }
            clone.name = srcGo.name + "(Clone)";
            var st = srcGo.transform; var ct = clone.transform;
            if (pose is { } p) { ct.SetParentRaw(parent); ct.position = p.pos; ct.rotation = p.rot; }
            else if (parent is not null)
            {
                ct.SetParentRaw(parent);
                // Only world position and rotation are carried over, and the clone keeps the
                // source's local scale, whereas Unity also adjusts the scale so the world scale
                // stays near the source's.
                if (worldPositionStays) { ct.position = st.position; ct.rotation = st.rotation; }
            }
            else { ct.localPosition = st.position; ct.localRotation = st.rotation; }
            World.Refresh(clone);
            if (parent is not null) Messages.ChildrenChanged(parent);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src._transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                _activeSelf = src._activeSelf, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags,
            };
            map[src] = go;
            Transform s = src._transform, d = go._transform;
            map[s] = d;
            d._localPosition = s._localPosition; d._localRotation = s._localRotation; d._localScale = s._localScale;
            if (s is RectTransform rs && d is RectTransform rd)
            {
                rd._anchorMin = rs._anchorMin; rd._anchorMax = rs._anchorMax; rd._pivot = rs._pivot; rd._anchoredPosition = rs._anchoredPosition; rd._sizeDelta = rs._sizeDelta;
            }
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = go;
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                go._components.Add(n);
                if (n is MonoBehaviour mb) World.AddBehaviour(mb);
                map[c] = n;
            }
            foreach (var ch in s._children.ToArray()) CloneTree(ch._go, map)._transform.SetParentRaw(d);
            return go;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields.Serialized(src.GetType()))
                if (TryClone(f.GetValue(src), map, depth, f.IsDefined(typeof(SerializeReference)), out var v)) f.SetValue(dst, v);
        }

        private static bool TryClone(object v, Dictionary<Object, Object> map, int depth, bool byRef, out object result)
        {
            result = v;
            switch (v)
            {
                case null: return true;
                case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
                case string: return true;
                case Delegate: return false;
            }
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (Fields.IsList(t))
            {
                var et = Fields.ElementType(t);
                if (typeof(Delegate).IsAssignableFrom(et) || !(et.IsValueType || et == typeof(string) || typeof(Object).IsAssignableFrom(et) || byRef || Fields.IsSerializableClass(et))) return false;
                var src = (IList)v;
                var items = new List<object>();
                foreach (var item in src) items.Add(TryClone(item, map, depth + 1, byRef, out var ci) ? ci : null);
                if (t.IsArray) { var a = Array.CreateInstance(t.GetElementType(), items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); result = a; }
                else { var l = (IList)Activator.CreateInstance(t); foreach (var i in items) l.Add(i); result = l; }
                return true;
            }
            if (depth > 10 || !(byRef || Fields.IsSerializableClass(t))) return false;
            // A [SerializeReference] value is copied anew at each field that holds it, so two
            // fields sharing one instance end up with two copies, unlike Unity, which keeps such
            // shared references shared in the clone.
            result = Fields.New(t);
            CopyFields(v, result, map, depth + 1);
            return true;
        }
    }

    // Blank placeholders for a host-made scene object or prefab. A Component field gets a child object holding that
    // component (a field named *prefab* gets a detached prefab asset instead, since prefabs are not in the scene);
    // a GameObject field an empty child; a ScriptableObject field a blank instance; an art field a blank asset.
    // Placeholders are filled in turn, but only 4 levels deep and never with a type already being filled above
    // them, so mutually referring views do not recurse without end.
    internal static class Placeholders
    {
        private const int MaxDepth = 4;

        internal static void Fill(object target, GameObject owner, int depth, List<Type> chain)
        {
            chain.Add(target.GetType());
            foreach (var f in Fields.Serialized(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsDefined(typeof(SerializeReference))) continue;
                var ft = f.FieldType;
                var v = f.GetValue(target);
                if (v is Object ov && ov) continue;
                if (v == null && typeof(Object).IsAssignableFrom(ft))
                {
                    var p = Make(ft, f.Name, owner, depth, chain);
                    if (p) f.SetValue(target, p);
                }
                else if (v == null && ft == typeof(string)) f.SetValue(target, "");
                else if (v == null && Fields.IsList(ft)) f.SetValue(target, Fields.EmptyList(ft));
                else if (Fields.IsSerializableClass(ft) && !chain.Contains(ft) && depth < MaxDepth)
                {
                    v ??= Fields.New(ft);
                    Fill(v, owner, depth + 1, chain);
                    f.SetValue(target, v);
                }
            }
            chain.RemoveAt(chain.Count - 1);
        }

        private static Object Make(Type ft, string fieldName, GameObject owner, int depth, List<Type> chain)
        {
            var type = Concrete(ft);
            if (type == null || chain.Contains(type) || depth >= MaxDepth) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = fieldName;
                Fill(so, null, depth + 1, chain);
                return so;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                bool asset = owner is null || fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                var made = NewObject(type, fieldName.TrimStart('_'), asset ? null : owner, asset);
                if (made is Component c) FillIn(c, asset, depth + 1, chain);
                return made;
            }
            var blank = (Object)Fields.New(type);
            blank.name = fieldName;
            return blank;
        }

        internal static Object NewObject(Type type, string name, GameObject parent, bool asset)
        {
            if (asset) World.CreatingAssets++;
            World.RectByDefault++;
            try
            {
                var go = new GameObject(name);
                if (parent is not null) go._transform.SetParentRaw(parent._transform);
                if (type == typeof(GameObject)) return go;
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            finally { World.RectByDefault--; if (asset) World.CreatingAssets--; }
        }

        internal static void FillIn(Component c, bool asset, int depth, List<Type> chain)
        {
            if (asset) World.CreatingAssets++;
            try { Fill(c, c.gameObject, depth, chain); }
            finally { if (asset) World.CreatingAssets--; }
        }

        internal static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            return t.Assembly.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).Distinct()
                .Where(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition).OrderBy(x => x.FullName).FirstOrDefault();
        }
    }
}
