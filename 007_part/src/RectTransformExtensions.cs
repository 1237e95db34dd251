/*
 * Reads and writes RectTransform edges as positive inward distances from the anchors, and sums the
 * insets between a rect and the top of its RectTransform parent chain.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public static class RectTransformExtensions
{
    public static void SetLeft(this RectTransform rt, float left)
    {
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }
    
    public static float GetLeft(this RectTransform rt)
    {
        return rt.offsetMin.x;
    }

    
    public static void SetRight(this RectTransform rt, float right)
    {
        // offsetMax is measured from the top-right anchor, so right and top are negated, e.g.
        // SetRight(10) stores offsetMax.x = -10 and GetRight reads back 10.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }
    
    public static float GetRight(this RectTransform rt)
    {
        return -rt.offsetMax.x;
    }

    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }
    
    public static float GetTop(this RectTransform rt)
    {
        return -rt.offsetMax.y;
    }

    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }
    
    public static float GetBottom(this RectTransform rt)
    {
        return rt.offsetMin.y;
    }
    
    public static void SetOffsets(this RectTransform rt, Offsets offsets)
    {
        rt.SetTop(offsets.Top);
        rt.SetRight(offsets.Right);
        rt.SetBottom(offsets.Bottom);
        rt.SetLeft(offsets.Left);
    }

    /// <summary>
    /// Recurses up the parents: at each level the anchor fractions times the parent's size give the
    /// gap to the parent's edges, e.g. anchorMin.x .25 in a 400-wide parent adds 100 to left. That
    /// parent's own offsets are added only when it has no CanvasScaler, and then its canvas offset
    /// is added in turn. With no parent RectTransform, Zero is returned unchanged.
    /// </summary>
    public static Offsets GetOffsetFromCanvas(this RectTransform rt)
    {
        Offsets offSets = Offsets.Zero;

        if (rt.parent != null && rt.parent.TryGetComponent(typeof(RectTransform), out var canvasRect))
        {
            RectTransform cr = canvasRect as RectTransform;

            float top = (1 - rt.anchorMax.y) * cr!.rect.height;
            float right = (1 - rt.anchorMax.x) * cr!.rect.width;
            float bottom = rt.anchorMin.y * cr!.rect.height;
            float left = rt.anchorMin.x * cr!.rect.width;
            if (!cr.TryGetComponent(typeof(CanvasScaler), out _))
            {
                top += cr.GetTop();
                right += cr.GetRight();
                bottom += cr.GetBottom();
                left += cr.GetLeft();
            }
            offSets = offSets + new Offsets(top, right, bottom, left);
            
            offSets = offSets + cr.GetOffsetFromCanvas();
        }
        
        return offSets;
    }
}
