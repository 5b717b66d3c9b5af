/*
 * Button that cycles the localization language. Awake loads the language list once. Each click
 * moves to the entry after the current language, wrapping to the first. It then rewrites the
 * header of a Window on the transform root so the header appears in the new language.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

namespace PetsM3.UI
{

	public class LanguagesButton : MonoBehaviour
	{
		Button button;
		List<string> allLanguages = new List<string>();

		void Awake()
		{
			button = GetComponent<Button>();
			LocalizationManager.UpdateSources();
			allLanguages = LocalizationManager.GetAllLanguages(true);
			if (button)
			{
				button.onClick.AddListener(OnButtonClick);
			}
		}

		void OnButtonClick()
		{
			if (allLanguages.Count > 0)
			{
				int cur = allLanguages.FindIndex((a) => a == LocalizationManager.CurrentLanguage);
				// If the current language isn't in the list, the click does nothing; with three
				// languages and index 2 current, the next click picks index 0.
				if (cur >= 0)
				{
					cur ++;
					if (cur >= allLanguages.Count)
						cur = 0;
					LocalizationManager.CurrentLanguage = allLanguages[cur];
					UpdateView();
				}
			}
		}

		void UpdateView()
		{
			Window window = null;
			if (transform.root)
				window = transform.root.GetComponent<Window>();
			if (window != null)
			{
				window.windowHeader.text = ScriptLocalization.Get("[SettingsWindowHeader]");
			}
		}
	}
}
