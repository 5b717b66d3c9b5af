/*
 * Yes/no dialog whose buttons each close the enclosing Window first and then report the choice
 * through onButtonClick, which must be assigned before any click.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MessageYesNo : MonoBehaviour
{
    public Action<bool> onButtonClick;
    public Button yes;
    public Button no;

    void Start()
    {
        yes.onClick.AddListener(OnYesButtonClick);
        no.onClick.AddListener(OnNoButtonClick);
    }

    void OnYesButtonClick()
    {
        GetComponentInParent<Window>().Close();
        onButtonClick(true);
    }

    void OnNoButtonClick()
    {
        GetComponentInParent<Window>().Close();
        onButtonClick(false);
    }
}
