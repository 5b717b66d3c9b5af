/*
 * Keeps the player's persistent state (money, level, rooms, placed items, counters, achievement
 * progress, life and feeding timers) in a lazily created singleton component that survives scene
 * loads. Start waits for sign-in, loads the static JSON catalogs, then picks save bytes from a
 * Google Play snapshot, PlayerPrefs or a disk file, falling back to defaults, decodes them through
 * ReadData, sets initialized and raises OnLoad. Saving runs the other way: CreateSaveData packs
 * the fields into a byte-keyed dictionary, which is written to PlayerPrefs, to disk and, when
 * connected, to a snapshot. Counters are the hub for achievements: IncrementCounter calls
 * OnCounterChanged, which reports progress to Google Play and queues popups that Update shows one
 * at a time. Counter changes made before initialized is true are not reported, and Save refuses to
 * run then.
 */
using MyExtensions;
using PetsM3;
using PetsM3.Attitudes;
using PetsM3.Data;
using PetsM3.Event;
using PetsM3.PetStates;
using PetsM3.UI;
using SA.Common.Pattern;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using BinarySerialization;
using I2.Loc;
using SerializationExtentions;


public class GameData : MonoBehaviour
{
    /// <summary>
    /// Maps a counter name to the achievement driven by it; built lazily by Init, where the first
    /// achievement listing a counter wins and later ones with the same counter are only logged.
    /// </summary>
    System.Collections.Generic.Dictionary<string, Achievement> countersToAchievements;
    public System.Collections.Generic.List<AchievementInfo> achievementsInfo = new System.Collections.Generic.List<AchievementInfo>();
    /// <summary>
    /// Pending popups, filled by OnCounterChanged and once by the first initialized Update;
    /// ShowAchievementCo removes one entry per run.
    /// </summary>
    private System.Collections.Generic.Queue<NewAchievement> newAchievementsQueue = new System.Collections.Generic.Queue<NewAchievement>();
    /// <summary>
    /// Non-null while a popup coroutine runs, so Update never starts a second one; the coroutine
    /// clears it itself when done.
    /// </summary>
    UnityEngine.Coroutine showAchievementCo;
    /// <summary>
    /// Non-null while SyncAchievementsCo runs, so OnAchievementsLoaded does not start it twice.
    /// </summary>
    UnityEngine.Coroutine syncAchievementsCo;
    /// <summary>
    /// Set on the first successful achievements load; until then ReportCounterValueToGooglePlay
    /// stops after the ID lookup.
    /// </summary>
    bool googlePlayAchievementsLoaded;
    /// <summary>
    /// Built once in Awake from GooglePlayManager.Achievements: the achievement Name serves as the
    /// local ID and maps to its Id, and the reverse map goes from Id back to Name.
    /// </summary>
    System.Collections.Generic.Dictionary<string, string> localAchievementsIDsToReal;
    System.Collections.Generic.Dictionary<string, string> realAchievementsIDsToLocal;
    static GameData _instance;
    /// <summary>
    /// Creates a GameObject with this component on first access and marks it DontDestroyOnLoad;
    /// Unity's overloaded null check means a destroyed instance is also replaced by a new one.
    /// </summary>
    public static GameData instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("GameData").AddComponent<GameData>();
                DontDestroyOnLoad(_instance);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Becomes true only in Start after Load finishes; Update, OnCounterChanged, Save and
    /// SyncAchievementsCo all check it.
    /// </summary>
    public bool initialized
    {
        get;
        private set;
    }
    /// <summary>
    /// Lets the first initialized Update pull the stored new achievements from AchievementData once
    /// and then turns off.
    /// </summary>
    bool needInitNewAchievements = true;
    bool loadDefaultData;

    /// <summary>
    /// Stays -1 until a load; ReadData turns a missing value into 0 and InitDefaultData sets the
    /// default apartment's id. GetCurrentRoom repairs an id that matches no apartment.
    /// </summary>
    public int currentRoomId = -1;

    /// <summary>
    /// PlayerPrefs key holding the Base64 form of the last save bytes.
    /// </summary>
    const string PPSaveKey = "PM3_Save";

    public int saveIndex;
    public int silverMoney;
    public int goldMoney;
    public float totalPlayTime;
    /// <summary>
    /// -1 marks that no rewarded ad has been recorded; ReadData restores the same -1 when the key
    /// is missing.
    /// </summary>
    public long lastTimeRewardedAdsShown = -1L;

    /// <summary>
    /// Raised once at the end of Start, after initialized is set and the save has been read.
    /// </summary>
    public System.Action<GameData> OnLoad;

    /// <summary>
    /// Byte keys of the save dictionary, shared by CreateSaveData and ReadData; changing a value
    /// makes existing saves lose that field, and a new field needs a byte not already taken.
    /// </summary>
    const byte SaveIndexKey = 0;
    const byte SilverMoneyKey = 1;
    const byte GoldMoneyKey = 2;
    const byte CurrentRoomIdKey = 3;
    const byte TotalPlayTimeKey = 4;
    const byte NextFeedingTimeKey = 6;
    const byte FullLifeTimeKey = 7;
    const byte ShownRewardedAdsCountKey = 8;
    const byte LastTimeRewardedAdsShownKey = 9;
    const byte LevelIndexKey = 11;

    /// <summary>
    /// Keys for the collection entries: lists of serialized objects for apartments, items and
    /// achievements, and the counters dictionary as it is.
    /// </summary>
    const byte ApartmentsKey = 100;
    const byte ItemsKey = 101;
    const byte CountersKey = 102;
    const byte AchievementsKey = 103;

    /// <summary>
    /// Static catalog from the JSON resources, replaced by Load; the item catalog holds both items
    /// and pets.
    /// </summary>
    public System.Collections.Generic.List<ApartmentData> apartmentsData = new System.Collections.Generic.List<ApartmentData>();
    public System.Collections.Generic.List<ApartmentItemData> apartmentsItemsData = new System.Collections.Generic.List<ApartmentItemData>();
    /// <summary>
    /// Player state written to the save: apartments the player has, and placed or stored items.
    /// </summary>
    public System.Collections.Generic.List<ApartmentInfo> apartmentsInfo = new System.Collections.Generic.List<ApartmentInfo>();
    public System.Collections.Generic.List<ApartmentItemInfo> apartmentItems = new System.Collections.Generic.List<ApartmentItemInfo>();

    /// <summary>
    /// Values are expected to be boxed ints; a value of another type is logged and read as 0 by
    /// GetCounterValue, and IncrementCounter leaves it unchanged.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, object> counters = new System.Collections.Generic.Dictionary<string, object>();

    /// <summary>
    /// Set by the saved-games callbacks; Load polls the first two for non-null to wait for a reply.
    /// </summary>
    GooglePlayResult _loadSavedGamesResult;
    GP_SpanshotLoadResult _loadedGame;
    GP_SpanshotLoadResult _gameSaveResult;

    // counter names
    internal const string COUNTER_CRYSTALS = "CRYSTALS";
    internal const string COUNTER_CRYSTALS_SPENT = "CRYSTALS_SPENT";
    internal const string COUNTER_MONEY = "MONEY";
    internal const string COUNTER_MONEY_SPENT = "MONEY_SPENT";
    internal const string COUNTER_LEVEL = "LEVEL";
    internal const string COUNTER_DIFFERENET_PETS = "DIFFERENET_PETS";
    internal const string COUNTER_ROOM_UNLOCKED = "ROOM_UNLOCKED";
    /// <summary>
    /// Per-bonus stock counters, seeded with 2 on first use by GetBonusCount and IncrementBonus.
    /// </summary>
    internal const string COUNTER_BONUS0 = "B0";
    internal const string COUNTER_BONUS1 = "B1";
    internal const string COUNTER_BONUS2 = "B2";
    internal const string COUNTER_BONUS_HUMMER = "BH";

    public int currentLevel;
    internal const int MAX_LEVEL = 104;

    public int shownRewardedAdsCount;

