using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded ads over Unity Ads: one ad per DelayBetweenAds seconds, and a watched ad gives
/// rewardCrystals crystals. Raises "OnAdsShown" when an ad ends.
/// </summary>
public class AdsMediationBehaviour : MonoBehaviour
{
    static AdsMediationBehaviour instance;

    public float delayBetweenAds = 60f;
    public int rewardCrystals = 5;

    public static AdsMediationBehaviour Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AdsMediation").AddComponent<AdsMediationBehaviour>();
                DontDestroyOnLoad(instance.gameObject);
            }

            return instance;
        }
    }

    public float DelayBetweenAds
    {
        get { return delayBetweenAds; }
    }

    public bool IsAnyAdPartnershipAvailable()
    {
        return Advertisement.isInitialized;
    }

    public bool CanShowRewardedAds()
    {
        long last = GameData.instance.lastTimeRewardedAdsShown;
        // lastTimeRewardedAdsShown is in Unix seconds; -1 means never.
        return IsAnyAdPartnershipAvailable() && Advertisement.IsReady() && (last < 0 || Now() - last >= delayBetweenAds);
    }

    /// <summary>
    /// Returns true if an ad was started.
    /// </summary>
    public bool ShowRewardedAds()
    {
        if (!CanShowRewardedAds())
        {
            return false;
        }

        var options = new ShowOptions();
        options.resultCallback = OnAdShowResult;
        Advertisement.Show(options);
        return true;
    }

    void OnAdShowResult(ShowResult result)
    {
        // Only an ad watched to the end is rewarded and starts the delay until the next one.
        if (result == ShowResult.Finished)
        {
            GameData.instance.shownRewardedAdsCount++;
            GameData.instance.lastTimeRewardedAdsShown = Now();
            GameData.instance.AddCrystals(rewardCrystals);
        }

        SimpleEvents.Raise("OnAdsShown");
    }

    static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
