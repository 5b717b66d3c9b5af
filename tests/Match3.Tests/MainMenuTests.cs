/*
 * Drives the main menu through Player's typed commands and checks the printed screen: starting
 * values, the windows each button opens, the money shown after the menu is switched off and on,
 * the F8 restart prompt and the reward coins over a bought room object. Each test starts on a
 * fresh data folder through Player.Menu or Player.MenuAtLevel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The main menu's values and the windows its buttons open.</summary>
public class MainMenuTests
{
    [Fact]
    public void MenuShowsMoneyLivesAndStarsAndItsButtonsOpenTheirWindows()
    {
        Player.Menu();
        string screen = Player.Do("show");
        // A fresh save shows 1000 silver, no crystals and five lives, and the row is matched in
        // this order.
        Assert.Matches(@"Silver: 1000\s+Crystals: 0\s+\[PlusCrystalsButton\]\s+Lives: 5\s+\[PlusLivesButton\]\s+\[GlorymeterButton\]\s+Glorymeter: 0.00\s+Star1: 0.00\s+Star2: 0.00\s+Star3: 0.00", screen);
        Assert.Contains("[PlayButton] 1", screen);
        // These buttons stay hidden at level 0 and appear once MenuAtLevel(1) has raised the level
        // below.
        foreach (string levelOneButton in new[] { "RoomsButton", "AchievementsButton", "SettingsButton" })
        {
            Assert.DoesNotContain(levelOneButton, screen);
        }

        Assert.Contains("Header Text: Shop", Player.Do("click ShopButton", "show"));
        Assert.DoesNotContain("(window)", Player.Do("click Close", "show"));
        Assert.Contains("Header Text: Lives", Player.Do("click PlusLivesButton", "show"));
        Assert.Contains("Header Text: Glorymeter", Player.Do("click Close", "click GlorymeterButton", "show"));
        Assert.Contains("Message: Coming soon!", Player.Do("click Close", "click FriendsButton", "show"));
        screen = Player.Do("click Close", "click PlusCrystalsButton", "show");
        Assert.Matches(@"\[Pack1\]\s+Count: 10\s+Price: 0.99 USD", screen);
        Assert.Matches(@"\[Pack6\]\s+Count: 1500\s+Price: 99.99 USD", screen);
        Assert.DoesNotContain("Pack1", Player.Do("click Close", "show"));

        // The play button shows one more than the levels done: 1 on a fresh save, 2 here.
        Player.MenuAtLevel(1);
        screen = Player.Do("show");
        Assert.Contains("[PlayButton] 2", screen);
        Assert.Contains("Header Text: Settings", Player.Do("click SettingsButton", "show"));
        Assert.Contains("Header Text: Achievements", Player.Do("click Close", "click AchievementsButton", "show"));
        Assert.Matches(@"Title: Homes\s+\[Home#1\]", Player.Do("click Close", "click RoomsButton", "show"));
    }

    [Fact]
    public void AMenuDisabledAndEnabledAgainCountsTheMoneyAndShowsTheLaserForTheFirstPet()
    {
        Player.Menu();
        MainMenuController menu = MainMenuController.instance;
        GameData.instance.silverMoney += 50;
        // After a frame with the raised silverMoney, the menu is toggled, and after a second's
        // wait the re-enabled menu shows 1000 + 50 = 1050.
        Host.Frame();
        menu.enabled = false;
        menu.enabled = true;
        string screen = Player.Do("wait 1", "show");
        Assert.Contains("Silver: 1050", screen);
        Assert.DoesNotContain("LaserToggle", screen);
        // The laser toggle appears only once the first pet is bought, and it starts off.
        Assert.Contains("<LaserToggle: off>", Player.Buy("AnimalsTab", 1));
    }

    [Fact]
    public void F8AsksToStartAgainFromTheFirstLevelYesDoesNoKeeps()
    {
        Player.MenuAtLevel(1);
        Assert.Contains("Message: Start again from the first level?", Player.Do("key F8", "show"));
        Assert.Contains("[PlayButton] 2", Player.Do("click No", "show"));
        Assert.Contains("[PlayButton] 1", Player.Do("key F8", "click Yes", "show"));
        // Yes resets the saved level to 0, so the play button falls back to 1.
        Assert.Equal(0, GameData.instance.currentLevel);
    }

    [Fact]
    public void RewardedCoinsOverAnObjectOfTheRoomPayOnceAndNeverLessThanNothing()
    {
        Player.Menu();
        Player.Buy("InteriorsTab", 1);
        Transform chair = UnityEngine.Object.FindObjectsOfType<RoomItem>().Single().transform;
        RewardedCoins.Show(chair, 25);
        Assert.Contains("Amount: +25", Game.Show());
        // 1000, less the chair bought above, plus the 25 reward gives 925, so the chair cost 100.
        string shown = Player.Do("wait 2", "show");
        Assert.Contains("Silver: 925", shown);
        Assert.DoesNotContain("Amount:", shown);
        // A negative amount shows as +0 and leaves silver unchanged.
        RewardedCoins.Show(chair, -5);
        Assert.Contains("Amount: +0", Game.Show());
        Assert.Contains("Silver: 925", Player.Do("wait 2", "show"));
        // The MONEY counter holds only the 25 earned: the purchase and the -5 leave it alone.
        Assert.Equal(25, GameData.instance.GetCounterValue("MONEY"));
    }
}
