using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window with a header and a content instance, made from the "UI/Window" prefab. The most
/// recently opened window still open is Window.instance.
/// </summary>
public class Window : MonoBehaviour
{
    public enum State
    {
        Opening,
        Open,
        Closed
    }

    public static Window instance;
    static List<Window> openedWindows = new List<Window>();

    public Text windowHeader;
    public Transform content;
    public Button closeButton;
    /// <summary>
    /// The dimmed background behind the window.
    /// </summary>
    public Button fadeButton;
    public float openingTime = 0.25f;

    State state = State.Opening;
    float openedTime;
    bool closeOnFade;

    void Awake()
    {
        openedTime = Time.time;
        closeButton.onClick.AddListener(Close);
        if (fadeButton)
        {
            fadeButton.onClick.AddListener(OnFadeClick);
        }
    }

    void Update()
    {
        // The opening animation takes openingTime; the content may start scrolling after it.
        if (state == State.Opening && Time.time - openedTime >= openingTime)
        {
            state = State.Open;
        }
    }

    void OnDestroy()
    {
        Forget();
    }

    /// <summary>
    /// Opens a window holding an instance of contentPrefab and returns that instance, or null
    /// when there is no prefab. closeOnFade lets a tap on the background close the window.
    /// </summary>
    public static GameObject Show(string header, GameObject contentPrefab, bool closeOnFade)
    {
        if (contentPrefab == null)
        {
            return null;
        }

        Window window = Create(header);
        window.closeOnFade = closeOnFade;
        GameObject go = Instantiate(contentPrefab, window.content);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Opens a window with a text message ("UI/WindowMessage" content) and returns the window.
    /// </summary>
    public static Window ShowMessage(string header, string message)
    {
        GameObject go = Show(header, Resources.Load<GameObject>("UI/WindowMessage"), true);
        go.GetComponentInChildren<Text>().text = message;
        return instance;
    }

    static Window Create(string header)
    {
        Window window = Instantiate(Resources.Load<GameObject>("UI/Window")).GetComponent<Window>();
        window.windowHeader.text = header;
        openedWindows.Add(window);
        instance = window;
        return window;
    }

    public State GetState()
    {
        return state;
    }

    public void Close()
    {
        if (state == State.Closed)
        {
            return;
        }

        state = State.Closed;
        Forget();
        Destroy(gameObject);
    }

    void OnFadeClick()
    {
        if (closeOnFade)
        {
            Close();
        }
    }

    /// <summary>
    /// Drops this window from the open list; instance falls back to the last window still open.
    /// </summary>
    void Forget()
    {
        openedWindows.Remove(this);
        if (instance == this)
        {
            instance = openedWindows.Count > 0 ? openedWindows[openedWindows.Count - 1] : null;
        }
    }
}
