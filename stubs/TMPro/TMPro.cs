// Stand-in for TextMesh Pro, written for this project: texts and input fields as state whose setters
// fire their events; text bounds are estimated from the character count, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, Left = 513, Center = 514, Right = 516, Justified = 520, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4098 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }
    public static class ShaderUtilities
    {
        public static int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public TMP_FontAsset font;
        Material sharedMaterial;
        public Material fontSharedMaterial { get { return sharedMaterial ?? (sharedMaterial = font?.material ?? new Material(Shader.Find("TextMeshPro/Distance Field"))); } set { sharedMaterial = value; } }
        public float fontSize = 36;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public float alpha { get { return color.a; } set { color = new Color(color.r, color.g, color.b, value); } }
        /// <summary>
        /// Width is estimated as half the font size per character of the whole text, and height as
        /// 1.2 font sizes per line, where TextMesh Pro measures the laid-out glyphs of its font;
        /// with a size of 36 and the text "abc" the width is 3 × 36 × 0.5 = 54.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return fontSize * 1.2f * (text.Split('\n').Length); } }
        /// <summary>Text size estimated as half the font size per character and 1.2 per line, centred on the pivot.</summary>
        public Bounds textBounds
        {
            get
            {
                float w = 0;
                foreach (var line in text.Split('\n')) w = Mathf.Max(w, line.Length * fontSize * 0.5f);
                return new Bounds(Vector3.zero, new Vector3(w, preferredHeight, 0));
            }
        }
        /// <summary>
        /// The body is empty here, where TextMesh Pro rebuilds the text mesh and its text info at
        /// once.
        /// </summary>
        public void ForceMeshUpdate() { }
        public void SetText(string value) { text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text
    {
    }
    public class TMP_SubMesh : MonoBehaviour { }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public TMP_Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetTextWithoutNotify(string value) { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; }
        public bool isFocused { get; private set; }
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_Text); } }
        public override void OnSelect(BaseEventData eventData) { isFocused = true; onSelect.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); }

        /// <summary>What typing into the field does: focus, the new text, then the end of editing.</summary>
        public void Type(string value)
        {
            Select();
            isFocused = true;
            text = value;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public class OptionData { public string text; public Sprite image; public OptionData() { } }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        [SerializeField] int m_Value;
        /// <summary>
        /// The value is stored as given, even outside the options, and the caption then stays as it
        /// was; TextMesh Pro's dropdown clamps the value into the option range.
        /// </summary>
        public int value { get { return m_Value; } set { if (m_Value == value) return; m_Value = value; RefreshShownValue(); onValueChanged.Invoke(value); } }
        /// <summary>The caption shows the current value from the start, as the real control's does.</summary>
        void Start() { RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null && m_Value >= 0 && m_Value < options.Count) captionText.text = options[m_Value].text; }
    }
}
