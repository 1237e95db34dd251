using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vertical two-colour gradient over a UI graphic: m_color1 at the top, m_color2 at the bottom.
/// </summary>
public class UIGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;

    public override void ModifyMesh(VertexHelper vh)
    {
        var rect = ((RectTransform)transform).rect;
        var vertex = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            vertex.color = Color.Lerp(m_color2, m_color1, Mathf.InverseLerp(rect.yMin, rect.yMax, vertex.position.y));
            vh.SetUIVertex(vertex, i);
        }
    }
}
