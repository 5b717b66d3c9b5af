using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Music and sound volumes (0 to 1), applied to the mixer and kept in PlayerPrefs. Made from the
/// "AudioManager" prefab on first use and kept across scenes.
/// </summary>
public class AudioManager : MonoBehaviour
{
    const string MusicVolumeKey = "MusicVolume";
    const string SoundVolumeKey = "SoundVolume";

    static AudioManager _instance;

    public AudioMixerGroup musicGroup;
    public AudioMixerGroup soundGroup;

    public static AudioManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Instantiate(Resources.Load<GameObject>("AudioManager")).GetComponent<AudioManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    public float musicVolume
    {
        get { return PlayerPrefs.GetFloat(MusicVolumeKey, 1f); }
        set
        {
            PlayerPrefs.SetFloat(MusicVolumeKey, value);
            Apply(musicGroup, MusicVolumeKey, value);
        }
    }

    public float soundVolume
    {
        get { return PlayerPrefs.GetFloat(SoundVolumeKey, 1f); }
        set
        {
            PlayerPrefs.SetFloat(SoundVolumeKey, value);
            Apply(soundGroup, SoundVolumeKey, value);
        }
    }

    void Awake()
    {
        _instance = this;
        Apply(musicGroup, MusicVolumeKey, musicVolume);
        Apply(soundGroup, SoundVolumeKey, soundVolume);
    }

    /// <summary>
    /// The mixer's exposed parameter (named as the PlayerPrefs key) takes decibels: 0 dB at full
    /// volume, -80 dB for silence.
    /// </summary>
    static void Apply(AudioMixerGroup group, string parameter, float volume)
    {
        if (group != null)
        {
            group.audioMixer.SetFloat(parameter, volume > 0.0001f ? 20f * (float)Math.Log10(volume) : -80f);
        }
    }
}
