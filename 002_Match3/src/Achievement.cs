using System;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// An achievement on one GameData counter: each stage is reached when the counter gets to its
/// count and gives its bonus in crystals.
/// </summary>
[Serializable]
public class Achievement
{
    [Serializable]
    public class Stage
    {
        public int count;
        public int bonus;
    }

    public string id;
    public string counter;
    public List<Stage> stages = new List<Stage>();

    public bool IsStageCompleted(int stage)
    {
        return GameData.instance.GetCounterValue(counter) >= stages[stage].count;
    }

    /// <summary>
    /// True once the stage's pop-up was shown: the stage counts as earned from then on.
    /// </summary>
    public bool IsAchievementShown(int stage)
    {
        return GameData.instance.GetAchievement(id).completedStages.Contains(stage);
    }

    public bool IsBonusReceived(int stage)
    {
        return GameData.instance.GetAchievement(id).receivedBonuses.Contains(stage);
    }

    public void OnAchievementShown(int stage)
    {
        AchievementInfo info = GameData.instance.GetAchievement(id);
        if (!info.completedStages.Contains(stage))
        {
            info.completedStages.Add(stage);
            GameData.instance.Save();
        }

        SimpleEvents.Raise("OnNewAchievementShown", this);
    }

    /// <summary>
    /// The id of the stage, which is also the name of its Google Play achievement.
    /// </summary>
    public string GetLocalAchievementID(int stage)
    {
        return "achievement_" + id + "_" + (stage + 1);
    }

    public string GetName()
    {
        string name = ScriptLocalization.Get("Achievements/[" + id + "]");
        return string.IsNullOrEmpty(name) ? id : name;
    }
}
