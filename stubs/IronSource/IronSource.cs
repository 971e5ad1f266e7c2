// Stand-in for the IronSource ads SDK (global namespace: IronSource, IronSourceEvents,
// IronSourcePlacement). This machine has no ad network: no rewarded video is ever available, so the
// availability event is never raised and the game takes its own "no ad available" path.
using System;
using UnityEngine;

public class IronSource
{
    static readonly IronSource agent = new IronSource();
    public static IronSource Agent { get { return agent; } }

    public void init(string appKey)
    {
        Debug.Log("IronSource: started without an ad network (app key " + appKey + ")");
    }

    public void showRewardedVideo(string placementName)
    {
        // Never available, so nothing is shown and no reward follows.
        Debug.Log("IronSource: no rewarded video available for " + placementName);
    }

    public void onApplicationPause(bool isPaused)
    {
        Debug.Log("IronSource: " + (isPaused ? "paused" : "resumed"));
    }
}

public class IronSourcePlacement
{
}

public static class IronSourceEvents
{
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;

    /// <summary>Removes every handler of onRewardedVideoAdRewardedEvent.</summary>
    public static void ClearOnRewardedVideoAdRewardedEvent()
    {
        onRewardedVideoAdRewardedEvent = null;
    }
}
