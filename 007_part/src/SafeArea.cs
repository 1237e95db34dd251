/*
 * Fits its RectTransform to the screen safe area by turning the safe-area pixel rect into anchor
 * fractions of the parent canvas's pixel size. Start registers with SafeAreasController, so later
 * safe-area changes reapply it, and OnDestroy unregisters it.
 */
using UnityEngine;
using UnityEngine.Events;

public class ApplySafeAreaEvent : UnityEvent { }

[RequireComponent(typeof(RectTransform))]
public class SafeArea : MonoBehaviour
{
    public ApplySafeAreaEvent OnApplySafeArea = new ApplySafeAreaEvent();

    private Canvas m_canvas;

    private RectTransform m_safeAreaRectTransform;
    private void Start()
    {   
        // Relies on SafeAreasController.Instance having been set in its Awake.
        m_canvas = GetComponentInParent<Canvas>();
        m_safeAreaRectTransform = GetComponent<RectTransform>();

        SafeAreasController.Instance.SafeAreas.Add(this);

        ApplySafeArea();
    }

    public void ApplySafeArea()
    {
        Rect safeArea = SafeAreasController.Instance.SafeArea;

        Vector2 anchorsMin = safeArea.position;
        Vector2 anchorsMax = safeArea.position + safeArea.size;

        // E.g. a safe area from y 50 to 2390 on a 2440-pixel-high canvas gives anchors of about
        // .0205 and .9795.
        anchorsMin.x /= m_canvas.pixelRect.width;
        anchorsMin.y /= m_canvas.pixelRect.height;
        anchorsMax.x /= m_canvas.pixelRect.width;
        anchorsMax.y /= m_canvas.pixelRect.height;


        m_safeAreaRectTransform.anchorMin = anchorsMin;
        m_safeAreaRectTransform.anchorMax = anchorsMax;

        OnApplySafeArea?.Invoke();
    }

    void OnDestroy()
    {
        if (SafeAreasController.Instance != null)
        {
            SafeAreasController.Instance.SafeAreas.Remove(this);
        }
    }
}
