using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Match3;

/// <summary>
/// This class hold all server-logic and implements all possible API requests
/// </summary>
public class ServerDataAPI : MonoBehaviour
{
	/// <summary>
	/// Main API's URL
	/// </summary>
	static string apiUrl = "https://api.example/api.php";

	/// <summary>
	/// Holds WWW instance for current server request.
	/// </summary>
	private class Request
	{
		/// <summary>
		/// Stays null until Update starts the request; done is false until then.
		/// </summary>
		public WWW www;

		/// <summary>
		/// Holds server data request's form.
		/// </summary>
		public WWWForm form;

		/// <summary>
		/// Check if current request processing done.
		/// </summary>
		/// <value><c>true</c> if done; otherwise, <c>false</c>.</value>
		public bool done
		{
			get
			{
				return www != null && www.isDone;
			}
		}
	}

	/// <summary>
	/// Checks if user logged in via API.
	/// </summary>
	public static bool isLoggedIn = false;

	/// <summary>
	/// Current user info.
	/// </summary>
	public static UserInfo user = null;

	/// <summary>
	/// Holds all the asynchronous requests to API.
	/// Asynchronous request can't be processed immediately, so the process
	/// request and access thread should be splitted.
	/// </summary>
	static List<Request> asyncRequest = new List<Request>();

	/// <summary>
	/// Holds all requests to API.
	/// Request is asynchronous, so process request should be splitted from access thread.
	/// </summary>
	static List<Request> requests = new List<Request>();

	private static ServerDataAPI _instance;
	/// <summary>
	/// Creates a host object on first use, so coroutines can run without this component being
	/// placed in a scene.
	/// </summary>
	public static ServerDataAPI instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("ServerAPI").AddComponent<ServerDataAPI>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Holds code for user authorization.
	/// </summary>
	internal static string accessCode = null;

    /// <summary>
    /// Processes the API's request.
    /// </summary>
    private static IEnumerator ProcessRequest(System.Action<Hashtable> action, WWWForm wwwForm, bool async = false)
	{
        SimpleMessageBox progress = null;
		if (!async)
			progress = SimpleMessageBox.Create("", I2.Loc.ScriptLocalization.Get("[ProcessRequestPrecessingMsg]"), null, null);

		var request = new Request();
		request.form = wwwForm;
		if (async)
		{
			// Async and blocking requests sit in separate queues, so background preview and stats
			// calls do not hold up blocking calls.
			asyncRequest.Add(request);
		}
		else
		{
			requests.Add(request);
		}

		// Waits for Update to create and finish the WWW; the request is never sent from here.
		while (!request.done)
			yield return null;

        if (progress)
            Destroy(progress.gameObject);

		if (!string.IsNullOrEmpty(request.www.error))
		{
			Debug.LogError(request.www.error);
			if (action != null)
				action(null);
			yield break;
		}

		// Server errors are only logged, with a box in the editor; the caller still gets the
		// answer and has to check for the error key itself.
		Hashtable answer = (Hashtable)JSON.JsonDecode(request.www.text);
		if (answer != null && answer.ContainsKey("error"))
		{
			Hashtable error = answer.GetHashtable("error");
			string msg = "Error " + error.GetInt("error_code") + ": " + error.GetString("message");
			if (Application.isEditor)
				SimpleMessageBox.Create("Server Error", msg, "ОК", null);
			Debug.Log(msg);
		}

		if (action != null)
			action(answer);
	}

	/// <summary>
	/// Processing networking cooperation.
	/// </summary>
	void Update()
    {
        // Up to four requests from each queue are started at once. At most one finished request is
        // removed per frame, because removing one shifts the later items.
        for (int i = 0; i < 4; i++)
            if (requests.Count > i)
            {
                if (requests[i].www == null)
                    requests[i].www = new WWW(apiUrl, requests[i].form);
                else if (requests[i].www.isDone)
                {
                    requests.RemoveAt(i);
                    break;
                }
            }
        for (int i = 0; i < 4; i++)
            if (asyncRequest.Count > i)
            {
                if (asyncRequest[i].www == null)
                    asyncRequest[i].www = new WWW(apiUrl, asyncRequest[i].form);
                else if (asyncRequest[i].www.isDone)
                {
                    asyncRequest.RemoveAt(i);
                    break;
                }
            }
    }