    /// <summary>
    /// Moment when all five lives are full again; each missing life sits 30 minutes ahead of now,
    /// and GetLifesCount derives the count from the remaining time.
    /// </summary>
    public System.DateTime fullLifeTime;
    /// <summary>
    /// Next moment feeding is due; IsTimeToFeed compares it with UTC now and UpdateFeedingTime
    /// moves it.
    /// </summary>
    public System.DateTime nextFeedingTime;

    /// <summary>
    /// Feeding interval bounds in minutes, used as a float range by UpdateFeedingTime.
    /// </summary>
    internal const int MinFeedingInterval = 1;
    internal const int MaxFeedingInterval = 2;
    /// <summary>
    /// Snapshot name used for writing and for loading; Load only reads the cloud when a snapshot
    /// with this title is listed.
    /// </summary>
    private const string AndroidSaveKey = "SaveGame_Debug";

    /// <summary>
    /// Runs once because of the null check, so the maps reflect GooglePlayManager.Achievements as
    /// it is at Awake; a repeated Name or Id overwrites the earlier entry.
    /// </summary>
    void GameDataAchievementsOnAwake()
    {
        if (localAchievementsIDsToReal == null)
        {
            localAchievementsIDsToReal = new System.Collections.Generic.Dictionary<string, string>();
            realAchievementsIDsToLocal = new System.Collections.Generic.Dictionary<string, string>();
            foreach (GPAchievement ach in Singleton<GooglePlayManager>.Instance.Achievements)
            {
                localAchievementsIDsToReal[ach.Name] = ach.Id;
                realAchievementsIDsToLocal[ach.Id] = ach.Name;
            }
        }
    }

    /// <summary>
    /// Only sets the PlayerPrefs flag for each known Google Play ID and does not contact Google
    /// Play; the flag is consumed the next time GetGPAchievementStepsToIncrement runs for that ID.
    /// </summary>
    public void ResetAllGPAchievements()
    {
        foreach (var realID in realAchievementsIDsToLocal.Keys)
        {
            ResetGPAchievement(realID, true);
        }
    }

    /// <summary>
    /// A stored 1 under "AchievementIDToReset_" plus the ID means a reset is pending; a missing key
    /// reads as 0.
    /// </summary>
    private bool IsNeededResetGPAchievement(string id)
    {
        return PlayerPrefs.GetInt("AchievementIDToReset_" + id, 0) != 0;
    }
    private void ResetGPAchievement(string id, bool needReset)
    {
        PlayerPrefs.SetInt("AchievementIDToReset_" + id, needReset ? 1 : 0);
    }

    /// <summary>
    /// Rebuilds the counter-to-achievement map from AchievementData; a counter claimed twice keeps
    /// the first achievement, so the second never reacts to counter changes.
    /// </summary>
    void Init()
    {
        countersToAchievements = new System.Collections.Generic.Dictionary<string, Achievement>();
        foreach (var ach in AchievementData.instance.achievements)
        {
            if (countersToAchievements.ContainsKey(ach.counter))
            {
                Debug.Log("Counter: " + ach.counter + " is already used by Achievement: " + ach.id);
                continue;
            }

            countersToAchievements[ach.counter] = ach;
        }
    }

    /// <summary>
    /// Linear search by id; when none matches, a new record is created and appended, so the result
    /// is never null and achievementsInfo, which is saved, grows with each unknown id asked for.
    /// </summary>
    internal AchievementInfo GetAchievement(string achievementId)
    {
        for (int i = 0; i < achievementsInfo.Count; i++)
        {
            if (achievementId == achievementsInfo[i].achievementId)
            {
                return achievementsInfo[i];
            }
        }

        // new achievement
        var ach = new AchievementInfo();
        ach.achievementId = achievementId;
        achievementsInfo.Add(ach);

        return ach;
    }
    /// <summary>
    /// Only the first successful load starts the sync; later successes do nothing more. A failure
    /// is logged and leaves the flag false, so a later success still starts the sync.
    /// </summary>
    void OnAchievementsLoaded(GooglePlayResult result)
    {
        Debug.Log("Achievements loaded. IsSucceeded: " + result.IsSucceeded);

        if (result.IsSucceeded)
        {
            if (!googlePlayAchievementsLoaded)
            {
                googlePlayAchievementsLoaded = true;

                if (syncAchievementsCo == null)
                {
                    syncAchievementsCo = StartCoroutine(SyncAchievementsCo());
                }
            }
        }
        else
        {
            Debug.Log("Response: " + result.Response + " Message: " + result.Message);
        }
    }

    /// <summary>
    /// Walks the stages in order: completed stages that are still unrecorded and not queued are
    /// reported and queued, and the first incomplete stage is reported before the loop stops.
    /// Example: stage 0 recorded, stage 1 completed but unrecorded, stage 2 incomplete gives a
    /// report and popup for 1, then a report for 2.
    /// </summary>
    void OnCounterChanged(string counter, int newValue, int deltaValue)
    {
        if (!initialized)
        {
            return;
        }
        // Builds the map lazily on the first counter change after loading.
        if (countersToAchievements == null)
        {
            Init();
        }
        if (countersToAchievements.ContainsKey(counter))
        {
            var achievement = countersToAchievements[counter];

            for (int i = 0; i < achievement.stages.Count; i++)
            {
                if (!achievement.IsStageCompleted(i))
                {
                    ReportCounterValueToGooglePlay(achievement, i, newValue, deltaValue);
                    break;
                }
                else if (NeedAddNewAchievementInQueue(achievement, i))
                {
                    ReportCounterValueToGooglePlay(achievement, i, newValue, deltaValue);
                    newAchievementsQueue.Enqueue(new NewAchievement() { achievement = achievement, stage = i });
                }
            }
        }

    }

    /// <summary>
    /// True only when the stage is completed, missing from the record's completedStages and not
    /// already in the queue; GetAchievement also creates the record if it is missing.
    /// </summary>
    bool NeedAddNewAchievementInQueue(Achievement achievement, int stage)
    {
        var achievementInfo = GetAchievement(achievement.id);
        var result = achievement.IsStageCompleted(stage) && !achievementInfo.completedStages.Contains(stage);
        if (result)
        {
            // Scans a copy of the queue because Queue offers no lookup by content.
            var achievements = newAchievementsQueue.ToArray();
            foreach (var currentAch in achievements)
            {
                if (currentAch.achievement.id == achievement.id && currentAch.stage == stage)
                {
                    result = false;
                    break;
                }
            }
        }

        return result;
    }

    void Update()
    {
        if (!initialized)
        {
            return;
        }
        // Pending popups stored by AchievementData are enqueued once, on the first frame after
        // loading.
        if (needInitNewAchievements)
        {
            var achievements = AchievementData.GetNewAchievements();
            foreach (var item in achievements)
            {
                newAchievementsQueue.Enqueue(item);
            }

            needInitNewAchievements = false;
        }

        // One popup at a time: a new coroutine starts only after the previous one has cleared
        // showAchievementCo.
        if (newAchievementsQueue.Count > 0)
        {
            if (showAchievementCo == null)
            {
                showAchievementCo = StartCoroutine(ShowAchievementCo(2f));
            }
        }
    }

    /// <summary>
    /// Dequeues one entry, marks its stage shown, shows the thumbnail prefab for duration seconds,
    /// hides it and waits one more second before freeing the slot. With the 2 seconds passed by
    /// Update each popup takes 3 seconds. If the prefab lacks the component, the waits still
    /// happen.
    /// </summary>
    IEnumerator ShowAchievementCo(float duration)
    {
        var newAchievement = newAchievementsQueue.Dequeue();
        newAchievement.achievement.OnAchievementShown(newAchievement.stage);

        var achievementGO = (UnityEngine.Resources.Load("NewAchievementThumbnail") as GameObject);
        var nat = Instantiate(achievementGO).GetComponent<NewAchievementThumbnail>();
        if (nat)
        {
            nat.Show(newAchievement);
        }
        yield return new WaitForSeconds(duration);
        if (nat)
        {
            nat.Hide();
        }
        yield return new WaitForSeconds(1f);
        showAchievementCo = null;
    }

