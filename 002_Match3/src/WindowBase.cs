using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the dialog prefabs ("UI/BuyCrystalsDialog", "UI/BuyBonusDialog"): shown by Show,
/// hidden by Close or its close button, which then runs the callback given to Show.
/// </summary>
public class WindowBase : MonoBehaviour
{
    public Button closeButton;

    Action onClosed;
    bool isOpen;

    public virtual void Awake()
    {
        if (closeButton)
        {
            closeButton.onClick.AddListener(Close);
        }
    }

    public void Show(Action onClosed = null)
    {
        this.onClosed = onClosed;
        isOpen = true;
        WindowOpened();
    }

    public void Close()
    {
        if (!isOpen)
        {
            return;
        }

        isOpen = false;
        WindowClosed();
        if (onClosed != null)
        {
            onClosed();
        }
    }

    public virtual void WindowOpened()
    {
        gameObject.SetActive(true);
    }

    public virtual void WindowClosed()
    {
        gameObject.SetActive(false);
    }
}
