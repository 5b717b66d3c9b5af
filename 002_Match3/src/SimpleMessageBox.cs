/*
 * Create loads the prefab, fills the header and message, and then passes each button its text and
 * action to SetButton, which hides the button or wires its click. Close destroys the whole box.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message box from the "UI/SimpleMessageBox" prefab with up to three buttons. Buttons without
/// a text stay hidden; a button without an action just closes the box.
/// </summary>
public class SimpleMessageBox : MonoBehaviour
{
    public Text headerText;
    public Text messageText;
    public Button button1;
    public Button button2;
    public Button button3;

    public static SimpleMessageBox Create(string header, string message, string button1Text = null, Action<SimpleMessageBox> button1Action = null,
        string button2Text = null, Action<SimpleMessageBox> button2Action = null, string button3Text = null)
    {
        SimpleMessageBox box = Instantiate(Resources.Load<GameObject>("UI/SimpleMessageBox")).GetComponent<SimpleMessageBox>();
        box.headerText.text = header;
        box.messageText.text = message;
        box.SetButton(box.button1, button1Text, button1Action);
        box.SetButton(box.button2, button2Text, button2Action);
        // The third button never gets an action, so when it is shown it can only close the box.
        box.SetButton(box.button3, button3Text, null);
        return box;
    }

    void SetButton(Button button, string text, Action<SimpleMessageBox> action)
    {
        // Only null hides the button; an empty string still shows it, with blank text.
        button.gameObject.SetActive(text != null);
        if (text == null)
        {
            return;
        }

        button.GetComponentInChildren<Text>().text = text;
        // A given action runs instead of Close, so a handler that should also dismiss the box must
        // call Close on the box it receives.
        button.onClick.AddListener(() =>
        {
            if (action != null)
            {
                action(this);
            }
            else
            {
                Close();
            }
        });
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
