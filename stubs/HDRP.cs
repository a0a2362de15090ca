// Stand-in for the Unity engine, written for this project: render pipeline part (volumes and
// HDRP light data and effects). Nothing is drawn; objects only keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : Object
    {
        public bool active = true;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        // A component asked for and not yet held is made here, so what the game writes to it stays.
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
        public float weight = 1f;
        public VolumeProfile sharedProfile;
        VolumeProfile own;
        // The profile is the shared one (made blank if there is none).
        public VolumeProfile profile
        {
            get { return own ?? (own = sharedProfile ?? (sharedProfile = new VolumeProfile())); }
            set { own = value; }
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class DepthOfField : VolumeComponent { }

    public class ColorAdjustments : VolumeComponent { }

    // intensity, color and range live on the Light of the same object when it has one.
    public class HDAdditionalLightData : MonoBehaviour
    {
        float ownIntensity = 1f, ownRange = 10f;
        Color ownColor = Color.white;
        Light Lamp { get { return GetComponent<Light>(); } }

        public float intensity
        {
            get { var l = Lamp; return l != null ? l.intensity : ownIntensity; }
            set { var l = Lamp; if (l != null) l.intensity = value; ownIntensity = value; }
        }
        public Color color
        {
            get { var l = Lamp; return l != null ? l.color : ownColor; }
            set { var l = Lamp; if (l != null) l.color = value; ownColor = value; }
        }
        public float range
        {
            get { var l = Lamp; return l != null ? l.range : ownRange; }
            set { var l = Lamp; if (l != null) l.range = value; ownRange = value; }
        }
    }
}
