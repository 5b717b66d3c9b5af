// Stand-in for the Unity engine: audio mixer and its groups (no sound is mixed).
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>There is no sound to mix: the exposed parameter is not kept.</summary>
        public bool SetFloat(string name, float value)
        {
            return true;
        }
    }

    // A group that an AudioSource routes to; it always belongs to a mixer.
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer = new AudioMixer();
    }
}
