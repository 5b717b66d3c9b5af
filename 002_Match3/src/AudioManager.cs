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

    float _musicVolume = 1f;
    float _soundVolume = 1f;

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
        get { return _musicVolume; }
        set
        {
            _musicVolume = value;
            PlayerPrefs.SetFloat(MusicVolumeKey, value);
            Apply(musicGroup, MusicVolumeKey, value);
        }
    }

    public float soundVolume
    {
        get { return _soundVolume; }
        set
        {
            _soundVolume = value;
            PlayerPrefs.SetFloat(SoundVolumeKey, value);
            Apply(soundGroup, SoundVolumeKey, value);
        }
    }

    void Awake()
    {
        _instance = this;
        _musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, 1f);
        _soundVolume = PlayerPrefs.GetFloat(SoundVolumeKey, 1f);
        Apply(musicGroup, MusicVolumeKey, _musicVolume);
        Apply(soundGroup, SoundVolumeKey, _soundVolume);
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
