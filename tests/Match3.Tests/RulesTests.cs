/*
 * Checks GameData's rules directly: the life count and its half-hour refill clock, stars from room
 * glory, counter stages and their sync to Google Play achievements, bonus costs, counts and unlock
 * levels, and the bonus for a won level. Internal methods are reached through Rule by reflection,
 * and several tests restart the game on the same folder to see what was saved.
 */
using System;
using System.Linq;
using System.Reflection;
using SA.Common.Pattern;
using Xunit;

/// <summary>The rules that play rests on: lives, stars and glory, counters, bonuses.</summary>
public class RulesTests
{
    /// <summary>A rule of GameData's own, some of them internal to the game.</summary>
    static object Rule(string name, params object[] args)
    {
        // GetMethod finds an instance method by name whether public or not, and Invoke returns the
        // result boxed, so the tests compare it with object arrays or the boxed int.
        return typeof(GameData).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(GameData.instance, args);
    }

    [Fact]
    public void ALostLevelTakesALifeThatComesBackInHalfAnHour()
    {
        string folder = Player.Menu();
        GameData.instance.DecrementLife();
        GameData.instance.DecrementLife();
        GameData.instance.Save();
        Player.Start("loader", folder);
        // Start resets the game's static fields, so the instance is read only after it.
        GameData data = GameData.instance;
        // Two lives were taken from five and saved; the countdown starts just under 30 minutes.
        Assert.Matches(@"Lives: 3\s+NextLife: 29:5\d", Player.Do("wait 1", "show"));

        // A quarter of an hour later one life is still on its way, in under 15 minutes.
        data.fullLifeTime = data.fullLifeTime.AddMinutes(-15);
        Assert.Matches(@"Lives: 3\s+NextLife: 14:5\d", Player.Do("wait 0.1", "show"));
        data.fullLifeTime = data.fullLifeTime.AddMinutes(-15);
        // Pushing fullLifeTime a further 15 minutes back lets one life arrive, and the clock
        // restarts at just under 30 minutes for the next.
        Assert.Matches(@"Lives: 4\s+NextLife: 29:5\d", Player.Do("wait 0.1", "show"));
        data.IncrementLife();
        // At five lives no NextLife countdown is shown.
        Assert.Matches(@"Lives: 5\s+\[PlusLivesButton\]", Player.Do("wait 0.1", "show"));

        // Losses far apart: the clock starts again from now, not from an old full-life time.
        data.fullLifeTime = DateTime.UtcNow.AddDays(-1);
        data.DecrementLife();
        // With a day-old fullLifeTime, one loss still gives 5 - 1 = 4 lives and no more.
        Assert.Equal(4, data.GetLifesCount());
        for (int i = 0; i < 4; i++)
        {
            data.DecrementLife();
        }
        Assert.Equal(0, data.GetLifesCount());
        // At zero lives the play button opens a window instead of the level.
        Assert.Contains("Header Text: No lives left", Player.Do("click PlayButton", "show"));
        data.IncrementLife(true);
        // With true, one call takes the count from 0 straight to 5.
        Assert.Equal(5, data.GetLifesCount());
    }

    [Fact]
    public void StarsComeWithTheGloryOfTheRoomsFurniture()
    {
        Player.MenuAtLevel(3, 40000);
        ApartmentInfo room = GameData.instance.GetCurrentRoom();
        int sofas = 0;
        // Each sofa adds 120 glory, and the rows sit on either side of each star: 12 sofas (0.32)
        // give none and 13 (0.35) one, 25 (0.67) two, 37 (0.99) still two and only 38, shown as
        // 1.00, the third.
        foreach (var (count, glorymeter, stars) in new[] { (12, "0.32", 0), (13, "0.35", 1), (25, "0.67", 2), (37, "0.99", 2), (38, "1.00", 3) })
        {
            for (; sofas < count; sofas++)
            {
                Player.Buy("InteriorsTab", 4);
            }
            Assert.Equal(sofas * 120, GameData.instance.GetCurrentGlory(room));
            Assert.Contains("Glorymeter: " + glorymeter, Player.Do("show"));
            Assert.Equal(stars, GameData.instance.GetStarsCount());
            Assert.Contains("Stars: " + stars + "/3", Player.Do("click RoomsButton", "show"));
            Player.Do("click CloseHomes");
        }

        // A fifth of the cost, rounded up to a multiple of 5.
        Assert.Equal(new[] { 0, 5, 20, 25, 120 }, new[] { 0, 1, 100, 110, 600 }.Select(PetsM3.ItemsManager.CalcGlory));
    }

