// Stands in for TextMeshPro (TMPro): TMP_Text and its UI / world-space kinds hold their text and colours;
// with no font here, preferred sizes are estimated from character and line counts.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        const float CharWidth = 18, LineHeight = 36;

        public virtual string text { get; set; }
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; }
        public float preferredWidth => GetPreferredValues(text).x;

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0, 0);

        // width 0 means unconstrained; longer lines wrap onto more lines.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float w = 0, lines = 0;
            foreach (var line in (text ?? "").Split('\n'))
            {
                float lw = line.Length * CharWidth;
                w = Math.Max(w, lw);
                lines += width > 0 && lw > width ? MathF.Ceiling(lw / width) : 1;
            }
            return new Vector2(width > 0 ? Math.Min(w, width) : w, lines * LineHeight);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public struct VertexGradient
    {
        public VertexGradient(Color color0, Color color1, Color color2, Color color3) { }
    }
}
