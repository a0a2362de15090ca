// Stand-in for the Unity engine, written for this project: TextMesh Pro part.
// Nothing is drawn; text components only keep the values set on them.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value; } }
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool richText = true;
        public bool enableWordWrapping = true;
        public int maxVisibleCharacters = 99999;
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
        public void SetText(string sourceText) { text = sourceText; }
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public TMP_Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public bool isFocused { get; private set; }
        public int caretPosition;
        public int selectionStringAnchorPosition;
        public int selectionStringFocusPosition;

        string m_text = "";
        public string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == m_text) return;
                m_text = value;
                if (caretPosition > m_text.Length) caretPosition = m_text.Length;
                onValueChanged.Invoke(m_text);
            }
        }
        public void SetTextWithoutNotify(string input) { m_text = input ?? ""; }
        public override void Select() { base.Select(); isFocused = true; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
    }
}
