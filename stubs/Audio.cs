// Stand-in for the Unity engine, written for this project: audio part.
// Nothing is heard; sources, filters and mixers only keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; time = 0f; }
        public void Pause() { isPlaying = false; }
    }

    public class AudioListener : Behaviour { }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public class AudioReverbFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        // Not Unity's API: the snapshots and weights of the last transition.
        public AudioMixerSnapshot[] snapshots { get; private set; } = new AudioMixerSnapshot[0];
        public float[] snapshotWeights { get; private set; } = new float[0];

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            this.snapshots = (AudioMixerSnapshot[])snapshots.Clone();
            snapshotWeights = (float[])weights.Clone();
        }
    }

    public class AudioMixerSnapshot : Object
    {
    }
}
