/*
 * Toggles sound effects between full volume and mute. While muted, the button is dimmed to 0.65
 * alpha and the optional disabled background is shown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SoundsTriggerButton : MonoBehaviour
{
	public GameObject backgroundOnDisable;
	
	void Awake()
	{
		UpdateView();
		GetComponent<Button>().onClick.AddListener(OnButtonClick);
	}

	void UpdateView()
	{
		var isActive = AudioManager.instance.soundVolume > 0.1f;
		GetComponent<CanvasGroup>().alpha = isActive ? 1 : 0.65f;
		if (backgroundOnDisable)
		{
			backgroundOnDisable.SetActive(!isActive);
		}
	}

	void OnButtonClick()
	{
		// Any volume at or below 0.1 counts as off, so a click sets it to 1; a volume above 0.1 is
		// muted to 0.
		if (AudioManager.instance.soundVolume > 0.1f)
		{
			AudioManager.instance.soundVolume = 0;
		}
		else
		{
			AudioManager.instance.soundVolume = 1;
		}
		UpdateView();
	}
}