    /// <summary>
    /// Performs user login by code.
    /// </summary>
    /// <param name="code">User authorization code.</param>
	public static IEnumerator Login(string code, System.Action<Hashtable> action)
    {
        WWWForm wwwForm = new WWWForm();
	    wwwForm.AddField("method", "login");
	    wwwForm.AddField("code", code);

		yield return instance.StartCoroutine(ProcessRequest(answer =>
		{
			if (answer != null && answer.ContainsKey("response"))
			{
				user = new UserInfo();
				answer.GetHashtable("response").LoadInto(user);
				if (user.id != 0)
				{
					isLoggedIn = true;
					accessCode = code;
				}
				else
					user = null;
			}

			if (action != null)
				action(answer);
		}, wwwForm));
	}
	
	public static IEnumerator GetLevels(System.Action<Hashtable> action)
    {
		WWWForm wwwForm = new WWWForm();
	    wwwForm.AddField("code", accessCode);
	    wwwForm.AddField("method", "get_levels");

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm));
	}

	public static IEnumerator CreateLevel(string level_data, System.Action<Hashtable> action)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("code", accessCode);
		wwwForm.AddField("method", "create_level");
		wwwForm.AddField("data", level_data);

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm));
	}

	/// <summary>
	/// Changes level json data and preview image.
	/// </summary>
	/// <param name="levelID">Level for change.</param>
	/// <param name="newData">New level's json data.</param>
	/// <param name="previewData">New level's preview string.</param>
	/// <param name="action">Action to be performed when request's done.</param>
	public static IEnumerator SaveLevel(int levelID, string newData, string previewData, System.Action<Hashtable> action = null)
    {
        WWWForm wwwForm = new WWWForm();
	    wwwForm.AddField("code", accessCode);
	    wwwForm.AddField("method", "save_level");
	    wwwForm.AddField("level_id", levelID);
	    wwwForm.AddField("data", newData);
		wwwForm.AddField("preview", previewData);

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm));
	}

	public static IEnumerator SavePreview(int id, string previewData, System.Action<Hashtable> action = null)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("code", accessCode);
		wwwForm.AddField("method", "save_preview");
		wwwForm.AddField("id", id);
		wwwForm.AddField("preview", previewData);

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm));
	}
	
	public static IEnumerator GetLevelData(int levelID, System.Action<Hashtable> action)
    {
        WWWForm wwwForm = new WWWForm();
	    wwwForm.AddField("code", accessCode);
	    wwwForm.AddField("method", "get_level_data");
	    wwwForm.AddField("level_id", levelID);

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm));
	}

	/// <summary>
	/// Gets the level preview data for level by id
	/// </summary>
	/// <param name="id">id of leve</param>
	/// <param name="action">Action to call when answer is ready</param>
	/// <returns></returns>
	public static IEnumerator GetPreview(int id, System.Action<Hashtable> action)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("code", accessCode);
		wwwForm.AddField("method", "get_level_preview");
		wwwForm.AddField("id", id);

		yield return instance.StartCoroutine(ProcessRequest(action, wwwForm, true));
	}

	public static void SaveLevelStats(int level_id, LevelStatistic levelStatistic)
	{
		WWWForm wwwForm = new WWWForm();
		// Stats are sent even when no one is logged in, using a fixed placeholder code.
		wwwForm.AddField("code", accessCode ?? "STATS_ACCESS_CODE");
		wwwForm.AddField("method", "save_level_results");
		wwwForm.AddField("id", level_id);
		wwwForm.AddField("data", levelStatistic.ToJSON());

		// Sent as a background request with no callback, so its result is never checked.
		instance.StartCoroutine(ProcessRequest(null, wwwForm, true));
	}
}
