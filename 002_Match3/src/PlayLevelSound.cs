using UnityEngine;

/// <summary>
/// Воспроизведение звука
/// </summary>
public class PlayLevelSound : MonoBehaviour 
{
	/// <summary>
	/// звук для воспроизведения
	/// </summary>
	public AudioClip sound;

	/// <summary>
	/// Without a Match3.Level instance, the sound is skipped.
	/// </summary>
	void Awake()
	{
		if (Match3.Level.instance != null)
		{
			Match3.Level.instance.PlaySound(sound);
		}
	}
}
