/*
 * Builds the loader scene from code: a tagged main camera, a canvas with a loading label and a
 * hidden privacy-policy panel, and a Loader object that is handed that panel's accept screen.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "loader" scene: the Loader, and the privacy consent screen that it shows until the player
/// accepts.
/// </summary>
public static class LoaderScene
{
    public static void Register()
    {
        Host.RegisterScene("loader", Create);
    }

    static void Create()
    {
        Build.Object("Main Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera)).tag = "MainCamera";
        Transform canvas = Build.Canvas("Canvas");
        Build.Text("Loading", canvas, "Loading...");

        GameObject screen = Build.Hidden(Build.UI("PrivacyPolicy", canvas, typeof(Image)));
        Build.Text("Title", screen.transform, "Privacy Policy");
        Build.Text("Message", screen.transform, "We keep your game progress on this device and in your Google Play account. Please accept our privacy policy to play.");
        var accept = screen.AddComponent<PrivacyPolicyAcceptScreen>();
        accept.acceptButton = Build.Button("Accept", screen.transform, "Accept");

        var loader = Build.Object("Loader", null).AddComponent<Loader>();
        // The Loader field is set through its name as a string, so renaming
        // _privacyPolicyAcceptScreen in Loader would not be caught by the compiler.
        Build.Set(loader, "_privacyPolicyAcceptScreen", accept);
    }
}
