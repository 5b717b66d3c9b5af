/*
 * Restores the last saved access code and skips straight to level selection when already logged
 * in. Otherwise a click on the login button starts a login, which saves the code and switches
 * panels on success.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoginScreen : MonoBehaviour
{
	public GameObject loginPanel;
	public GameObject selectLevelPanel;
	public InputField code;
	public Button login;
	public Button forgetMe;


	void Awake()
	{
		if (PlayerPrefs.HasKey("ACCESS_CODE"))
		{
			code.text = PlayerPrefs.GetString("ACCESS_CODE");
		}
		if (ServerDataAPI.isLoggedIn)
		{
			loginPanel.SetActive(false);
			selectLevelPanel.SetActive(true);
            // Returning here leaves the login button without a listener, which is acceptable
            // because its panel is hidden.
            return;
		}
        selectLevelPanel.SetActive(false);
		login.onClick.AddListener(delegate
		{
			StartCoroutine(Login());
		});
		if (forgetMe != null)
		{
			forgetMe.onClick.AddListener(OnForgetMeClick);
		}
	}

	void OnForgetMeClick()
	{
		PlayerPrefs.DeleteKey("ACCESS_CODE");
		code.text = string.Empty;
	}

	IEnumerator Login()
	{
		yield return StartCoroutine(ServerDataAPI.Login(code.text, delegate(Hashtable www)
		{
			// Success is read from ServerDataAPI.isLoggedIn, not from the answer, and the saved
			// code comes from ServerDataAPI.accessCode.
			if (ServerDataAPI.isLoggedIn)
			{
				loginPanel.SetActive(false);
				selectLevelPanel.SetActive(true);
				PlayerPrefs.SetString("ACCESS_CODE", ServerDataAPI.accessCode);
			}
		}));
	}
}
