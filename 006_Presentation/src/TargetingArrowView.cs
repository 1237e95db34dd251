using UnityEngine;

/// <summary>
/// Arrow drawn from the dragged card to the pointer while a target is chosen; built at runtime in
/// the active scene.
/// </summary>
public class TargetingArrowView : MonoBehaviour
{
    private LineRenderer _line;

    public static TargetingArrowView CreateRuntime()
    {
        var go = new GameObject("TargetingArrow", typeof(LineRenderer));
        var view = go.AddComponent<TargetingArrowView>();
        view._line = go.GetComponent<LineRenderer>();
        view._line.positionCount = 2;
        view._line.startWidth = 0.2f;
        view._line.endWidth = 0.05f;
        view._line.sortingLayerName = "OverEverything";
        view.Hide();
        return view;
    }

    public void SetColor(Color color)
    {
        _line.startColor = color;
        _line.endColor = color;
    }

    public void Show(Vector3 from, Vector3 to)
    {
        _line.SetPosition(0, from);
        _line.SetPosition(1, to);
        gameObject.SetActive(true);
    }

    public void Hide() => gameObject.SetActive(false);
}
