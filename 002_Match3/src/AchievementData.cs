using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's achievements, read from Resources "Achievements" (JSON of the public fields).
/// </summary>
public class AchievementData
{
    static AchievementData _instance;

    public List<Achievement> achievements = new List<Achievement>();

    public static AchievementData instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AchievementData();
                ((Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>("Achievements").text)).LoadInto(_instance);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Stages already reached whose pop-up was not shown yet.
    /// </summary>
    internal static List<NewAchievement> GetNewAchievements()
    {
        return GetStages((achievement, i) => achievement.IsStageCompleted(i) && !achievement.IsAchievementShown(i));
    }

    public static int GetCountNotReceivedBonuses()
    {
        return GetNotReceivedBonuses().Count;
    }

    /// <summary>
    /// Gives the crystals of every earned stage whose bonus was not received yet; returns their sum.
    /// </summary>
    public static int ReceiveBonuses()
    {
        int crystals = 0;
        foreach (NewAchievement earned in GetNotReceivedBonuses())
        {
            GameData.instance.GetAchievement(earned.achievement.id).receivedBonuses.Add(earned.stage);
            crystals += earned.achievement.stages[earned.stage].bonus;
        }

        if (crystals > 0)
        {
            // AddCrystals also saves and shows the crystals received window.
            GameData.instance.AddCrystals(crystals);
            SimpleEvents.Raise("OnBonusReceived", crystals);
        }

        return crystals;
    }

    /// <summary>
    /// Earned stages (pop-up shown) whose bonus was not received yet.
    /// </summary>
    static List<NewAchievement> GetNotReceivedBonuses()
    {
        return GetStages((achievement, i) => achievement.IsAchievementShown(i) && !achievement.IsBonusReceived(i));
    }

    static List<NewAchievement> GetStages(Func<Achievement, int, bool> match)
    {
        var result = new List<NewAchievement>();
        foreach (Achievement achievement in instance.achievements)
        {
            for (int i = 0; i < achievement.stages.Count; i++)
            {
                if (match(achievement, i))
                {
                    result.Add(new NewAchievement() { achievement = achievement, stage = i });
                }
            }
        }

        return result;
    }
}
