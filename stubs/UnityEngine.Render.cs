// Stand-in for UnityEngine's rendering, camera, 2D physics, audio and IMGUI surface. Nothing is drawn: materials keep
// their property values, cameras do the screen/world maths, Physics2D tests rays against collider boxes, IMGUI is no-op.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }
    public enum ParticleSystemStopBehavior { StopEmitting }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum EventType { MouseDown, Repaint }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new();
        private Shader() { }
        public static int PropertyToID(string name) { lock (Ids) return Ids.TryGetValue(name, out var id) ? id : Ids[name] = Ids.Count + 1; }
        /// <summary>
        /// Always returns a new Shader carrying the name, even for a name no shader has, and two
        /// calls give two different objects. Unity returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;
        private Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => _white ??= new Texture2D(4, 4) { name = "white" };
    }

    public class RenderTexture : Texture
    {
        private bool _created;
        private RenderTexture() { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public bool useMipMap { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// Only sets the flag that IsCreated reports; no texture memory is allocated, unlike Unity.
        /// </summary>
        public bool Create() => _created = true;
        public bool IsCreated() => _created;
        public void Release() => _created = false;
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
    }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }
    }

    public class Material : Object
    {
        private Dictionary<int, object> _props = new();
        private Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; _props = new(source._props); }
        public Shader shader { get; set; }
        public Color color { get => GetColor(Shader.PropertyToID("_Color")); set => SetColor("_Color", value); }
        public Texture mainTexture { get => _props.TryGetValue(Shader.PropertyToID("_MainTex"), out var t) ? t as Texture : null; set => _props[Shader.PropertyToID("_MainTex")] = value; }
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _props[nameID] = value;
        public float GetFloat(string name) => _props.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _props[Shader.PropertyToID(name)] = value;
        private Color GetColor(int nameID) => _props.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;
        internal override void OnCloned() => _props = new(_props);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _props = new();
        public void SetVector(int nameID, Vector4 value) => _props[nameID] = value;
        internal void CopyTo(MaterialPropertyBlock other) { other._props.Clear(); foreach (var kv in _props) other._props[kv.Key] = kv.Value; }
    }

    // The project's sorting layers back to front, as its settings hold them; a layer's ID is its value, an unknown name is "Default" (0).
    public struct SortingLayer
    {
        private static readonly string[] Names = { "Default", "Card", "Hand", "Hud", "OverEverything" };
        internal static int NameToID(string name) => Math.Max(0, Array.IndexOf(Names, name));
        internal static string IDToName(int id) => id >= 0 && id < Names.Length ? Names[id] : "Default";
        public static int GetLayerValueFromID(int id) => id;
    }

    public class Renderer : Component
    {
        private Material _shared;
        [NonSerialized] private Material _instance;
        private readonly MaterialPropertyBlock _block = new();
        public bool enabled { get; set; } = true;
        // A renderer without a material gets a blank one, as every renderer of a scene or prefab has one.
        public Material sharedMaterial => _shared ? _shared : _shared = new Material((Shader)null) { name = "Default-Material" };
        public Material material
        {
            get => _instance ? _instance : _instance = new Material(sharedMaterial);
            set { _shared = value; _instance = value; }
        }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => _block.CopyTo(dest);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(_block);
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class SpriteMask : Renderer
    {
        public float alphaCutoff { get; set; } = 0.2f;
    }

    public sealed class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _points = new Vector3[2];
        public int positionCount { get => _points.Length; set => Array.Resize(ref _points, value); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) => _points[index] = position;
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Play, Stop and Clear have empty bodies, so no particles are ever emitted here.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
        public void Clear() { }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera, or null when there is none.
        /// This stub falls back to any enabled camera when no camera carries that tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cams = World.Find(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();
                return cams.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
        /// <summary>
        /// These four values are fixed and have no setters, so every camera here is orthographic
        /// with size 5. In Unity, all four can be set.
        /// </summary>
        public bool orthographic { get; } = true;
        public float orthographicSize { get; } = 5f;
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public Rect pixelRect => targetTexture ? new Rect(0, 0, targetTexture.width, targetTexture.height) : new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => pixelRect.width / pixelRect.height;
        public void Render() { }

        private Vector2 Half(float depth)
        {
            float h = orthographic ? orthographicSize : depth * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var r = pixelRect; var half = Half(position.z);
            var local = new Vector3(((position.x - r.x) / r.width - 0.5f) * 2 * half.x, ((position.y - r.y) / r.height - 0.5f) * 2 * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = Half(local.z);
            return new Vector3(local.x / (2 * half.x) + 0.5f, local.y / (2 * half.y) + 0.5f, local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position); var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane)), transform.forward);
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(pos.x, pos.y, 1f)) - transform.position);
        }
    }

    // A Collider2D is a box: size (default 1x1, a stand-in field) around its transform, scaled by lossyScale.
    public class Collider2D : Behaviour
    {
        public Vector2 size { get; set; } = Vector2.one;
        public bool isTrigger { get; set; }
        public bool OverlapPoint(Vector2 point)
        {
            var local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            var d = (Vector2)local;
            return Mathf.Abs(d.x) <= size.x / 2 && Mathf.Abs(d.y) <= size.y / 2;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static int GetRayIntersection(Ray ray, float distance, List<RaycastHit2D> results, int layerMask = DefaultRaycastLayers)
        {
            results.Clear();
            foreach (var c in World.Find(typeof(Collider2D), false).Cast<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || ray.direction.z == 0) continue;
                float t = (c.transform.position.z - ray.origin.z) / ray.direction.z;
                if (t < 0 || t > distance) continue;
                var p = ray.GetPoint(t);
                if (c.OverlapPoint(p)) results.Add(new RaycastHit2D { collider = c, distance = t });
            }
            results.Sort((a, b) => a.distance.CompareTo(b.distance));
            return results.Count;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        /// <summary>
        /// Has an empty body, so no sound plays and no playing state changes.
        /// </summary>
        public void Play() { }
    }

    // A root overlay canvas (no canvas above it) covers the screen, its centre at the screen's centre, so world units are pixels.
    public sealed class Canvas : Behaviour
    {
        private RenderMode _mode;
        public RenderMode renderMode { get => _mode; set { _mode = value; Fit(); } }
        public int sortingOrder { get; set; }
        public Rect pixelRect => new(0, 0, Screen.width, Screen.height);
        public static void ForceUpdateCanvases() { }
        internal override void OnStandInAdded() { _go.UpgradeToRect(); Fit(); }
        private void Fit()
        {
            if (transform is not RectTransform rt || transform.parent?.GetComponentInParent<Canvas>(true) is not null) return;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component { }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector4 uv1, uv2;
        public Color color;
    }

    public sealed class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // With no camera, the point keeps the screen x and y and takes the rect's z, whatever
            // the rect's rotation. Unity casts a forward ray and meets the rect's plane, which
            // gives another z for a tilted rect.
            if (cam is null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            var ray = cam.ScreenPointToRay(screenPoint);
            var n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(ray.direction, n);
            if (Mathf.Abs(den) < 1e-6f) { worldPoint = Vector3.zero; return false; }
            worldPoint = ray.GetPoint(Vector3.Dot(rect.position - ray.origin, n) / den);
            return true;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // IMGUI, as StandIn.Gui records and presses it (below).
    public class GUIStyleState { public Color textColor { get; set; } }
    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Ignores other, so the new style keeps default values; Unity's copy constructor copies
        /// the given style.
        /// </summary>
        public GUIStyle(GUIStyle other) { }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new();
    }
    public sealed class GUISkin { public GUIStyle label { get; } = new(); }
    public class GUIContent { public static GUIContent none => new(); }
    public sealed class GUILayoutOption { }
    public sealed class Event
    {
        public static Event current { get; set; }
        public Vector2 mousePosition { get; set; }
        public EventType type { get; set; }
    }
    public class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new();
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) => StandIn.Gui.Pressed(text);
        public static void Box(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) => StandIn.Gui.Drawn.Add(text);
    }
    public class GUILayout
    {
        public static GUILayoutOption Height(float height) => new();
        public static GUILayoutOption Width(float width) => new();
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => StandIn.Gui.Drawn.Add(text);
        public static void Label(string text, params GUILayoutOption[] options) => StandIn.Gui.Drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => StandIn.Gui.Pressed(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => StandIn.Gui.Pressed(text) != value;
        public static string TextField(string text, params GUILayoutOption[] options) => StandIn.Gui.Typed(text);
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }
}

namespace StandIn
{
    // Host: IMGUI input and output. OnGUI runs once a frame with a Repaint event; a button or toggle is pressed by
    // its label during the next frame, text goes to the next text field; the last frame's labels, [buttons] and
    // {fields} are kept.
    public static class Gui
    {
        public static string Press, Type;
        public static readonly System.Collections.Generic.List<string> Drawn = new();
        internal static bool Pressed(string label) { Drawn.Add($"[{label}]"); if (label.Trim() != Press?.Trim()) return false; Press = null; return true; }
        internal static string Typed(string text) { var t = Type ?? text; Type = null; Drawn.Add("{" + t + "}"); return t; }
    }
}
