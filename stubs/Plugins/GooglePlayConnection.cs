// Stand-in for the Android native plugin's Google Play sign-in (GooglePlayConnection, GooglePlusAPI):
// Connect signs in the one local player and reports it through the events on the next frame.
using System;
using SA.Common.Pattern;
using UnityEngine;

public enum GPConnectionState
{
    STATE_UNCONFIGURED,
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}

public class GooglePlayConnectionResult
{
    public bool IsSuccess { get; private set; }
    public int code;

    internal GooglePlayConnectionResult(bool isSuccess, int code)
    {
        IsSuccess = isSuccess;
        this.code = code;
    }
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };
    public static event Action<GPConnectionState> ActionConnectionStateChanged = delegate { };

    GPConnectionState state = GPConnectionState.STATE_DISCONNECTED;

    public static GPConnectionState State
    {
        get { return Exists ? Instance.state : GPConnectionState.STATE_DISCONNECTED; }
    }

    public bool IsConnected
    {
        get { return state == GPConnectionState.STATE_CONNECTED; }
    }

    public bool IsInitialized { get; private set; }

    public void Connect()
    {
        if (state == GPConnectionState.STATE_CONNECTING || state == GPConnectionState.STATE_CONNECTED)
            return;
        IsInitialized = true;
        SetState(GPConnectionState.STATE_CONNECTING);
        Later(() =>
        {
            GooglePlayManager.Instance.player = new GooglePlayerTemplate(SA.Android.GMS.Auth.LocalAccount.Name);
            Debug.Log("Google Play: signed in as " + GooglePlayManager.Instance.player.name);
            SetState(GPConnectionState.STATE_CONNECTED);
            ActionConnectionResultReceived(new GooglePlayConnectionResult(true, 0));
        });
    }

    void SetState(GPConnectionState newState)
    {
        state = newState;
        ActionConnectionStateChanged(newState);
    }

    /// <summary>
    /// The service ends with its object (Host.Reset); the listeners of that run go with it.
    /// </summary>
    void OnDestroy()
    {
        ActionConnectionResultReceived = delegate { };
        ActionConnectionStateChanged = delegate { };
    }
}

public class GooglePlayerTemplate
{
    public readonly string name;

    internal GooglePlayerTemplate(string name)
    {
        this.name = name;
    }
}

public class GooglePlusAPI : Singleton<GooglePlusAPI>
{
    /// <summary>
    /// Forgets the signed-in account, so the next Connect signs in again.
    /// </summary>
    public void ClearDefaultAccount()
    {
        GooglePlayManager.Instance.player = null;
    }
}
