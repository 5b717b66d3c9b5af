using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial character: shows the message, translated when it is a localization term.
/// </summary>
public class TutorialCharacter : MonoBehaviour, ITutorialCharacter
{
    public Text messageText;

    public void ShowMessage(string message)
    {
        string text = ScriptLocalization.Get(message);
        messageText.text = string.IsNullOrEmpty(text) ? message : text;
    }
}
