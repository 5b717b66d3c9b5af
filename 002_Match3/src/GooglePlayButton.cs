/*
 * Google Play sign-in button. While enabled, it listens for connection results and clicks, and it
 * becomes non-interactable once a connection succeeds. A click clears the default account and
 * starts a fresh connection, unless a request is pending or the connection is already connecting
 * or connected. waitingResponse marks that this button started the attempt, so the result handler
 * can tell its own sign-in from others.
 */
using UnityEngine;
using UnityEngine.UI;

public class GooglePlayButton : MonoBehaviour
{
    public Button button;
    bool waitingResponse;
    
    /// <summary>
    /// The listener is added on every enable and removed on disable.
    /// </summary>
    void OnEnable()
    {
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
        button.onClick.AddListener(OnClick);
        if (Loader.authenticatedSuccess)
        {
            button.interactable = false;
        }
    }

    void OnDisable()
    {
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        button.onClick.RemoveListener(OnClick);
    }

    void OnClick()
    {
        // Guards against repeated clicks: a click while waiting, connecting or connected does
        // nothing.
        if (waitingResponse == false && GooglePlayConnection.State != GPConnectionState.STATE_CONNECTING && GooglePlayConnection.State != GPConnectionState.STATE_CONNECTED)
        {
            waitingResponse = true;
            SA.Common.Pattern.Singleton<GooglePlusAPI>.Instance.ClearDefaultAccount();
            SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
        }
    }

    void ActionConnectionResultReceived (GooglePlayConnectionResult result)
    {
        Debug.Log("ActionConnectionResultReceived IsSuccess: " + result.IsSuccess + " Code: " + result.code);
        if (result.IsSuccess)
        {
            button.interactable = false;
            // Only a sign-in this button started loads the Google Play achievements.
            if (waitingResponse)
            {
                GameData.instance.OnUserAuthenticatedSuccessfully();
            }
        }
        // Cleared on every result, success or failure, so a failed attempt can be retried.
        waitingResponse = false;
    }
}
