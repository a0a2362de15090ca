// Stand-in for the Unity engine, written for this project: render pipeline part (volumes and
// HDRP light data/effects). Nothing is drawn; objects only keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : Object
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        { this.min = min; this.max = max; }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        // A component asked for and not yet held is created here, so values written to it stick.
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = (T)Activator.CreateInstance(typeof(T));
            components.Add(component);
            return true;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public VolumeProfile sharedProfile;
        VolumeProfile _profile;
        public VolumeProfile profile
        {
            get { return _profile ?? (_profile = sharedProfile ?? (sharedProfile = new VolumeProfile())); }
            set { _profile = value; }
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class DepthOfField : VolumeComponent
    {
        public FloatParameter focusDistance = new FloatParameter(10f);
        public FloatParameter nearFocusStart = new FloatParameter(0f);
        public FloatParameter nearFocusEnd = new FloatParameter(4f);
        public FloatParameter farFocusStart = new FloatParameter(10f);
        public FloatParameter farFocusEnd = new FloatParameter(20f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    // Intensity, colour and range live on the Light of the same object when there is one.
    public class HDAdditionalLightData : MonoBehaviour
    {
        float _intensity = 1f, _range = 10f;
        Color _color = Color.white;
        Light Lamp { get { return GetComponent<Light>(); } }

        public float intensity
        {
            get { var l = Lamp; return l != null ? l.intensity : _intensity; }
            set { var l = Lamp; if (l != null) l.intensity = value; _intensity = value; }
        }
        public Color color
        {
            get { var l = Lamp; return l != null ? l.color : _color; }
            set { var l = Lamp; if (l != null) l.color = value; _color = value; }
        }
        public float range
        {
            get { var l = Lamp; return l != null ? l.range : _range; }
            set { var l = Lamp; if (l != null) l.range = value; _range = value; }
        }
        public void SetIntensity(float intensity) { this.intensity = intensity; }
        public void SetColor(Color color) { this.color = color; }
        public void SetRange(float range) { this.range = range; }
    }
}
