// Plain stand-in for HSBColor, the helper script of the Unify community wiki that the project
// carries beside its own code: a colour given as hue, saturation, brightness and alpha (each 0..1),
// with the conversions to and from UnityEngine.Color.
using UnityEngine;

public struct HSBColor
{
    public float h, s, b, a;

    public HSBColor(float h, float s, float b, float a) { this.h = h; this.s = s; this.b = b; this.a = a; }
    public HSBColor(float h, float s, float b) : this(h, s, b, 1f) { }

    public static Color ToColor(HSBColor hsb)
    {
        float h = (hsb.h - Mathf.Floor(hsb.h)) * 6f, s = Mathf.Clamp01(hsb.s), v = Mathf.Clamp01(hsb.b);
        int sector = (int)h % 6;
        float f = h - (int)h, p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
        switch (sector)
        {
            case 0: return new Color(v, t, p, hsb.a);
            case 1: return new Color(q, v, p, hsb.a);
            case 2: return new Color(p, v, t, hsb.a);
            case 3: return new Color(p, q, v, hsb.a);
            case 4: return new Color(t, p, v, hsb.a);
            default: return new Color(v, p, q, hsb.a);
        }
    }

    public Color ToColor() { return ToColor(this); }

    public override string ToString() { return "H:" + h + " S:" + s + " B:" + b; }
}
