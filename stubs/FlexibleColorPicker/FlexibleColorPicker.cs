// Plain stand-in for the Flexible Color Picker asset in the project's modified form (Initialize,
// onValueChanged, color), written for this project: the colour is state; the user picks a colour by
// typing its hex code in the picker's hex field (TypeHex), which raises onValueChanged. Nothing is
// drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    [Serializable] public class ColorUpdateEvent : UnityEvent<Color> { }

    public ColorUpdateEvent onValueChanged = new ColorUpdateEvent();
    public TMPro.TMP_InputField hexInput;

    Color current = Color.white;

    /// <summary>The colour shown; set from code it changes the picker only.</summary>
    public Color color
    {
        get { return current; }
        set { current = value; if (hexInput != null) hexInput.SetTextWithoutNotify(((Color32)value).r.ToString("X2") + ((Color32)value).g.ToString("X2") + ((Color32)value).b.ToString("X2")); }
    }

    public void Initialize() { color = current; }

    /// <summary>The user's pick: a hex code such as FF0000 (a bad code is ignored).</summary>
    public void TypeHex(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length != 6 || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int rgb)) return;
        var picked = (Color)new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
        color = picked;
        onValueChanged.Invoke(picked);
    }
}
