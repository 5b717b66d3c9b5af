using System;
using System.Collections.Generic;
using System.IO;
using SA.Common.Pattern;
using SerializationExtentions;
using UnityEngine;
using Xunit;

/// <summary>Start-up with consent, and progress saved and read back.</summary>
public class StartAndSaveTests
{
    [Fact]
    public void FirstStartAsksConsentThenOpensMenuWithDefaultData()
    {
        Player.Start();
        string screen = Player.Do("wait 2", "show");
        Assert.Contains("scene: loader", screen);
        Assert.Contains("Title: Privacy Policy", screen);
        Assert.Contains("[Accept] Accept", screen);

        screen = Player.Do("click Accept", "wait 1", "show");
        Assert.Contains("scene: main_menu", screen);
        Assert.Contains("Silver: 1000", screen);
        Assert.Contains("Crystals: 0", screen);
        Assert.Contains("Lives: 5", screen);
        Assert.Contains("Room 2000: empty", screen);
        Assert.Equal(2000, GameData.instance.currentRoomId);
        Assert.Equal(0, GameData.instance.currentLevel);
    }

    [Fact]
    public void ProgressIsSavedAndReadBackOnTheNextStart()
    {
        string folder = Player.Menu();
        Assert.Contains("Silver: 900", Player.Buy("InteriorsTab", 1));
        Player.Do("quit");

        Player.Start("loader", folder);
        string screen = Player.Do("wait 1", "show");
        Assert.DoesNotContain("Privacy Policy", screen);
        Assert.Contains("Silver: 900", screen);
        Assert.Matches(@"Room 2000: Chair \(", screen);

        // A save from before the level was kept in it: the level and its counter come from the old key.
        var old = GameData.instance.CreateSaveData().GetObject<Dictionary<byte, object>>();
        old.Remove(11);
        PlayerPrefs.SetString("PM3_Save", Convert.ToBase64String(old.GetBytes()));
        PlayerPrefs.SetInt("LEVEL", 7);
        Player.Start("loader", folder);
        Assert.Contains("[PlayButton] 8", Player.Do("wait 1", "show"));
        Assert.Equal(7, GameData.instance.GetCounterValue("LEVEL"));
    }

    /// <summary>
    /// Another device leaves a cloud copy; of it and the local copy the one played longer wins,
    /// and a winning local copy is sent back to the cloud.
    /// </summary>
    [Fact]
    public void OfLocalAndCloudCopiesTheLongerPlayedWins()
    {
        string folder = Player.Menu();
        Player.Do("pause", "resume");
        float localPlayTime = GameData.instance.totalPlayTime;
        Assert.True(localPlayTime > 0f);

        SaveInCloud(555, 5000f);
        Player.Start("loader", folder);
        Assert.Contains("Silver: 555", Player.Do("wait 1", "show"));
        Assert.InRange(GameData.instance.totalPlayTime, 5000f, 5002f);

        SaveInCloud(333, 0f);
        Player.Start("loader", folder);
        Assert.Contains("Silver: 1000", Player.Do("wait 1", "show"));
        Assert.InRange(GameData.instance.totalPlayTime, localPlayTime, localPlayTime + 2f);
        string cloud = File.ReadAllText(Path.Combine(folder, "Snapshots", "SaveGame_Debug.snapshot"));
        Assert.Contains("\"TotalPlayedTime\":" + (int)localPlayTime * 1000L, cloud);

        // The cloud lists its copy but cannot load it: the local copy is read.
        Player.Buy("InteriorsTab", 1);
        Player.Do("pause", "resume");
        File.Move(Path.Combine(folder, "Snapshots", "SaveGame_Debug.snapshot"), Path.Combine(folder, "Snapshots", "unreadable.snapshot"));
        Player.Start("loader", folder);
        Assert.Contains("Silver: 900", Player.Do("wait 1", "show"));
    }

    [Fact]
    public void ASaveThatDoesNotDecodeGivesWayToDefaultData()
    {
        string folder = Player.Menu();
        Player.Buy("InteriorsTab", 1);
        // A local copy that does not decode gives way to the cloud's.
        PlayerPrefs.SetString("PM3_Save", Convert.ToBase64String(new byte[] { 255, 1, 2, 3 }));
        Player.Start("loader", folder);
        Assert.Contains("Header: Read From Prefs", Player.Do("wait 1", "show"));
        Assert.Equal(900, GameData.instance.silverMoney);

        Directory.Delete(Path.Combine(folder, "Snapshots"), true);
        File.WriteAllBytes(Path.Combine(folder, "save.dat"), new byte[] { 255, 1, 2, 3 });
        Player.Start("loader", folder);
        Assert.Contains("Header: Error reading data", Player.Do("wait 1", "show"));
        Assert.True(GameData.instance.initialized);
        Assert.Equal(1000, GameData.instance.silverMoney);

        // The default data is saved on leaving, so the next start opens the menu.
        Player.Do("quit");
        Player.Start("loader", folder);
        Assert.Contains("Silver: 1000", Player.Do("wait 1", "show"));
    }

    /// <summary>The other device's save: the game's data with its money and play time.</summary>
    static void SaveInCloud(int silver, float playTime)
    {
        GameData data = GameData.instance;
        data.silverMoney = silver;
        data.totalPlayTime = playTime;
        Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot("SaveGame_Debug", "other device", null, data.CreateSaveData(), (long)(playTime * 1000));
        Player.Do("wait 0.1");
    }
}
