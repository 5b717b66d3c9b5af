// Stand-in for the Android native plugin's Google Play achievements (GooglePlayManager, GPAchievement):
// the achievements come from the game's settings file Resources/GooglePlayAchievements.json, and the
// player's progress is kept in GooglePlayAchievements.json under the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using SA.Common.Pattern;
using UnityEngine;

public enum GPAchievementType
{
    TYPE_STANDARD,
    TYPE_INCREMENTAL
}

public enum GPAchievementState
{
    STATE_UNLOCKED,
    STATE_REVEALED,
    STATE_HIDDEN
}

public class GooglePlayResult
{
    public bool IsSucceeded
    {
        get { return Response == 0; }
    }

    public int Response { get; private set; }
    public string Message { get; private set; }

    internal GooglePlayResult(int response, string message)
    {
        Response = response;
        Message = message;
    }
}

public class GPAchievement
{
    public string Id { get; internal set; }
    public string Name { get; internal set; }
    public GPAchievementType Type { get; internal set; }
    public GPAchievementState State { get; internal set; }
    public int CurrentSteps { get; internal set; }
    public int TotalSteps { get; internal set; }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    public static event Action<GooglePlayResult> ActionAchievementsLoaded = delegate { };

    List<GPAchievement> achievements;

    public List<GPAchievement> Achievements
    {
        get
        {
            if (achievements == null)
                ReadAchievements();
            return achievements;
        }
    }

    public GooglePlayerTemplate player { get; internal set; }

    static string ProgressPath
    {
        get { return Path.Combine(Application.persistentDataPath, "GooglePlayAchievements.json"); }
    }

    public void LoadAchievements()
    {
        ReadAchievements();
        Later(() => ActionAchievementsLoaded(new GooglePlayResult(0, "Achievements loaded: " + achievements.Count)));
    }

    public void IncrementAchievementById(string achievementId, int numsteps)
    {
        Change(achievementId, a =>
        {
            // Any achievement type takes steps here, while Google Play accepts increments only for
            // incremental achievements.
            a.CurrentSteps = Math.Min(a.TotalSteps, a.CurrentSteps + numsteps);
            if (a.CurrentSteps >= a.TotalSteps)
                a.State = GPAchievementState.STATE_UNLOCKED;
        });
    }

    public void UnlockAchievementById(string achievementId)
    {
        Change(achievementId, a =>
        {
            a.State = GPAchievementState.STATE_UNLOCKED;
            a.CurrentSteps = a.TotalSteps;
        });
    }

    public void RevealAchievementById(string achievementId)
    {
        Change(achievementId, a =>
        {
            if (a.State == GPAchievementState.STATE_HIDDEN)
                a.State = GPAchievementState.STATE_REVEALED;
        });
    }

    /// <summary>
    /// The service ends with its object (Host.Reset); the listeners of that run go with it.
    /// </summary>
    void OnDestroy()
    {
        ActionAchievementsLoaded = delegate { };
    }

    void Change(string achievementId, Action<GPAchievement> change)
    {
        GPAchievement achievement = Achievements.Find(a => a.Id == achievementId);
        if (achievement == null)
        {
            Debug.LogError("Google Play: unknown achievement " + achievementId);
            return;
        }
        change(achievement);
        var progress = new Dictionary<string, int[]>();
        foreach (GPAchievement a in achievements)
            progress[a.Id] = new[] { a.CurrentSteps, (int)a.State };
        // Progress goes to a local file on every change, while Google Play keeps it per player on
        // its servers.
        File.WriteAllText(ProgressPath, JsonSerializer.Serialize(progress));
    }

    /// <summary>
    /// Settings: a list of { "id", "name", "type": "standard"|"incremental", "totalSteps",
    /// "state": "hidden"|"revealed"|"unlocked" }; the saved progress overrides steps and state.
    /// </summary>
    void ReadAchievements()
    {
        var progress = File.Exists(ProgressPath)
            ? JsonSerializer.Deserialize<Dictionary<string, int[]>>(File.ReadAllText(ProgressPath))
            : new Dictionary<string, int[]>();
        achievements = new List<GPAchievement>();
        TextAsset settings = Resources.Load<TextAsset>("GooglePlayAchievements");
        using (JsonDocument doc = JsonDocument.Parse(settings.text))
        {
            foreach (JsonElement e in doc.RootElement.EnumerateArray())
            {
                var a = new GPAchievement
                {
                    Id = e.GetProperty("id").GetString(),
                    Name = e.GetProperty("name").GetString(),
                    Type = Parse<GPAchievementType>("TYPE_", e.GetProperty("type").GetString()),
                    State = Parse<GPAchievementState>("STATE_", e.GetProperty("state").GetString()),
                    TotalSteps = e.GetProperty("totalSteps").GetInt32()
                };
                int[] saved;
                if (progress.TryGetValue(a.Id, out saved))
                {
                    a.CurrentSteps = saved[0];
                    a.State = (GPAchievementState)saved[1];
                }
                achievements.Add(a);
            }
        }
    }

    static T Parse<T>(string prefix, string value) where T : struct
    {
        return Enum.Parse<T>(prefix + value.ToUpperInvariant());
    }
}