    /// <summary>
    /// Reconciles Google Play with local progress after loading: achievements shown locally but not
    /// unlocked there are revealed if hidden and then completed, and other incremental ones get the
    /// step gap computed from the local counter.
    /// </summary>
    IEnumerator SyncAchievementsCo()
    {
        // Waits for the save to be read so counters and shown states are the loaded ones, not
        // defaults.
        while (!initialized)
        {
            yield return null;
        }
        Debug.Log("Start sync Coroutine!");
        var shownLocalAchievementsIDs = new System.Collections.Generic.List<string>();
        var localIDsToLocalCounters = new System.Collections.Generic.Dictionary<string, KeyValuePair<string, int>>();
        foreach (var localAchievement in AchievementData.instance.achievements)
        {
            for (int i = 0; i < localAchievement.stages.Count; i++)
            {
                if (localAchievement.IsAchievementShown(i))
                {
                    // Local IDs are per stage, so each stage of a local achievement is matched to
                    // its own Google Play achievement.
                    shownLocalAchievementsIDs.Add(localAchievement.GetLocalAchievementID(i));
                }
                localIDsToLocalCounters[localAchievement.GetLocalAchievementID(i)] = new KeyValuePair<string, int>(localAchievement.counter, localAchievement.stages[i].count);
            }
        }
        foreach (var gpAchievement in Singleton<GooglePlayManager>.Instance.Achievements)
        {
            string localAchievementId = string.Empty;
            if (realAchievementsIDsToLocal.ContainsKey(gpAchievement.Id))
            {
                localAchievementId = realAchievementsIDsToLocal[gpAchievement.Id];
            }
            else
            {
                var error = "Didn't find Local achievement ID. GooglePlay ID: " + gpAchievement.Id;
                Debug.LogError(error);
                GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, error);

                continue;
            }
            var showedLocal = shownLocalAchievementsIDs.Contains(localAchievementId);

            // Incrementing by TotalSteps pushes an incremental achievement to at least full
            // whatever its current steps.
            if (showedLocal && gpAchievement.State != GPAchievementState.STATE_UNLOCKED)
            {
                if (gpAchievement.State == GPAchievementState.STATE_HIDDEN)
                {
                    Singleton<GooglePlayManager>.Instance.RevealAchievementById(gpAchievement.Id);
                }
                if (gpAchievement.Type == GPAchievementType.TYPE_INCREMENTAL)
                {
                    Singleton<GooglePlayManager>.Instance.IncrementAchievementById(gpAchievement.Id, gpAchievement.TotalSteps);
                }
                else
                {
                    Singleton<GooglePlayManager>.Instance.UnlockAchievementById(gpAchievement.Id);
                }
            }
            else if (gpAchievement.Type == GPAchievementType.TYPE_INCREMENTAL)
            {
                string localCounter = string.Empty;
                if (localIDsToLocalCounters.ContainsKey(localAchievementId))
                {
                    localCounter = localIDsToLocalCounters[localAchievementId].Key;
                }
                if (!string.IsNullOrEmpty(localCounter))
                {
                    // Counters at 0 or below are skipped, so nothing is sent for untouched
                    // progress.
                    var oldValue = GameData.instance.GetCounterValue(localCounter);
                    if (oldValue > 0)
                    {
                        // The delta is 0 here, so if a reset is pending for this ID the computed
                        // steps become 0 and the flag is cleared without sending anything.
                        var stepsToIncrement = GetGPAchievementStepsToIncrement(gpAchievement, oldValue, 0, localIDsToLocalCounters[localAchievementId].Value);
                        if (stepsToIncrement > 0)
                        {
                            Singleton<GooglePlayManager>.Instance.IncrementAchievementById(gpAchievement.Id, stepsToIncrement);
                        }
                    }
                }
                else
                {
                    var error = "Achievement was not shown in Google Play, but we didn't find it locally! ID: " + gpAchievement.Id + " Name: " + gpAchievement.Name;
                    Debug.LogError(error);
                    GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, error);
                }
            }

        }

        syncAchievementsCo = null;
    }

    /// <summary>
    /// Maps the local stage ID to a Google Play ID; when that fails the error is logged and the
    /// empty ID makes the later Find return null, logging a second error. Nothing is sent unless
    /// sign-in succeeded and achievements have loaded.
    /// </summary>
    void ReportCounterValueToGooglePlay(Achievement achievement, int stage, int newCounterValue, int deltaValue)
    {
        var localID = achievement.GetLocalAchievementID(stage);
        string googlePlayAchievementID = string.Empty;
        if (localAchievementsIDsToReal.ContainsKey(localID))
        {
            googlePlayAchievementID = localAchievementsIDsToReal[localID];
        }
        else
        {
            var error = "Didn't find GooglePlay achievement ID. Local ID: " + localID;
            Debug.LogError(error);
            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, error);
        }

        if (Loader.authenticatedSuccess && googlePlayAchievementsLoaded)
        {
            var gpAchievement = Singleton<GooglePlayManager>.Instance.Achievements.Find(x => x.Id == googlePlayAchievementID);
            if (gpAchievement != null)
            {
                if (gpAchievement.Type == GPAchievementType.TYPE_INCREMENTAL)
                {
                    // Incremental achievements receive only the positive gap between the
                    // proportional target and their current steps; a zero or negative gap is
                    // logged and skipped.
                    var stepsToIncrement = GetGPAchievementStepsToIncrement(gpAchievement, newCounterValue, deltaValue, achievement.stages[stage].count);
                    if (stepsToIncrement > 0)
                    {
                        Debug.Log("Increment Ach: " + gpAchievement.Name + " delta steps: " + stepsToIncrement);
                        Singleton<GooglePlayManager>.Instance.IncrementAchievementById(gpAchievement.Id, stepsToIncrement);
                    }
                    else
                    {
                        Debug.Log("It's not needed to incrememnt Google Play achievement counter. Local counter: " + newCounterValue +
                            " GP Counter: " + gpAchievement.CurrentSteps + " GP Total steps: " + gpAchievement.TotalSteps + " Achievement: " + gpAchievement.Name);
                    }
                }
                else
                {
                    // A standard achievement is unlocked only on a rise of at least 1, so zero or
                    // negative changes never unlock it.
                    if (deltaValue >= 1)
                    {
                        Singleton<GooglePlayManager>.Instance.UnlockAchievementById(gpAchievement.Id);
                    }
                    else
                    {
                        Debug.LogWarning("Couldn't unlock achievement: " + gpAchievement.Name + " because of deltaValue < 1!");
                    }
                }
            }
            else
            {
                var error = "Didn't find real achievement ID: " + googlePlayAchievementID;
                Debug.LogError(error);
                GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, error);
            }
        }
    }

    /// <summary>
    /// Maps local progress onto Google Play steps: floor(TotalSteps * value / target + 0.00001)
    /// minus CurrentSteps. Example: target 50, value 20, TotalSteps 10, current 3 gives 4 - 3 = 1.
    /// The epsilon keeps an exact product such as 4 from truncating to 3 through float rounding.
    /// The result can be negative; callers skip values of 0 or less.
    /// </summary>
    private int GetGPAchievementStepsToIncrement(GPAchievement gpAchievement, int newCounterValue, int deltaValue, int targetCounter)
    {
        // Can exceed 1 once the counter passes the stage target, giving a step target above
        // TotalSteps.
        float percentOfLocalAchievement = (float)newCounterValue / targetCounter;
        int currentGPAchievementSteps = (int)(gpAchievement.TotalSteps * percentOfLocalAchievement + 0.00001f);
        var stepsToIncrement = currentGPAchievementSteps - gpAchievement.CurrentSteps;
        Debug.Log("Real stepsToIncrement: " + stepsToIncrement);
        // With a pending reset the gap is ignored and only this change is converted: delta *
        // TotalSteps / target. Example: delta 5, TotalSteps 10, target 50 gives 1 step; the flag
        // is then cleared.
        if (IsNeededResetGPAchievement(gpAchievement.Id))
        {
            float multiplier = (float)gpAchievement.TotalSteps / targetCounter;
            stepsToIncrement = (int)((deltaValue * multiplier) + 0.00001f);
            ResetGPAchievement(gpAchievement.Id, false);
            Debug.Log("new stepsToIncrement: " + stepsToIncrement + " float: " + ((deltaValue * multiplier) + 0.00001f));
        }

        return stepsToIncrement;
    }

    /// <summary>
    /// Joins persistentDataPath and save.dat with exactly one slash whether or not the path already
    /// ends in one.
    /// </summary>
    string saveFilePath
    {
        get
        {
            return Application.persistentDataPath + (Application.persistentDataPath.EndsWith("/") ? string.Empty : "/") + "save.dat";
        }
    }

    #region LOAD

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine. The snapshot callbacks are subscribed before
    /// Load because Load waits on the fields they set; initialized is set before achievements are
    /// requested, and SyncAchievementsCo waits on it anyway.
    /// </summary>
    public IEnumerator Start()
    {
        while (!Loader.authenticated)
        {
            yield return null;
        }

        GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
        GooglePlaySavedGamesManager.ActionGameSaveLoaded += ActionGameSaveLoaded;
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += ActionAvailableGameSavesLoaded;
        GooglePlaySavedGamesManager.ActionConflict += ActionConflict;
        yield return StartCoroutine(Load());
        initialized = true;
        if (Loader.authenticatedSuccess)
        {
            OnUserAuthenticatedSuccessfully();
        }
        if (OnLoad != null)
        {
            OnLoad(this);
        }
    }

    /// <summary>
    /// Removing before adding keeps a repeated call from registering OnAchievementsLoaded twice.
    /// </summary>
    public void OnUserAuthenticatedSuccessfully()
    {
        Debug.Log("OnUserAuthenticatedSuccessfully");
        GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
        GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
        Singleton<GooglePlayManager>.Instance.LoadAchievements();
    }

    /// <summary>
    /// Keeps the snapshot with the later LastModifiedTimestamp; on a tie result.Snapshot is kept.
    /// </summary>
    void ActionConflict(GP_SnapshotConflict result)
    {
        Debug.Log("Conflict Detected.");
        Debug.Log("Cur snapshot: Title: " + result.Snapshot.meta.Title
            + " Desc: " + result.Snapshot.meta.Description
            + " Played time:" + result.Snapshot.meta.TotalPlayedTime
            + " Modified time: " + result.Snapshot.meta.LastModifiedTimestamp
            );

        Debug.Log("Conflict snapshot: " + result.ConflictingSnapshot.meta.Title
            + " Desc: " + result.ConflictingSnapshot.meta.Description
            + " Played time:" + result.ConflictingSnapshot.meta.TotalPlayedTime
            + " Modified time: " + result.ConflictingSnapshot.meta.LastModifiedTimestamp
            );
        GP_Snapshot snapshot = result.Snapshot;
        GP_Snapshot conflictSnapshot = result.ConflictingSnapshot;
        var chosenOne = snapshot;
        {
            if (snapshot.meta.LastModifiedTimestamp < conflictSnapshot.meta.LastModifiedTimestamp)
            {
                chosenOne = conflictSnapshot;
                Debug.Log("Used conflict snapshot.");
            }
        }

        result.Resolve(chosenOne);
    }

    /// <summary>
    /// The result is stored whether or not it succeeded, so the wait in Load ends in both cases;
    /// the saves are listed only on success.
    /// </summary>
    void ActionAvailableGameSavesLoaded(GooglePlayResult result)
    {
        _loadSavedGamesResult = result;
        if (result.IsSucceeded)
        {
            Debug.Log("ActionAvailableGameSavesLoaded");

            foreach (GP_SnapshotMeta meta in Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves)
            {
                Debug.Log("Meta.Title: " + meta.Title);
                Debug.Log("Meta.Description: " + meta.Description);
                Debug.Log("Meta.CoverImageUrl): " + meta.CoverImageUrl);
                Debug.Log("Meta.LastModifiedTimestamp: " + meta.LastModifiedTimestamp);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Stores the result even on failure, ending the wait in Load, which then checks IsSucceeded.
    /// </summary>
    void ActionGameSaveLoaded(GP_SpanshotLoadResult result)
    {
        Debug.Log("ActionGameSaveLoaded: " + result.Message);
        _loadedGame = result;
        SA_StatusBar.text = "Games Loaded: " + result.Message;
    }

    void ActionGameSaveResult(GP_SpanshotLoadResult result)
    {
        Debug.Log("ActionGameSaveResult: " + result.Message);
        if (result.IsSucceeded)
        {
            SA_StatusBar.text = "Games Saved: " + result.Snapshot.meta.Title;
        }
        else
        {
            SA_StatusBar.text = "Games Save Failed";
        }

        _gameSaveResult = result;
    }

    Texture2D GetSaveCoverImage()
    {
        return Resources.Load("icon") as Texture2D;
    }

    // Save to disk
    IEnumerator SaveCoroutine()
    {
        // A null result means CreateSaveData refused the data, so none of the three stores is
        // overwritten.
        var dataToSave = CreateSaveData();
        if (dataToSave == null)
        {
            Debug.LogError("Something went wrong! Don't save the data!");
            yield break;
        }

        Debug.Log("Saving to: " + saveFilePath);

        // Writes PlayerPrefs and disk first, then the cloud. Load prefers a cloud snapshot,
        // compares it with PlayerPrefs, and reads the disk file only when neither gave bytes.
        PlayerPrefs.SetString(PPSaveKey, Convert.ToBase64String(dataToSave));
        File.WriteAllBytes(saveFilePath, dataToSave);
        if (Loader.authenticatedSuccess)
        {
            if (Singleton<GooglePlayConnection>.Instance.IsConnected)
            {
                var desc = "Modified data at: " + System.DateTime.Now.ToString("MM/dd/yyyy H:mm:ss");

                // Played time goes in as milliseconds from whole seconds: 125.7 seconds of play
                // gives 125000.
                Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(AndroidSaveKey, desc, GetSaveCoverImage(), dataToSave, (long)new TimeSpan(0, 0, (int)totalPlayTime).TotalMilliseconds);
            }
            else
            {
                Debug.LogError("[GameData.SaveLoad] Google Play connection lost. IsInitialized: " + Singleton<GooglePlayConnection>.Instance.IsInitialized +
                    " IsConnected: " + Singleton<GooglePlayConnection>.Instance.IsConnected);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Increments saveIndex on every call, including the default-data path in Load, and stores
    /// scalars, serialized lists and the counters dictionary under their byte keys. It returns
    /// null, which SaveCoroutine treats as abort, when apartmentsInfo or apartmentItems has entries
    /// but its serialized list comes out empty.
    /// </summary>
    public byte[] CreateSaveData()
    {
        var data = new Dictionary<byte, object>();
        saveIndex++;
        data[SaveIndexKey] = saveIndex;
        data[SilverMoneyKey] = silverMoney;
        data[GoldMoneyKey] = goldMoney;
        data[CurrentRoomIdKey] = currentRoomId;
        data[TotalPlayTimeKey] = totalPlayTime;
        data[NextFeedingTimeKey] = nextFeedingTime;
        data[FullLifeTimeKey] = fullLifeTime;
        data[LevelIndexKey] = currentLevel;
        data[ShownRewardedAdsCountKey] = shownRewardedAdsCount;
        data[LastTimeRewardedAdsShownKey] = lastTimeRewardedAdsShown;

        List<object> apartmentsToSave = new List<object>();
        foreach (var ap in apartmentsInfo)
        {
            apartmentsToSave.Add(ap.Serialize());
        }

        if (apartmentsInfo.Count > 0 && apartmentsToSave.Count == 0)
        {
            var error = "Apartments info count is 0!. Don't overwrite data!";
            Debug.LogError(error);
            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Critical, error);
            return null;
        }

        data[ApartmentsKey] = apartmentsToSave;

        List<object> itemsToSave = new List<object>();
        foreach (var i in apartmentItems)
        {
            itemsToSave.Add(i.Serialize());
        }
        if (apartmentItems.Count > 0 && itemsToSave.Count == 0)
        {
            var error = "Items count is 0!. Don't overwrite data!";
            Debug.LogError(error);
            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Critical, error);
            return null;
        }
        data[ItemsKey] = itemsToSave;
        data[CountersKey] = counters;

        List<object> achievementsToSave = new List<object>();
        foreach (var achievement in achievementsInfo)
        {
            achievementsToSave.Add(achievement.Serialize());
        }
        data[AchievementsKey] = achievementsToSave;

        return data.GetBytes();
    }

    /// <summary>
    /// Each catalog resource name is the type's full name, namespace included, followed by
    /// JsonData.
    /// </summary>
    IEnumerator Load()
    {
        string filePostfix = "JsonData";
        string fileName = typeof(RoomData) + filePostfix;
        var apartmentsDataObject = (ArrayList)JSON.JsonDecode(Resources.Load<TextAsset>(fileName).text);
        apartmentsData = apartmentsDataObject.ToList<ApartmentData>();
        Debug.Log(fileName + " Loaded.");

        fileName = typeof(ItemData) + filePostfix;
        var apartmentsItemsDataObject = (ArrayList)JSON.JsonDecode(Resources.Load<TextAsset>(fileName).text);
        apartmentsItemsData = apartmentsItemsDataObject.ToList<ApartmentItemData>();
        Debug.Log(fileName + " Loaded.");

        fileName = typeof(Pet) + filePostfix;
        var apartmentsPetsDataObject = (ArrayList)JSON.JsonDecode(Resources.Load<TextAsset>(fileName).text);
        // Pets are appended to the item catalog, so items and pets share one id space; the loop
        // below only logs ids that appear more than once, once per copy.
        apartmentsItemsData.AddRange(apartmentsPetsDataObject.ToList<ApartmentItemData>());
        Debug.Log(fileName + " Loaded.");

        Debug.Log("Apartments: " + apartmentsData.Count);
        Debug.Log("Apartment Items: " + apartmentsItemsData.Count);

        foreach (var item in apartmentsItemsData)
        {
            int id = item.id;
            if (apartmentsItemsData.Count(t => t.id == id) > 1)
            {
                Debug.Log("Duplicate Apartment Item Id: " + id);
            }
        }
        byte[] dataBytes = null;

        byte[] playerPrefsDataBytes = null;

        if (PlayerPrefs.HasKey(PPSaveKey))
        {
            try
            {
                playerPrefsDataBytes = Convert.FromBase64String(PlayerPrefs.GetString(PPSaveKey));
                // A copy that does not decode is dropped here, before it is compared with the cloud.
                playerPrefsDataBytes.GetObject<Dictionary<byte, object>>();
            }
            catch (Exception ex)
            {
                SimpleMessageBox.Create("Read From Prefs", ex.ToString());
                playerPrefsDataBytes = null;
            }
        }

        while (!Loader.authenticated)
        {
            yield return null;
        }

        // Signed in: list the saved games and wait for the callback. If no snapshot has the save
        // title, dataBytes stays null here, so the PlayerPrefs copy is skipped and the disk file
        // is tried next.
        if (Loader.authenticatedSuccess)
        {
            Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames();
            while (_loadSavedGamesResult == null)
            {
                yield return null;
            }
            Debug.Log("AvailableGameSaves count: " + Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count);

            if (Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Any(t => t.Title == AndroidSaveKey))
            {
                Debug.Log("Loading saved snapshot...");
                // Cleared before the request so the loop waits for this request's callback and not
                // an earlier result.
                _loadedGame = null;
                Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(AndroidSaveKey);
                while (_loadedGame == null)
                {
                    yield return null;
                }
                if (_loadedGame.IsSucceeded)
                {
                    dataBytes = _loadedGame.Snapshot.bytes;
                }

                // A snapshot that failed to load leaves the local copy.
                if (dataBytes == null)
                {
                    dataBytes = playerPrefsDataBytes;
                }
                else if (playerPrefsDataBytes != null)
                {
                    Debug.Log("Compare player prefs with GP");
                    var google = dataBytes.GetObject<Dictionary<byte, object>>();
                    var prefs = playerPrefsDataBytes.GetObject<Dictionary<byte, object>>();

                    var totalPlayTimeFromGoogle = google.ContainsKey(TotalPlayTimeKey) ? google.GetFloat(TotalPlayTimeKey) : 0;
                    var totalPlayTimeFromPrefs = prefs.ContainsKey(TotalPlayTimeKey) ? prefs.GetFloat(TotalPlayTimeKey) : 0;
                    Debug.Log("totalPlayTimeFromGoogle: " + totalPlayTimeFromGoogle + " totalPlayTimeFromPrefs: " + totalPlayTimeFromPrefs);
                    if (totalPlayTimeFromGoogle < totalPlayTimeFromPrefs)
                    {
                        dataBytes = playerPrefsDataBytes;
                        var desc = "Modified data at: " + System.DateTime.Now.ToString("MM/dd/yyyy H:mm:ss");

                        Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(AndroidSaveKey, desc, GetSaveCoverImage(), dataBytes, (long)new TimeSpan(0, 0, (int)totalPlayTimeFromPrefs).TotalMilliseconds);
                    }
                }
            }

        }
        else
        {
            // Not signed in: only the PlayerPrefs copy, already checked for decoding, is used.
            dataBytes = playerPrefsDataBytes;
        }

        // The disk file is read only when no other source gave bytes; a read error is shown in a
        // message box and the bytes stay empty.
        if (dataBytes == null || dataBytes.Length == 0)
        {
            if (File.Exists(saveFilePath))
            {
                try
                {
                    dataBytes = File.ReadAllBytes(saveFilePath);
                }
                catch (Exception ex)
                {
                    SimpleMessageBox.Create("Read From Disk", ex.ToString());
                }
            }
        }

        // No save anywhere: defaults are set and packed, so they go through ReadData like any
        // save, and saveIndex comes back as 1.
        if (dataBytes == null || dataBytes.Length == 0)
        {
            InitDefaultData();
            dataBytes = CreateSaveData();
        }
        Dictionary<byte, object> data = null;
        try
        {
            // Any exception from decoding or from ReadData shows message boxes and resets to
            // defaults; the rebuilt bytes are not read again, so the fields come straight from
            // InitDefaultData.
            data = dataBytes.GetObject<Dictionary<byte, object>>();
            ReadData(data);
        }
        catch (Exception ex)
        {
            // data stays null when the bytes themselves could not be decoded.
            SimpleMessageBox.Create("Error reading data, length: " + dataBytes.Length + ", data: "
                + data, ex.ToString());
            SimpleMessageBox.Create("Error reading data",
                data == null ? string.Empty : data.ToDebugString());
            InitDefaultData();
            dataBytes = CreateSaveData();
        }

        Debug.Log("User Opened Apartments: " + apartmentsInfo.Count(t => t.isOpened));
        Debug.Log("User Apartment Items: " + apartmentItems.Count);

        Debug.Log("Silver:" + instance.silverMoney);
    }

    /// <summary>
    /// Each key is read only if present, so a save written before a key existed still loads with
    /// that field's default. A missing room id reads as 0, which GetCurrentRoom replaces with the
    /// first apartment.
    /// </summary>
    void ReadData(Dictionary<byte, object> data)
    {
        saveIndex = data.ContainsKey(SaveIndexKey) ? data.GetInt32(SaveIndexKey) : 0;
        silverMoney = data.ContainsKey(SilverMoneyKey) ? data.GetInt32(SilverMoneyKey) : 0;
        goldMoney = data.ContainsKey(GoldMoneyKey) ? data.GetInt32(GoldMoneyKey) : 0;
        currentRoomId = data.ContainsKey(CurrentRoomIdKey) ? data.GetInt32(CurrentRoomIdKey) : 0;
        totalPlayTime = data.ContainsKey(TotalPlayTimeKey) ? data.GetFloat(TotalPlayTimeKey) : 0f;
        // Stored times must decode as DateTime, since they are cast directly.
        nextFeedingTime = data.ContainsKey(NextFeedingTimeKey) ? (System.DateTime)data[NextFeedingTimeKey] : System.DateTime.UtcNow.AddMinutes(1);
        fullLifeTime = data.ContainsKey(FullLifeTimeKey) ? (System.DateTime)data[FullLifeTimeKey] : System.DateTime.UtcNow;
        shownRewardedAdsCount = data.ContainsKey(ShownRewardedAdsCountKey) ? data.GetInt32(ShownRewardedAdsCountKey) : 0;
        lastTimeRewardedAdsShown = data.ContainsKey(LastTimeRewardedAdsShownKey) ? data.GetInt64(LastTimeRewardedAdsShownKey) : -1L;

        currentLevel = data.ContainsKey(LevelIndexKey) ? data.GetInt32(LevelIndexKey) : 0;

        // Each list is replaced by a fresh one, so entries from an earlier load or from defaults
        // never survive.
        if (data.ContainsKey(ApartmentsKey))
        {
            var apartmentsList = (List<object>)data[ApartmentsKey];

            apartmentsInfo = new List<ApartmentInfo>();
            foreach (var apartmentData in apartmentsList)
            {
                var apartment = new ApartmentInfo();
                apartment.ReadData(apartmentData);
                apartmentsInfo.Add(apartment);
            }
        }
        else
        {
            apartmentsInfo = new List<ApartmentInfo>();
        }
        if (data.ContainsKey(ItemsKey))
        {
            var itemsList = (List<object>)data[ItemsKey];

            apartmentItems = new List<ApartmentItemInfo>();
            foreach (var itemData in itemsList)
            {
                var item = new ApartmentItemInfo();
                item.ReadData(itemData);
                apartmentItems.Add(item);
            }
        }
        else
        {
            apartmentItems = new List<ApartmentItemInfo>();
        }
        if (data.ContainsKey(CountersKey))
        {
            // The decoded dictionary is used as it is; a null value is replaced with an empty one
            // so later counter calls work.
            counters = (Dictionary<string, object>)data[CountersKey];
            if (counters == null)
            {
                counters = new Dictionary<string, object>();
            }
        }
        else
        {
            counters = new Dictionary<string, object>();
        }
        // A save without the level key takes the level from the older PlayerPrefs LEVEL entry and
        // copies it into the level counter, overriding the 0 set above.
        if (!data.ContainsKey(LevelIndexKey) && PlayerPrefs.HasKey(COUNTER_LEVEL))
        {
            currentLevel = PlayerPrefs.GetInt(COUNTER_LEVEL);
            counters[COUNTER_LEVEL] = currentLevel;
        }
        if (data.ContainsKey(AchievementsKey))
        {
            var achievementsList = (List<object>)data[AchievementsKey];

            achievementsInfo = new List<AchievementInfo>();
            foreach (var achievementData in achievementsList)
            {
                var achievement = new AchievementInfo();
                achievement.ReadData(achievementData);
                achievementsInfo.Add(achievement);
            }
        }
        else
        {
            achievementsInfo = new List<AchievementInfo>();
        }
    }

    /// <summary>
    /// Starts with one opened apartment, id 2000, as the current room, 1000 silver and empty
    /// collections. currentLevel is not reset here and nothing is saved.
    /// </summary>
    void InitDefaultData()
    {
        Debug.Log("*!* Init Default Data *!*");
        apartmentsInfo = new List<ApartmentInfo>();
        var apartmentInfo = new ApartmentInfo()
        {
            id = 2000,
            isOpened = true
        };
        apartmentsInfo.Add(apartmentInfo);

        apartmentItems = new List<ApartmentItemInfo>();
        counters = new Dictionary<string, object>();
        achievementsInfo = new List<AchievementInfo>();

        silverMoney = 1000;
        goldMoney = 0;
        saveIndex = 0;
        currentRoomId = apartmentInfo.id;
        totalPlayTime = 0f;
        nextFeedingTime = System.DateTime.UtcNow.AddMinutes(1);
        fullLifeTime = System.DateTime.UtcNow;
        shownRewardedAdsCount = 0;
        lastTimeRewardedAdsShown = -1L;

    }
    #endregion

    /// <summary>
    /// Before loading finishes it logs and reports an error instead of saving. Otherwise every
    /// write in SaveCoroutine happens before its first yield, so it completes within this call.
    /// </summary>
    public void Save()
    {
        if (!initialized)
        {
            Debug.LogError("GameData Not initialized");
            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "GameData Not initialized on Save.");
            return;
        }
        StartCoroutine(SaveCoroutine());
    }

    /// <summary>
    /// Pausing saves and schedules reminders; resuming cancels them all, so they only fire while
    /// the app is in the background. The editor is skipped.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Save();
            InitLocalNotifications();
        }
        else
        {
            if (!Application.isEditor && Singleton<AndroidNotificationManager>.Instance)
            {
                Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
            }
        }
    }

    void InitLocalNotifications()
    {
        if (!Application.isEditor && Singleton<AndroidNotificationManager>.Instance)
        {
            // only one notification of same type can be sent. But we want to show notification with new notification time. So we should cancel previous notification
            Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
            // The full-lives notice is sent only when lives are missing; its delay is the number
            // of seconds until fullLifeTime.
            if (GetLifesCount() < 5)
            {
                var time = fullLifeTime.Subtract(DateTime.UtcNow);
                Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Cat Flat", ScriptLocalization.Get("[NextLifeFullText]"), (int)time.TotalSeconds);
            }
            // Fixed reminders after 23.5 and 47.5 hours, that is 84600 and 171000 seconds.
            Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Cat Flat", ScriptLocalization.Get("[NotificationReminder1]"), (int)new TimeSpan(23, 30, 0).TotalSeconds);
            Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Cat Flat", ScriptLocalization.Get("[NotificationReminder2]"), (int)new TimeSpan(47, 30, 0).TotalSeconds);
            // The feeding reminder needs a room manager showing at least one pet of type 0 and a
            // feeding time still in the future.
            if (RoomItemManager.instance != null && RoomItemManager.instance.GetPetAmount(0) > 0)
            {
                var timeToFeeding = nextFeedingTime.Subtract(DateTime.UtcNow);
                if (timeToFeeding.TotalSeconds > 0)
                {
                    Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Cat Flat", ScriptLocalization.Get("[NotificationReminder3Feed]"), (int)timeToFeeding.TotalSeconds);
                }
            }
        }
    }

    /// <summary>
    /// Quitting schedules the same reminders as pausing but does not save.
    /// </summary>
    void OnApplicationQuit()
    {
        InitLocalNotifications();
    }

    /// <summary>
    /// Builds the achievement ID maps before Start, so any later use of the maps depends on this
    /// having run.
    /// </summary>
    void Awake()
    {
        GameDataAchievementsOnAwake();
    }

    #region Apartment

    /// <summary>
    /// Highest existing item id plus one; LINQ Max throws InvalidOperationException when
    /// apartmentItems is empty.
    /// </summary>
    public int GetNextApartmentItemId()
    {
        return apartmentItems.Max(t => t.id) + 1;
    }

    /// <summary>
    /// Records the placed object as a new owned item, takes its catalog cost from silver, counts
    /// the money spent and saves. roomId -1 matches no catalog apartment, so such an item counts as
    /// inventory in GetInventoryItems.
    /// </summary>
    public ApartmentItemInfo BuyNewApartmentItem(RoomItem instance, int roomId = -1)
    {
        instance.uid = Main.GetUID();

        var itemId = instance.data.model.id;
        var item = new ApartmentItemInfo();
        item.uid = instance.uid;
        item.id = itemId;
        item.roomId = roomId;
        item.position = instance.transform.position;
        item.mirror = instance.mirror;
        item.scale = instance.scale;
        UnityEngine.Debug.Log("item.scale" + item.scale);
        silverMoney -= Main.items.data[itemId].model.cost;

        IncrementCounter(COUNTER_MONEY_SPENT, Main.items.data[itemId].model.cost);

        if (instance.data.itemType == ItemType.Pet)
        {
            item.SetGUID();
            instance.guid = item.guid;

            var key = "Bought_PetID_" + itemId;
            var boughtPetAmount = GetCounterValue(key);

            // Read before any counter change, so it tells whether this purchase is the player's
            // first pet ever.
            var isFirstPet = GetCounterValue(COUNTER_DIFFERENET_PETS) <= 0;

            if (boughtPetAmount <= 0)
            {
                // Adding 1 - value sets the per-pet counter to exactly 1: 0 becomes 1 and -2
                // becomes 1 after adding 3. Only the first purchase of a pet id raises the
                // distinct-pets counter.
                IncrementCounter(key, -boughtPetAmount + 1);
                IncrementCounter(COUNTER_DIFFERENET_PETS, 1);
            }

            if (isFirstPet)
            {
                SimpleEvents.Raise("OnPetBought", null);
            }

            var anim = instance.GetCom<PetAnimator>();
            if (anim)
            {
                var ai = anim.gameObject.GetComponent<PetAI>();
                if (ai)
                {
                    ai.AddEventToQueue(PetsM3.Event.EventType.Message, EventName.first_welcome, true);
                }
            }
        }

        apartmentItems.Add(item);

        Save();

        return item;
    }

    /// <summary>
    /// Copies position, mirror and scale back into the saved record without saving. An unknown uid
    /// gives null from FirstOrDefault and the next line throws NullReferenceException.
    /// </summary>
    public void UpdateApItem(RoomItem instance)
    {
        var item = apartmentItems.FirstOrDefault(_i => _i.uid == instance.uid);
        item.position = instance.transform.position;
        item.mirror = instance.mirror;
        item.scale = instance.scale;
    }

    /// <summary>
    /// Creates the record if needed and marks it opened; calling it again only sets the flag again.
    /// The caller must Save.
    /// </summary>
    public ApartmentInfo OpenApartment(int apartmentId)
    {
        var apartment = apartmentsInfo.FirstOrDefault(t => t.id == apartmentId);
        if (apartment == null)
        {
            apartment = new ApartmentInfo()
            {
                id = apartmentId
            };
            apartmentsInfo.Add(apartment);
        }
        apartment.isOpened = true;

        return apartment;
    }

    public List<ApartmentItemInfo> GetApartmentItems(int roomId)
    {
        return apartmentItems.Where(t => t.roomId == roomId).ToList();
    }

    /// <summary>
    /// Items whose roomId matches no catalog apartment id, such as the -1 default from
    /// BuyNewApartmentItem.
    /// </summary>
    public List<ApartmentItemInfo> GetInventoryItems()
    {
        return apartmentItems
            .Where(t => apartmentsData
                .All(t1 => t1.id != t.roomId)).ToList();
    }

    /// <summary>
    /// Falls back to the first apartment and stores its id when currentRoomId matches none; with an
    /// empty list the index throws ArgumentOutOfRangeException.
    /// </summary>
    public ApartmentInfo GetCurrentRoom()
    {
        var apartmentInfo = apartmentsInfo.FirstOrDefault(t => t.id == currentRoomId);
        if (apartmentInfo == null)
        {
            apartmentInfo = apartmentsInfo[0];
            currentRoomId = apartmentInfo.id;
        }

        return apartmentInfo;
    }

    /// <summary>
    /// Each missing life equals 30 minutes of remaining time, rounded up. Example: 45 minutes left
    /// gives ceil(1.5) = 2 missing, so 3 lives; 200 minutes gives 5 - 7, clamped to 0; a time in
    /// the past gives 5.
    /// </summary>
    public int GetLifesCount()
    {
        var timeLeft = fullLifeTime.Subtract(DateTime.UtcNow);
        if (timeLeft.TotalSeconds > 0)
        {
            return Mathf.Clamp(5 - Mathf.CeilToInt((float)timeLeft.TotalMinutes / 30f), 0, 5);
        }

        return 5;
    }

    public bool IsTimeToFeed()
    {
        var timeLeft = nextFeedingTime.Subtract(DateTime.UtcNow);
        return timeLeft.TotalSeconds <= 0;
    }

    /// <summary>
    /// Moves fullLifeTime 30 minutes earlier, or by 30 per missing life when restoring all: 3 lives
    /// means 60 minutes. With 5 lives restoreAll changes nothing, while a single increment pushes
    /// an already past time further back.
    /// </summary>
    public void IncrementLife(bool restoreAll = false)
    {
        var count = GetLifesCount();
        fullLifeTime = fullLifeTime.AddMinutes(restoreAll ? -(5 - count) * 30 : -30);
    }
    public void UpdateFeedingTime()
    {
        // A float range, so the next feeding falls anywhere from 1 to 2 minutes away.
        nextFeedingTime = DateTime.UtcNow.AddMinutes(UnityEngine.Random.Range((float)MinFeedingInterval, MaxFeedingInterval));
    }

    /// <summary>
    /// A time already in the past restarts from now, so losing a life always costs 30 minutes from
    /// the present; otherwise the 30 minutes stack. Example: full at now plus 45 minutes (3 lives)
    /// becomes plus 75, giving 2 lives.
    /// </summary>
    public void DecrementLife()
    {
        var now = DateTime.UtcNow;
        if (fullLifeTime.Subtract(now).TotalSeconds < 0)
        {
            fullLifeTime = DateTime.UtcNow;
        }
        fullLifeTime = fullLifeTime.AddMinutes(30);
    }

    public int GetStarsCount()
    {
        int stars = 0;
        foreach (var apartmentInfo in apartmentsInfo)
        {
            stars += GetStarsCount(apartmentInfo);
        }

        return stars;
    }

    /// <summary>
    /// Three stars at full glory, two above 0.66 and one above 0.33 of the room's total.
    /// </summary>
    public int GetStarsCount(ApartmentInfo room)
    {
        float openProgress = GetGlorymeterPercent(room);
        if (openProgress >= 1f)
        {
            return 3;
        }

        if (openProgress > 0.66f)
        {
            return 2;
        }

        if (openProgress > 0.33f)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Star thresholds here are integer thirds of the total and the third star needs the whole
    /// total. Example: room 2001 needs 6000, so 2000 per star; with 1 star and 3000 glory the next
    /// target 4000 is 1000 away.
    /// </summary>
    public int GetGloryToNextStar(ApartmentInfo room)
    {
        var stars = GetStarsCount(room);

        if (stars >= 3)
        {
            return 0;
        }

        var currentGlory = GetCurrentGlory(room);

        var gloryCountToAllStars = GetGloryCountToAllStars(room);
        var gloryCountPerStar = (gloryCountToAllStars / 3);
        var nextGlory = (stars == 2) ? gloryCountToAllStars : (gloryCountPerStar * (stars + 1));

        int result = nextGlory - currentGlory;

        return result;
    }

    /// <summary>
    /// A null room gives 0; otherwise the ratio of current to needed glory is clamped to 0 to 1.
    /// </summary>
    public float GetGlorymeterPercent(ApartmentInfo room)
    {
        if (room == null)
        {
            Debug.Log("room == null");
            return 0f;
        }
        return Mathf.Clamp01((float)GetCurrentGlory(room) / GetGloryCountToAllStars(room));
    }

    /// <summary>
    /// Sums ItemsManager.CalcGlory of each placed item's catalog cost; items missing from the
    /// catalog are skipped with a warning.
    /// </summary>
    public int GetCurrentGlory(ApartmentInfo room)
    {
        int glory = 0;
        foreach (var itemInfo in GetApartmentItems(room.id))
        {
            int itemID = itemInfo.id;
            if (!Main.items.data.ContainsKey(itemID))
            {
                Debug.LogWarning("Item is not found! id: " + itemID);
                continue;
            }
            glory += ItemsManager.CalcGlory(Main.items.data[itemID].model.cost);
        }

        return glory;
    }

    /// <summary>
    /// The needed total grows by 1500 per step of id above 2000 from a base of 4500: room 2000
    /// needs 4500, room 2002 needs 7500.
    /// </summary>
    public int GetGloryCountToAllStars(ApartmentInfo room)
    {
        var id = room.id - 2000;
        var gloryCountNeeded = id * 1500 + 4500;

        return gloryCountNeeded;
    }

    #endregion

    #region Resources functions
    /// <summary>
    /// Works on the singleton instance rather than this object, saves at once and refreshes the
    /// menu only if one exists; the received window is shown in every case.
    /// </summary>
    public void AddCrystals(int amount, bool playSound = false)
    {
        instance.goldMoney += amount;
        instance.IncrementCounter(COUNTER_CRYSTALS, amount);

        instance.Save();

        if (MainMenuController.instance != null)
        {
            MainMenuController.instance.RefreshValues();
        }

        MainMenuController.ShowCrystalsReceivedWindow(amount);
    }
    #endregion

    /// <summary>
    /// A missing or null counter is set to value; an int counter is increased; any other type is
    /// logged, left as it is, and 0 is returned and passed on. OnCounterChanged then sees the new
    /// total and the change.
    /// </summary>
    public int IncrementCounter(string counter, int value)
    {
        int valueToLeave = 0;
        if (counters.ContainsKey(counter) && counters[counter] != null)
        {
            var storedValue = counters[counter];
            if (storedValue is int)
            {
                valueToLeave = (int)storedValue + value;
                counters[counter] = valueToLeave;
            }
            else
            {
                Debug.LogError("Counter \"" + counter + "\" has wrong type: " + counters[counter].GetType());
            }
        }
        else
        {
            counters[counter] = value;
            valueToLeave = value;
        }
        Debug.Log("Counter: " + counter + " New value: " + counters[counter]);
        OnCounterChanged(counter, valueToLeave, value);

        return valueToLeave;
    }
    /// <summary>
    /// Missing, null or non-int counters all read as 0, the last one with an error log.
    /// </summary>
    public int GetCounterValue(string counter)
    {
        if (counters.ContainsKey(counter) && counters[counter] != null)
        {
            var storedValue = counters[counter];
            if (storedValue is int)
            {
                return (int)storedValue;
            }
            Debug.LogError("Counter \"" + counter + "\" has wrong type: " + counters[counter].GetType());
        }

        return 0;
    }

    internal int GetBonusForCurrentLevel()
    {
        var level = instance.currentLevel;
        int bonus;
        const int maxBonus = 300;

        if (level < 20)
        {
            // Bonus grows linearly from 44% to 100% of 300 over levels 0..19 and is rounded down
            // to a multiple of 5. Example: level 10 gives Lerp 0.72, 0.72 * 300 = 216, 216 / 5 * 5
            // = 215. Level 0 gives 130 and level 19 gives 290.
            bonus = (int)(Mathf.Lerp(0.44f, 1f, level / 20f) * maxBonus) / 5 * 5;
        }
        else
        {
            bonus = 300;
        }
        return bonus;
    }

    /// <summary>
    /// Passes the gap between the new level and the stored counter, so the counter ends equal to
    /// currentLevel. Example: level 7 becomes 8 with counter 5, so the delta is 3 and the counter
    /// becomes 8.
    /// </summary>
    public void IncrementLevel()
    {
        currentLevel += 1;
        var prevVal = GetCounterValue(COUNTER_LEVEL);
        IncrementCounter(COUNTER_LEVEL, currentLevel - prevVal);
    }

    /// <summary>
    /// Bombs open at level 5, SuperBonus at 10 and the combined bonus at 15; any other type, Hammer
    /// included, counts as active.
    /// </summary>
    internal bool IsBonusActive(LevelBonusType bonusID)
    {
        switch (bonusID)
        {
            case LevelBonusType.Bombs:
                return currentLevel >= 5;
            case LevelBonusType.SuperBonus:
                return currentLevel >= 10;
            case LevelBonusType.SuperBonusAndDynamytes:
                return currentLevel >= 15;
        }

        return true;
    }

    /// <summary>
    /// The first read of a bonus seeds its counter with 2 through IncrementCounter, so achievements
    /// on that counter see a change of 2; unknown types return 0 and seed nothing.
    /// </summary>
    internal int GetBonusCount(LevelBonusType bonusID)
    {
        string counter;
        switch (bonusID)
        {
            case LevelBonusType.Bombs:
                counter = COUNTER_BONUS0;
                break;
            case LevelBonusType.SuperBonus:
                counter = COUNTER_BONUS1;
                break;
            case LevelBonusType.SuperBonusAndDynamytes:
                counter = COUNTER_BONUS2;
                break;
            case LevelBonusType.Hammer:
                counter = COUNTER_BONUS_HUMMER;
                break;
            default:
                return 0;
        }

        if (!counters.ContainsKey(counter))
        {
            IncrementCounter(counter, 2);
        }

        return GetCounterValue(counter);
    }

    /// <summary>
    /// Records the crystal sink for analytics but does not change goldMoney here. An unseeded bonus
    /// is first seeded with 2, so buying 1 before any read leaves 3.
    /// </summary>
    internal void IncrementBonus(LevelBonusType bonusID, int cost, int count = 1)
    {
        string counter;

        switch (bonusID)
        {
            case LevelBonusType.Bombs:
                counter = COUNTER_BONUS0;
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Crystals", cost, "Bonus", "Bombs");
                break;
            case LevelBonusType.SuperBonus:
                counter = COUNTER_BONUS1;
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Crystals", cost, "Bonus", "SuperBonus");
                break;
            case LevelBonusType.SuperBonusAndDynamytes:
                counter = COUNTER_BONUS2;
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Crystals", cost, "Bonus", "SuperBonusAndDynamytes");
                break;
            case LevelBonusType.Hammer:
                counter = COUNTER_BONUS_HUMMER;
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Crystals", cost, "Bonus", "Hammer");
                break;
            default:
                return;
        }

        if (!counters.ContainsKey(counter))
        {
            IncrementCounter(counter, 2);
        }

        IncrementCounter(counter, count);
    }

    /// <summary>
    /// Crystal price per bonus type; any other type costs 1000.
    /// </summary>
    internal int GetBonusCost(LevelBonusType bonusID)
    {
        switch (bonusID)
        {
            case LevelBonusType.Bombs: return 11;
            case LevelBonusType.SuperBonus: return 15;
            case LevelBonusType.SuperBonusAndDynamytes: return 19;
            case LevelBonusType.Hammer: return 12;
        }

        return 1000;
    }

    /// <summary>
    /// Reads the count through GetBonusCount, which seeds 2 if needed, and decrements only above 0,
    /// so stock never goes negative: an unseen bonus ends at 1.
    /// </summary>
    internal void DecrementBonus(LevelBonusType bonusID)
    {
        string counter;
        switch (bonusID)
        {
            case LevelBonusType.Bombs:
                counter = COUNTER_BONUS0;
                break;
            case LevelBonusType.SuperBonus:
                counter = COUNTER_BONUS1;
                break;
            case LevelBonusType.SuperBonusAndDynamytes:
                counter = COUNTER_BONUS2;
                break;
            case LevelBonusType.Hammer:
                counter = COUNTER_BONUS_HUMMER;
                break;
            default:
                return;
        }

        var val = GetBonusCount(bonusID);
        if (val > 0)
        {
            IncrementCounter(counter, -1);
        }
    }
}
