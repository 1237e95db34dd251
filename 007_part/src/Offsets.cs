/*
 * Holds four edge insets in top, right, bottom, left order and combines them component by
 * component, each operator returning a new instance; with the RectTransformExtensions getters,
 * every value is a positive distance inward from its edge.
 */
using UnityEngine;

public class Offsets
{
    public float Top;
    public float Right;
    public float Bottom;
    public float Left;

    public static Offsets Zero = new Offsets(0, 0, 0, 0);

    /// <summary>
    /// Keeps only the top and bottom insets and zeroes right and left; GetHorizontal keeps the
    /// other pair.
    /// </summary>
    public Offsets GetVertical()
    {
        return new Offsets(Top, 0, Bottom, 0);
    }
    
    public Offsets GetHorizontal()
    {
        return new Offsets(0, Right, 0 , Left);
    }

    public Offsets(RectTransform rect)
    {
        Top = rect.GetTop();
        Right = rect.GetRight();
        Bottom = rect.GetBottom();
        Left = rect.GetLeft();
    }
        
    public Offsets(float top, float right, float bottom, float left)
    {
        Top = top;
        Right = right;
        Bottom = bottom;
        Left = left;
    }

    public static Offsets operator -(Offsets a) 
    {
        return new Offsets (-a.Top, -a.Right, -a.Bottom, -a.Left);
    }

    public static Offsets operator +(Offsets a, Offsets b) 
    {
        return  new Offsets(a.Top + b.Top, a.Right + b.Right, a.Bottom + b.Bottom, a.Left + b.Left);
    }

    /// <summary>
    /// Negates every component of b and adds, e.g. (4,0,2,0) - (1,1,1,1) gives (3,-1,1,-1).
    /// </summary>
    public static Offsets operator -(Offsets a, Offsets b)
    {
        return a + (-b);
    }
}
