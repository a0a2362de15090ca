// Stand-in for the Unity engine, written for this project: UI part (uGUI components, canvases,
// UnityEvents, event system). Nothing is drawn; components only keep the values set on them.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// UI controls only keep their values, and UnityEvent calls its listeners from a snapshot, so
    /// listeners may be added or removed during a call.
    /// </summary>
    public delegate void UnityAction<T0>(T0 arg0);

    // Serializable, so an instantiated copy of a component gets its own event.
    [System.Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get { return Object.FindObjectOfType<EventSystem>(); } }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
    }

    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        /// <summary>
        /// Null here for Graphic, and for Image or RawImage with nothing set, unlike Unity, which
        /// falls back to a default white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public override Texture mainTexture { get { return texture; } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
    }

    // value stays within minValue..maxValue (whole when wholeNumbers); a change is reported to onValueChanged.
    public class Slider : Selectable
    {
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float min, max = 1f, current;
        public bool wholeNumbers;
        public float minValue { get { return min; } set { min = value; Set(current, false); } }
        public float maxValue { get { return max; } set { max = value; Set(current, false); } }
        public float value { get { return current; } set { Set(value, true); } }
        void Set(float input, bool notify)
        {
            float v = System.Math.Clamp(input, System.Math.Min(min, max), System.Math.Max(min, max));
            if (wholeNumbers) v = (float)System.Math.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
