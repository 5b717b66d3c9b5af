// Stand-in for the Unity engine: audio mixer and its groups (no sound is mixed).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    // Holds the values set on its exposed parameters.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    // A group that an AudioSource routes to; it always belongs to a mixer.
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer = new AudioMixer();
    }
}
