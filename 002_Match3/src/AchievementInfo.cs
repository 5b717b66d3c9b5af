using System;
using System.Collections.Generic;

/// <summary>
/// The player's progress on one achievement: the stages whose pop-up was shown and the stages
/// whose bonus was received. Saved as a Dictionary&lt;byte, object&gt; in GameData's save.
/// </summary>
public class AchievementInfo
{
    const byte IdKey = 0;
    const byte CompletedStagesKey = 1;
    const byte ReceivedBonusesKey = 2;

    public string achievementId;
    public List<int> completedStages = new List<int>();
    public List<int> receivedBonuses = new List<int>();

    public object Serialize()
    {
        var data = new Dictionary<byte, object>();
        data[IdKey] = achievementId;
        data[CompletedStagesKey] = completedStages.ConvertAll(s => (object)s);
        data[ReceivedBonusesKey] = receivedBonuses.ConvertAll(s => (object)s);
        return data;
    }

    public void ReadData(object data)
    {
        var d = (Dictionary<byte, object>)data;
        achievementId = (string)d[IdKey];
        completedStages = ((List<object>)d[CompletedStagesKey]).ConvertAll(s => Convert.ToInt32(s));
        receivedBonuses = ((List<object>)d[ReceivedBonusesKey]).ConvertAll(s => Convert.ToInt32(s));
    }
}