    [Fact]
    public void ACounterReportsEachStageItPassesOnceAndGooglePlayFollows()
    {
        string folder = Player.MenuAtLevel(1);
        // 12000 money passes the first two stages at once, and each one's popup is shown in turn,
        // several seconds apart.
        GameData.instance.IncrementCounter("MONEY", 12000);
        Assert.Matches(@"Name: Rich cat 1\s+Bonus: \+5", Player.Do("wait 0.1", "show"));
        Assert.Matches(@"Name: Rich cat 2\s+Bonus: \+10", Player.Do("wait 3.5", "show"));
        string screen = Player.Do("wait 3", "show");
        Assert.DoesNotContain("Rich cat", screen);
        Assert.Matches(@"\[AchievementsButton\]\s+Count: 2", screen);
        var google = Singleton<GooglePlayManager>.Instance.Achievements.ToDictionary(a => a.Name);
        Assert.Equal(GPAchievementState.STATE_UNLOCKED, google["achievement_money_1"].State);
        Assert.Equal(GPAchievementState.STATE_UNLOCKED, google["achievement_money_2"].State);
        // The third stage is incremental: its 24 steps fit 12000 of 50000 as a percentage.
        Assert.Equal(24, google["achievement_money_3"].CurrentSteps);

        Assert.Contains("Rich cat 2/3: 12000/50000", Player.Do("click AchievementsButton", "show"));
        // One Receive collects both rewards, 5 + 10 = 15 crystals.
        Assert.Contains("Crystals: 15", Player.Do("click ReceiveButton", "wait 1", "show"));

        // On a new device Google Play knows nothing yet: the start brings it up to date.
        System.IO.File.Delete(System.IO.Path.Combine(folder, "GooglePlayAchievements.json"));
        // Without the saved achievements file, the start pushes the stages already passed to
        // Google Play without showing their popups again.
        Player.Start("loader", folder);
        screen = Player.Do("wait 3", "show");
        Assert.DoesNotContain("Rich cat", screen);
        google = Singleton<GooglePlayManager>.Instance.Achievements.ToDictionary(a => a.Name);
        Assert.Equal(GPAchievementState.STATE_UNLOCKED, google["achievement_money_2"].State);
        Assert.Equal(24, google["achievement_money_3"].CurrentSteps);
    }

    [Fact]
    public void BonusesCostCrystalsOpenByLevelAndStartWithTwo()
    {
        Player.Menu();
        var types = new[] { LevelBonusType.Bombs, LevelBonusType.SuperBonus, LevelBonusType.SuperBonusAndDynamytes, LevelBonusType.Hammer };
        Assert.Equal(new object[] { 11, 15, 19, 12 }, types.Select(t => Rule("GetBonusCost", t)));
        Assert.Equal(new object[] { false, false, false, true }, types.Select(t => Rule("IsBonusActive", t)));
        foreach (int level in new[] { 5, 10, 15 })
        {
            GameData.instance.currentLevel = level;
            // At level 0 only the hammer is open; each further 5 levels open one more bonus, so
            // levels 5, 10 and 15 open 2, 3 and 4.
            Assert.Equal(level / 5 + 1, types.Count(t => (bool)Rule("IsBonusActive", t)));
        }

        Assert.Equal(2, Rule("GetBonusCount", LevelBonusType.Bombs));
        for (int i = 0; i < 3; i++)
        {
            Rule("DecrementBonus", LevelBonusType.Bombs);
        }
        // Three decrements from two stop at zero, not below.
        Assert.Equal(0, Rule("GetBonusCount", LevelBonusType.Bombs));
        Rule("IncrementBonus", LevelBonusType.Bombs, 11, 2);
        Rule("IncrementBonus", LevelBonusType.Hammer, 12, 2);
        // The third argument is the number added: bombs go 0 to 2 and hammers 2 to 4.
        Assert.Equal(2, Rule("GetBonusCount", LevelBonusType.Bombs));
        Assert.Equal(4, Rule("GetBonusCount", LevelBonusType.Hammer));
    }

    [Fact]
    public void AWonLevelsBonusGrowsWithTheLevelInStepsOfFive()
    {
        Player.Menu();
        // Select is lazy, so each level is set and its bonus read in turn only when Assert.Equal
        // walks the sequence.
        var bonuses = new[] { 0, 10, 19, 20, 80 }.Select(level =>
        {
            GameData.instance.currentLevel = level;
            return Rule("GetBonusForCurrentLevel");
        });
        // Levels 20 and 80 both give 300, so the bonus stops growing at 300.
        Assert.Equal(new object[] { 130, 215, 290, 300, 300 }, bonuses);
    }
}
