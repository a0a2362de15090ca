// Stand-in for the Unity engine, written for this project: TextMesh Pro part.
// Nothing is drawn; text components only keep the values set on them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string current = "";
        // A new text is reported to onValueChanged.
        public string text { get { return current; } set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        [System.Serializable] public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int selectionStringAnchorPosition;
        public int selectionStringFocusPosition;
        public bool isFocused { get; private set; }
        [System.Serializable] public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        bool activating;
        public override void Select() { base.Select(); if (!isFocused) activating = true; }
        // A field selected in this frame takes keys from the next one on; Return submits its text.
        void LateUpdate()
        {
            if (activating) { activating = false; isFocused = true; return; }
            if (isFocused && Input.GetKeyDown(KeyCode.Return)) { isFocused = false; onSubmit.Invoke(text); }
        }
    }
}
