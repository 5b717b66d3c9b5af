/*
 * Runs the startup sequence before the main menu loads. Start first waits until the privacy policy
 * is accepted. Outside the editor it then connects to Google Play and waits for the connection
 * result callback to set authenticated. It then waits for GameData to finish initializing and for
 * any SimpleMessageBox to close, and finally loads the "main_menu" scene. The static flags form
 * the handshake between the Google Play callbacks and the waiting coroutine. OnApplicationPause
 * reuses the same callback to retry the connection when the app resumes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using SA.Common.Pattern;
using SA.Android.GMS.Auth;
using GameAnalyticsSDK;

public class Loader : MonoBehaviour
{
	/// <summary>
	/// Set by the account-list callback, which stores the device's account names in accounts.
	/// </summary>
	internal static bool accountsLoaded = false;
	internal static List<string> accounts = new List<string>();
	/// <summary>
	/// Becomes true once any connection result arrives, whether it succeeded or not; Start waits on
	/// this flag alone.
	/// </summary>
	internal static bool authenticated = false;
	internal static bool authenticatedSuccess = false;
    /// <summary>
    /// Starts false, so the first connection failure shows no error box; every result then sets it
    /// to true.
    /// </summary>
    internal static bool showGPAuthError = false;
    /// <summary>
    /// Records, at pause time, that Google Play was neither connected nor connecting, so a
    /// reconnect is attempted on resume.
    /// </summary>
    internal bool tryToReconnect = false;
    [SerializeField]
    private PrivacyPolicyAcceptScreen _privacyPolicyAcceptScreen = null;

    /// <summary>
    /// Handles every connect attempt, including reconnects from OnApplicationPause. Payments are
    /// initialized only on success, and the error box appends the result code to the localized
    /// message.
    /// </summary>
    void ActionConnectionResultReceived( GooglePlayConnectionResult result )
	{
		authenticated = true;
		if ( result.IsSuccess )
		{
			authenticatedSuccess = true;
			if ( PaymentsController.Instance != null )
			{
				PaymentsController.Instance.Init();
			}
		}
		else
		{
			authenticatedSuccess = false;
            if ( showGPAuthError )
            {
                Window.ShowMessage(ScriptLocalization.Get("[ErrorHeader]"), ScriptLocalization.Get("[GooglePlayAuthErrorMessage]") + result.code);
            }
		}

        // Set after the check, so a failure that arrives while the flag is false stays silent
        // exactly once.
        showGPAuthError = true;
    }

    void ActionConnectionStateChanged( GPConnectionState state )
	{
		switch ( state )
		{
			case GPConnectionState.STATE_UNCONFIGURED:
				break;

			case GPConnectionState.STATE_DISCONNECTED:
				break;

			case GPConnectionState.STATE_CONNECTING:
				break;

			case GPConnectionState.STATE_CONNECTED:
				break;
		}
	}

	/// <summary>
	/// The local string shadows the static accounts field, which is why the assignment below
	/// qualifies it with Loader.
	/// </summary>
	void ActionAvaliableDeviceAccountsLoaded( List<string> list )
	{
		string accounts = "Device contains following google accounts:\n";

		foreach ( var acc in list )
		{
			accounts += acc + "\n";
		}

		Debug.Log( "Accounts Loaded: " + accounts );
		Loader.accounts = list;
		Loader.accountsLoaded = true;
	}

	void ActionOAuthTokenLoaded( string token )
	{
	}

	/// <summary>
	/// Each wait loop yields once per frame, so startup moves forward only as flags change
	/// elsewhere.
	/// </summary>
	IEnumerator Start()
	{
        if (!_privacyPolicyAcceptScreen.Agreed)
        {
            _privacyPolicyAcceptScreen.gameObject.SetActive(true);
            while (!_privacyPolicyAcceptScreen.Agreed)
            {
                yield return null;
            }
        }

        // The editor has no Google Play, so it is marked as authenticated but unsuccessful, and
        // the wait below is skipped.
        if (Application.isEditor)
		{
			authenticated = true;
			authenticatedSuccess = false;
		}
		else
		{
			GameAnalytics.NewDesignEvent("Loader:AndroidInit:Begin");
			// Handlers are attached before Connect so that a result arriving right away is not
			// missed.
			GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
			GooglePlayConnection.ActionConnectionStateChanged += ActionConnectionStateChanged;
			GooglePlayConnection.Instance.Connect();

			while ( !authenticated )
			{
				yield return null;
			}

			if ( authenticatedSuccess )
			{
				GooglePlayerTemplate player = GooglePlayManager.Instance.player;
			}

			if ( AndroidNotificationManager.Instance )
			{
				AndroidNotificationManager.Instance.CancelAllLocalNotifications();
			}

            GameAnalytics.NewDesignEvent("Loader:AndroidInit:End");
		}

        GameAnalytics.NewDesignEvent("Loader:GameDataLoad:Begin");
        // Real time is used so the duration reported with the design event ignores time scale.
        float gameDataLoadStart = Time.realtimeSinceStartup;

		while ( !GameData.instance.initialized )
		{
			yield return null;
		}

        GameAnalytics.NewDesignEvent("Loader:GameDataLoad:End", Time.realtimeSinceStartup - gameDataLoadStart);

		// Polls every 0.1 s until no SimpleMessageBox object remains in the scene, so any open
		// message is closed before the scene changes.
		while ( FindObjectOfType<SimpleMessageBox>() != null )
		{
			yield return new WaitForSeconds( 0.1f );
		}
		
		ApartmentInfo currentRoom = GameData.instance.GetCurrentRoom();
		Debug.Log( "currentRoom:" + GameData.instance.currentRoomId );

        float loadFirstSceneStart = Time.realtimeSinceStartup;
        UnityEngine.SceneManagement.SceneManager.LoadScene("main_menu");
        GameAnalytics.NewDesignEvent("Loader:LoadGameScene", Time.realtimeSinceStartup - loadFirstSceneStart);
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause: " + pauseStatus);
        if (pauseStatus)
        {
            // Stays false if the connection was already up or in progress at pause time, so the
            // resume step leaves it alone.
            tryToReconnect = !IsGPConnectedOrConnecting();
        }
        else
        {
            // Reconnects only when the policy was accepted, the connection was down at pause and
            // is still down now.
            if (_privacyPolicyAcceptScreen.Agreed && tryToReconnect && !IsGPConnectedOrConnecting())
            {
                authenticatedSuccess = false;
                // Keeps a failed reconnect from showing an error box, because the result callback
                // checks this flag.
                showGPAuthError = false;
                GooglePlayConnection.Instance.Connect();
                Debug.Log("Reconnecting to Google Play.");
            }

            tryToReconnect = false;
        }
    }

    private bool IsGPConnectedOrConnecting()
    {
        return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED || GooglePlayConnection.State == GPConnectionState.STATE_CONNECTING;
    }
}
