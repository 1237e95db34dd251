// Stands in for Unity UI (UnityEngine.UI): Graphic, Image, RawImage, Slider, ScrollRect, CanvasScaler,
// GraphicRaycaster, mesh effects. Plain state (colour, sprite, fill, material, values); no layout, mesh or rendering.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { PreRender }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        Material _material;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        // Without its own material a Graphic draws with the one shared default UI material, as in Unity.
        public virtual Material material
        {
            get => _material != null ? _material : s_DefaultMaterial != null ? s_DefaultMaterial : s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
            set => _material = value;
        }

        public virtual Material materialForRendering => material;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetVerticesDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
    }

    public class Image : Graphic
    {
        float _fillAmount = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : UIBehaviour
    {
        float _value;
        /// <summary>
        /// The range is fixed at 0 to 1 and no change event is sent, unlike Unity's Slider, which
        /// clamps to its own minValue and maxValue (0 and 1 by default) and invokes onValueChanged.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> _vertices = new();
        public int currentVertCount => _vertices.Count;
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => _vertices[i] = vertex;
    }
}
