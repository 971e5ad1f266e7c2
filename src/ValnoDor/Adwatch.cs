/*
 * Runs a wall of three rewarded-video offers: index 0 extends a timed boost, 1 grants taiyaki and
 * 2 pulls a basic gacha basket. Start wires each row under Dialog/Ads to WatchAd with its index,
 * and Update refreshes the buttons and countdowns every frame from three cooldown times. WatchAd
 * records analytics, then either plays a video through IronSource or, with no network, calls
 * CompleteAd directly. CompleteAd opens the Reward panel, whose button calls ClaimAd, which grants
 * the reward, stamps the time and persists it. LoadState reads the stored times and subscribes to
 * availability changes, and OnDestroy removes that subscription.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
public class Adwatch : MonoBehaviour
{
    /// <summary>
    /// Static flag set by OnAdAvailable from the IronSource availability event; WatchAd reads it to
    /// choose between playing a video and skipping straight to the reward.
    /// </summary>
    public static bool AdNetworkAvailable;
    public Sprite[] RewardIcons;
    Transform[] Ads;
    DateTime lastTaiyakiBoost = new DateTime();
    DateTime lastBasket = new DateTime();
    /// <summary>
    /// Moment the boost ends; each boost claim adds boostIncrement to it.
    /// </summary>
    DateTime boostEndTime = DateTime.UtcNow;
    TimeSpan taiyakiCooldown = TimeSpan.FromHours(4);
    TimeSpan basketCooldown = TimeSpan.FromHours(4);
    TimeSpan maxBoost = TimeSpan.FromHours(24);
    TimeSpan boostIncrement = TimeSpan.FromHours(4);
    bool adAvailable = true;

    public DateTime BoostEndTime
    {
        get { return boostEndTime; }
    }

    private void Start()
    {
        Transform adsTransform = transform.Find("Dialog/Ads");
        Ads = new Transform[adsTransform.childCount];
        for (int i = 0; i < Ads.Length; ++i)
        {
            // Copies the loop variable so each listener captures its own index instead of the
            // value i has after the loop.
            int adIndex = i;
            Ads[i] = adsTransform.GetChild(i);
            Ads[i].Find("Watch Button").GetComponent<Button>().onClick.AddListener(() => WatchAd(adIndex));
            Ads[i].Find("Title/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(string.Format("Ads_Ad{0}_Title", i));
            Ads[i].Find("Description/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(string.Format("Ads_Ad{0}_Description", i));
        }
    }

    private void OnEnable()
    {
        // While this tutorial flag bit is clear, each time the dialog is enabled it starts the
        // ad-watch tutorial.
        if ((Tutorial.TutorialState & 262144) == 0)
        {
            GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().AdWatchTutorial(1);
        }
    }

    public bool AdAvailable
    {
        get
        {
            // The boost offer is ready once the boost ends less than maxBoost - boostIncrement
            // (20h) from now. For example, a boost ending in 21h gives end - 24h + 4h = now + 1h,
            // so it is not ready yet. This keeps the boost at most 24h ahead.
            DateTime[] cooldowns = new DateTime[]
            {
                boostEndTime - maxBoost + boostIncrement,
                lastTaiyakiBoost + taiyakiCooldown,
                lastBasket + basketCooldown
            };
            for (int i = 0; i < cooldowns.Length; ++i)
            {
                // True as soon as any one offer has passed its cooldown.
                if (adAvailable && DateTime.UtcNow > cooldowns[i])
                {
                    return true;
                }
            }
            return false;
        }
    }

    private void Update()
    {
        DateTime[] cooldowns = new DateTime[]
        {
            boostEndTime - maxBoost + boostIncrement,
            lastTaiyakiBoost + taiyakiCooldown,
            lastBasket + basketCooldown
        };
        // Row i pairs with cooldowns[i], and the loop stops at the shorter of the two arrays.
        for (int i = 0; i < Ads.Length && i < cooldowns.Length; ++i)
        {
            // Buttons
            bool ready = adAvailable && DateTime.UtcNow > cooldowns[i];
            // The time left is negative once the cooldown has passed, but it is only shown in the branch
            // where it is still running.
            TimeSpan remaining = cooldowns[i] - DateTime.UtcNow;
            Ads[i].transform.Find("Watch Button").GetComponent<Button>().interactable = ready;
            Ads[i].transform.Find("Watch Button/Text").GetComponent<TMP_Text>().text = ready ? Localization.GetTextFromToken("Ads_Available") : Localization.GetTextFromToken("Ads_Unavailable");
            // The countdown is shown only while the network is available but the cooldown has not
            // yet passed.
            if (!ready && adAvailable)
            {
                Ads[i].transform.Find("Next Ad/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("Ads_NextAd"), 
                    remaining.Hours.ToString(), 
                    remaining.Minutes.ToString("D2"), 
                    remaining.Seconds.ToString("D2"));
            }
            else if (adAvailable)
            {
                Ads[i].transform.Find("Next Ad/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Ads_WatchAd");
            }
            else
            {
                Ads[i].transform.Find("Next Ad/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Ads_Checkback");
            }
        }

        // Boost
        if (boostEndTime > DateTime.UtcNow)
        {
            TimeSpan remaining = boostEndTime - DateTime.UtcNow;
            Ads[0].transform.Find("Timer/Text").GetComponent<TMP_Text>().text =
                string.Format(Localization.GetTextFromToken("Ads_Active"), remaining.Hours.ToString(), remaining.Minutes.ToString("D2"), remaining.Seconds.ToString("D2"));
        }
        else
        {
            Ads[0].transform.Find("Timer/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Ads_Inactive_Boost");
        }
    }

    void WatchAd(int ad)
    {
        string placementName = "Unknown_Ad";
        if (ad == 0)
        {
            placementName = "Mega_Boost";
        }
        else if (ad == 1)
        {
            placementName = "Taiyaki_Ads";
        }
        else if (ad == 2)
        {
            placementName = "Basket_Ads";
        }
        var Kong = KongregateAPI.GetAPI();
        if (Kong != null && Kong.IsReady())
        {
            Kong.Analytics.AddEvent("ad_start", new Dictionary<string, object> { { "ad_type", "Rewarded Video" }, { "context_of_offer", "Ad Wall" }, { "placement_name", placementName } });
        }
        if (AdNetworkAvailable)
        {
            // Drops earlier handlers so that only this ad's CompleteAd runs when the reward event
            // fires. Without this, each earlier click would also grant its own reward.
            IronSourceEvents.ClearOnRewardedVideoAdRewardedEvent();
            IronSourceEvents.onRewardedVideoAdRewardedEvent +=
                (placement) => CompleteAd(ad);
            IronSource.Agent.showRewardedVideo(placementName);
        }
        else
        {
            // With no ad network, the notice is shown and the ad still completes, so the reward is
            // granted without a video.
            GameState.CurrentState.transform.Find("Popups/No Ad Available").gameObject.SetActive(true);
            CompleteAd(ad);
        }
    }

    private void CompleteAd(int ad)
    {
        var Kong = KongregateAPI.GetAPI();
        if (Kong != null && Kong.IsReady())
        {
            string rewardToken = "Unknown Reward";
            switch (ad)
            {
                case 0:
                    rewardToken = "Boost";
                    break;
                case 1:
                    rewardToken = "Bonus Taiyaki";
                    break;
                case 2:
                    rewardToken = "Basic Basket";
                    break;
            }

            Kong.Analytics.AddEvent("ad_end", new Dictionary<string, object> { { "reward", rewardToken }, { "ad_type", "Rewarded Video" }, { "context_of_offer", "Ad Wall" } });
        }
        // Reached either from the IronSource reward event or directly from WatchAd when no network
        // is available.
        Debug.Log("Completed ad " + ad);
        if(BlayFap.BlayFapClient.LoggedIn)
        {
            BlayFap.BlayFapClient.Instance.AddApiCount("AndroidAd");
        }

        var reward = transform.Find("Reward");
        reward.Find("Reward/Title/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(string.Format("Ads_Ad{0}_Title", ad));
        reward.Find("Reward/Icon/Image").GetComponent<Image>()     .sprite = RewardIcons[ad];
        // Clears the previous handler so the button claims only the ad that was just completed.
        reward.Find("Reward/Claim Button").GetComponent<Button>().onClick.RemoveAllListeners();
        reward.Find("Reward/Claim Button").GetComponent<Button>().onClick.AddListener(() => ClaimAd(ad));
        reward.gameObject.SetActive(true);
        transform.Find("Dialog").gameObject.SetActive(false);
    }

    public void ClaimAd(int ad)
    {
        switch (ad)
        {
            case 0:
                // An expired boost restarts from now, while an active one is extended; 3h left
                // becomes 7h.
                if (boostEndTime < DateTime.UtcNow)
                {
                    boostEndTime = DateTime.UtcNow + boostIncrement;
                }
                else
                {
                    boostEndTime += boostIncrement;
                }
                break;
            case 1:
                // The integer overload of Range excludes its upper bound, so the reward is 5 to
                // 25.
                int reward = UnityEngine.Random.Range(5, 26);
                GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value += reward;
                Utilities.Popups.DisplayItemAwarded(reward);
                lastTaiyakiBoost = DateTime.UtcNow;
                break;
            case 2:
                GachaSystem gachaSystem = GameState.CurrentState.transform.Find("Gacha Panel").GetComponent<Gacha>().GachaSystem;
                GachaSystem.RolledReward[] gachaRewards = gachaSystem.Pull(GachaBasket.Basic, false);
                // The rolled rewards are passed to the Gacha popup; while it is active,
                // AchievementEarned holds back new toasts.
                GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(gachaRewards, GachaBasket.Basic);
                lastBasket = DateTime.UtcNow;
                break;
        }
        // Writes the new timestamps to PlayerPrefs before the general game save is queued.
        StoreState();
        GameState.CurrentState.QueueSave();
        transform.Find("Reward").gameObject.SetActive(false);
        transform.Find("Dialog").gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnAdAvailable;
    }

    private void OnAdAvailable(bool available)
    {
        adAvailable = true;
        // The event's argument updates only the static network flag.
        AdNetworkAvailable = available;
    }

    public void StoreState()
    {
        // ToBinary keeps the DateTimeKind, so FromBinary in LoadState restores the same instant.
        PlayerPrefs.SetLong("AD_TAIYAKI", lastTaiyakiBoost.ToBinary());
        PlayerPrefs.SetLong("AD_BASKET", lastBasket.ToBinary());
        PlayerPrefs.SetLong("AD_BOOST", boostEndTime.ToBinary());
    }

    public void LoadState()
    {
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnAdAvailable;
        // Fallback for keys not yet stored: a date long past, so every cooldown has already
        // elapsed and the boost counts as expired.
        long defaultValue = new DateTime(1987, 2, 9).ToBinary();
        lastTaiyakiBoost = DateTime.FromBinary(PlayerPrefs.GetLong("AD_TAIYAKI", defaultValue));
        lastBasket = DateTime.FromBinary(PlayerPrefs.GetLong("AD_BASKET", defaultValue));
        boostEndTime = DateTime.FromBinary(PlayerPrefs.GetLong("AD_BOOST", defaultValue));
    }
}
}
