using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The prefabs that the game loads by Resources path from any scene: windows, message boxes,
/// dialogs and pop-ups, and the audio manager.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Each path must match the exact string the game loads that prefab by.
    /// </summary>
    public static void Register()
    {
        Host.RegisterPrefab("UI/Window", Window);
        Host.RegisterPrefab("UI/WindowMessage", WindowMessage);
        Host.RegisterPrefab("UI/SimpleMessageBox", MessageBox);
        Host.RegisterPrefab("UI/BuyCrystalsDialog", BuyCrystalsDialog);
        Host.RegisterPrefab("AudioManager", AudioManager);
        Host.RegisterPrefab("NewAchievementThumbnail", NewAchievementThumbnail);
        Host.RegisterPrefab("CrystalsReceived", CrystalsReceived);
        Host.RegisterPrefab("RewardedCoins", RewardedCoins);
    }

    /// <summary>A window: the fade behind it, a header, the content's place and a close button.</summary>
    static GameObject Window()
    {
        GameObject root = Build.UI("Window", null, typeof(Canvas));
        var window = root.AddComponent<Window>();
        // The fade is created first so it draws under the background, since later UI siblings draw
        // on top of earlier ones.
        window.fadeButton = Build.Button("Fade", root.transform);
        Transform background = Build.Image("Background", root.transform).transform;
        window.windowHeader = Build.Text("Header Text", Build.UI("Header", background).transform);
        window.content = Build.UI("Content", background).transform;
        window.closeButton = Build.Button("Close", background);
        return root;
    }

    /// <summary>A message window's content: the text that ShowMessage sets.</summary>
    static GameObject WindowMessage()
    {
        GameObject root = Build.UI("WindowMessage", null);
        Build.Text("Message", root.transform);
        return root;
    }

    static GameObject MessageBox()
    {
        GameObject root = Build.UI("MessageBox", null, typeof(Canvas), typeof(Image));
        var box = root.AddComponent<SimpleMessageBox>();
        box.headerText = Build.Text("Header", root.transform);
        box.messageText = Build.Text("Message", root.transform);
        box.button1 = Build.Button("Button1", root.transform, "");
        box.button2 = Build.Button("Button2", root.transform, "");
        box.button3 = Build.Button("Button3", root.transform, "");
        return root;
    }

    /// <summary>The crystal packs of the store, with the crystals each one gives.</summary>
    static GameObject BuyCrystalsDialog()
    {
        GameObject root = Build.UI("BuyCrystalsDialog", null, typeof(Canvas), typeof(Image));
        var dialog = root.AddComponent<BuyCrystalsWindow>();
        Build.Text("Title", root.transform, "Crystals");
        // Pack i+1 gives counts[i] crystals. The ids run from crystals_pack_1 to crystals_pack_6
        // in this order, so crystals_pack_3 shows 120.
        int[] counts = { 10, 55, 120, 250, 530, 1500 };
        for (int i = 0; i < counts.Length; i++)
        {
            var pack = Build.Button("Pack" + (i + 1), root.transform).gameObject.AddComponent<BuyCrystalsButton>();
            pack.inAppID = "crystals_pack_" + (i + 1);
            pack.count = Build.Text("Count", pack.transform, counts[i].ToString());
            // The price text starts empty; nothing here fills it.
            pack.price = Build.Text("Price", pack.transform);
        }
        dialog.getCrystalsFree = Build.UI("FreeCrystals", root.transform);
        Build.Button("WatchAd", dialog.getCrystalsFree.transform, "Watch an ad");
        dialog.closeButton = Build.Button("Close", root.transform);
        return root;
    }

    static GameObject AudioManager()
    {
        var manager = Build.Object("AudioManager", null).AddComponent<AudioManager>();
        manager.musicGroup = new AudioMixerGroup { name = "Music" };
        manager.soundGroup = new AudioMixerGroup { name = "Sounds" };
        return manager.gameObject;
    }

    static GameObject NewAchievementThumbnail()
    {
        GameObject root = Build.UI("NewAchievement", null, typeof(Canvas), typeof(Image));
        var thumbnail = root.AddComponent<NewAchievementThumbnail>();
        thumbnail.nameText = Build.Text("Name", root.transform);
        thumbnail.bonusText = Build.Text("Bonus", root.transform);
        return root;
    }

    static GameObject CrystalsReceived()
    {
        GameObject root = Build.UI("CrystalsReceived", null);
        Build.Text("Title", root.transform, "Crystals received");
        root.AddComponent<CrystalsReceivedUI>().countText = Build.Text("Count", root.transform);
        return root;
    }

    static GameObject RewardedCoins()
    {
        GameObject root = Build.UI("RewardedCoins", null);
        root.AddComponent<RewardedCoins>().counsAmountText = Build.Text("Amount", root.transform);
        return root;
    }
}
