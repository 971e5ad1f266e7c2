// Stand-in for the Kongregate SDK's KongregateAPI (global namespace). Not a Kongregate build: GetAPI()
// is never null; it is ready once KongregateManager says so (after the game's load, see there);
// analytics events, purchases and stats are kept in memory (Kongregate.AnalyticsRecorder, StatsRecorder)
// and logged. Nothing is sent anywhere.
using Kongregate;
using UnityEngine;

public class KongregateAPI
{
    static readonly KongregateAPI api = new KongregateAPI();

    public static KongregateAPI GetAPI() { return api; }

    public static class Settings
    {
        public static string AdjustEnvironment;
    }

    readonly AnalyticsRecorder analytics = new AnalyticsRecorder();
    readonly MobileStandIn mobile = new MobileStandIn();
    readonly StatsRecorder stats = new StatsRecorder();

    public IAnalytics Analytics { get { return analytics; } }
    public IMobile Mobile { get { return mobile; } }
    public IStats Stats { get { return stats; } }

    public bool IsReady() { return KongregateManager.Ready; }

    public void OnPause() { Debug.Log("Kongregate: paused"); }
    public void OnResume() { Debug.Log("Kongregate: resumed"); }
}
