/*
 * Drives the game through Player's scripted commands (click, wait, show, pause, resume, quit) and
 * checks both the returned screen text and singleton state in GameData, AudioManager,
 * LocalizationManager and the notification manager. Player.Menu and Player.MenuAtLevel set up a
 * running game and return a folder. Player.Start("loader", folder) later restarts from that
 * folder, so the tests can check what survives a restart. The tests cover crystal purchases,
 * achievement stages, settings, rewarded ads and reminder scheduling.
 */
using System;
using System.Linq;
using I2.Loc;
using SA.Common.Pattern;
using Xunit;

/// <summary>Crystals, achievements, settings, rewarded ads and reminders.</summary>
public class ServicesTests
{
    [Fact]
    public void ACrystalPurchaseAnswersUnpaidAndGrantsNothing()
    {
        // With the store not yet paying, the first purchase shows a failure message, and both the
        // shown crystals and GameData.goldMoney stay at 0.
        Player.Menu();
        string screen = Player.Do("click PlusCrystalsButton", "click Pack2", "wait 1", "show");
        Assert.Contains("Product Purchase Failed", screen);
        Assert.Contains("Crystals: 0", screen);
        Assert.Equal(0, GameData.instance.goldMoney);

        // Only the test's own call makes the store pay: then the pack's crystals arrive.
        AndroidInAppPurchaseManager.SetPaidForTests(true);
        // Close dismisses the failure message before the retry, and the longer wait lets the paid
        // pack's 55 crystals land, shown both as the total and as the "+55" gain.
        screen = Player.Do("click Close", "click PlusCrystalsButton", "click Pack2", "wait 2", "show");
        Assert.Contains("Crystals: 55", screen);
        Assert.Contains("Count: +55", screen);
    }

    [Fact]
    public void AStageReachedShowsItsPopUpOnceAndCountsAnUnreceivedBonus()
    {
        // Buying the first animal reaches stage 1 of the Pet lover achievement, which shows a
        // popup with its +5 bonus.
        string folder = Player.MenuAtLevel(1);
        string screen = Player.Do("click ShopButton", "click AnimalsTab", "click ShopItem#1", "click Buy", "show");
        Assert.Matches(@"Name: Pet lover 1\s+Bonus: \+5", screen);
        // Four seconds later the popup has gone, but the achievements button carries a count of 1
        // for the bonus not yet received.
        screen = Player.Do("wait 4", "show");
        Assert.DoesNotContain("Pet lover", screen);
        Assert.Matches(@"\[AchievementsButton\]\s+Count: 1", screen);

        // Restarting from the same folder must not show the popup again, yet the unreceived count
        // is read back.
        Player.Start("loader", folder);
        screen = Player.Do("wait 1", "show");
        Assert.DoesNotContain("Pet lover", screen);
        Assert.Matches(@"\[AchievementsButton\]\s+Count: 1", screen);

        screen = Player.Do("click AchievementsButton", "show");
        Assert.Contains("Pet lover 1/3: 1/3", screen);
        // Receiving the stage adds its 5 crystals and clears the button's count.
        screen = Player.Do("click ReceiveButton", "wait 1", "show");
        Assert.Contains("Crystals: 5", screen);
        Assert.Contains("[ReceiveButton] * Receive", screen);
        Assert.DoesNotContain("Count: 1", screen);
    }

    [Fact]
    public void MusicAndSoundToggleAndTheLanguageSwitches()
    {
        string folder = Player.MenuAtLevel(1);
        string screen = Player.Do("click SettingsButton", "click MusicButton", "show");
        // The regex fixes the button order (Music, Sound, Language) and checks that only Music
        // carries the off marker after one click.
        Assert.Matches(@"\[MusicButton\]\s+Off: off\s+\[SoundButton\]\s+\[LanguageButton\]", screen);
        Assert.Equal(0f, AudioManager.instance.musicVolume);
        // A second click on Music turns it back on at volume 1, while Sound turns off at volume 0.
        screen = Player.Do("click SoundButton", "click MusicButton", "show");
        Assert.Matches(@"\[MusicButton\]\s+\[SoundButton\]\s+Off: off", screen);
        Assert.Equal(1f, AudioManager.instance.musicVolume);
        Assert.Equal(0f, AudioManager.instance.soundVolume);

        // The header switches to Russian at once, without a restart.
        Assert.Contains("Header Text: Настройки", Player.Do("click LanguageButton", "show"));
        // Quitting before the restart saves the settings, which the next start reads back into the
        // language, the sound volume and the shop header.
        Player.Do("click Close", "quit");
        Player.Start("loader", folder);
        Assert.Equal("Russian", LocalizationManager.CurrentLanguage);
        Assert.Equal(0f, AudioManager.instance.soundVolume);
        Assert.Contains("Header Text: Магазин", Player.Do("wait 1", "click ShopButton", "show"));
    }

    [Fact]
    public void ARewardedAdGrantsItsCrystals()
    {
        // After Watch, the 5 crystals are granted, the free-crystals button disappears and the
        // shown-ads counter reaches 1.
        Player.MenuAtLevel(2);
        string screen = Player.Do("click GetFreeCrystalsButton", "show");
        Assert.Contains("Message: Watch an ad to get free crystals?", screen);
        screen = Player.Do("click Watch", "wait 1", "show");
        Assert.Contains("Crystals: 5", screen);
        Assert.Contains("Count: +5", screen);
        Assert.DoesNotContain("GetFreeCrystalsButton", screen);
        Assert.Equal(1, GameData.instance.shownRewardedAdsCount);

        // The crystals dialog offers an ad once one is ready; watched to the end, it gives 5 more.
        screen = Player.Do("click PlusCrystalsButton", "click WatchAd", "wait 1", "show");
        // The total is 5 from the first ad plus 5 from this one.
        Assert.Contains("Crystals: 10", screen);
    }

    [Fact]
    public void PausingSchedulesTheRemindersAndResumingCancelsThem()
    {
        // Owning a pet and missing one life give the pause something to remind about: full lives,
        // pets, new levels and hunger, in that order.
        Player.Menu();
        Player.Do("click ShopButton", "click AnimalsTab", "click ShopItem#1", "click Buy");
        GameData.instance.DecrementLife();
        Player.Do("pause");
        var scheduled = Singleton<AndroidNotificationManager>.Instance.Scheduled;
        Assert.Equal(new[] { "Your lives are full again! Come back and play.", "Your pets miss you! Come and play.", "New levels are waiting for you!", "Your pets are hungry. Time to feed them!" },
            scheduled.Select(n => n.message));
        // The lives reminder is checked against a range of 1790 to 1800 seconds rather than an
        // exact value.
        Assert.InRange(scheduled[0].seconds, 1790, 1800);
        Assert.Equal(new[] { 84600, 171000 }, scheduled.Skip(1).Take(2).Select(n => n.seconds));
        Assert.InRange(scheduled[3].seconds, 1, 60);
        Player.Do("resume");
        // The check reuses the collection taken before the resume, so the test expects the
        // cancellation to empty that same collection.
        Assert.Empty(scheduled);
    }
}
