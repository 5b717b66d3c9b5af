using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The consent screen shown at start until the player accepts; the answer is kept in PlayerPrefs.
/// </summary>
public class PrivacyPolicyAcceptScreen : MonoBehaviour
{
    const string AgreedKey = "PrivacyPolicyAgreed";

    public Button acceptButton;

    public bool Agreed
    {
        get { return PlayerPrefs.GetInt(AgreedKey, 0) == 1; }
    }

    void Awake()
    {
        acceptButton.onClick.AddListener(OnAcceptClick);
    }

    void OnAcceptClick()
    {
        PlayerPrefs.SetInt(AgreedKey, 1);
        gameObject.SetActive(false);
    }
}
