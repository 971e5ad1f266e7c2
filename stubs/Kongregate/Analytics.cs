// Stand-in for the Kongregate SDK's analytics, mobile panel and stats (namespace Kongregate: IAnalytics,
// IMobile, IStats as KongregateAPI hands them out). Everything is kept in memory and logged; the common
// props callback is asked for its props on UpdateCommonProps and on each event, as the SDK does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kongregate
{
    public interface IAnalytics
    {
        void AddEvent(string name, Dictionary<string, object> fields);
        void StartPurchase(string productId, int quantity, Dictionary<string, object> fields);
        void FinishPurchase(string result, string data, Dictionary<string, object> fields);
        void FinishPurchase(string result, string data, Dictionary<string, object> fields, string signature);
        void SetCommonPropsCallback(Func<Dictionary<string, object>> callback);
        void UpdateCommonProps();
    }

    public interface IMobile
    {
        void ButtonHide();
        void OpenKongregateWindow();
    }

    public interface IStats
    {
        void Submit(string statName, long value);
    }

    public class AnalyticsRecorder : IAnalytics
    {
        /// <summary>Events in the order sent: name, then the event's fields over the common props.</summary>
        public readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();
        /// <summary>Purchases in the order reported, one line each: "start ..." or "finish RESULT ...".</summary>
        public readonly List<string> Purchases = new List<string>();

        Func<Dictionary<string, object>> commonPropsCallback;
        Dictionary<string, object> commonProps = new Dictionary<string, object>();

        public void AddEvent(string name, Dictionary<string, object> fields)
        {
            UpdateCommonProps();
            var sent = new Dictionary<string, object>(commonProps);
            if (fields != null) foreach (var field in fields) sent[field.Key] = field.Value;
            Events.Add(new KeyValuePair<string, Dictionary<string, object>>(name, sent));
            Debug.Log("Kongregate: event " + name + " " + Describe(fields));
        }

        public void StartPurchase(string productId, int quantity, Dictionary<string, object> fields)
        {
            Record("start " + productId + " x" + quantity + " " + Describe(fields));
        }

        public void FinishPurchase(string result, string data, Dictionary<string, object> fields)
        {
            Record("finish " + result + " " + data + " " + Describe(fields));
        }

        public void FinishPurchase(string result, string data, Dictionary<string, object> fields, string signature)
        {
            Record("finish " + result + " " + data + " " + Describe(fields) + " signature " + signature);
        }

        public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback)
        {
            commonPropsCallback = callback;
        }

        public void UpdateCommonProps()
        {
            if (commonPropsCallback != null) commonProps = commonPropsCallback() ?? new Dictionary<string, object>();
        }

        void Record(string line)
        {
            Purchases.Add(line);
            Debug.Log("Kongregate: purchase " + line);
        }

        static string Describe(Dictionary<string, object> fields)
        {
            return fields == null ? "{}" : "{" + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)) + "}";
        }
    }

    class MobileStandIn : IMobile
    {
        public void ButtonHide() { Debug.Log("Kongregate: button hidden"); }
        public void OpenKongregateWindow() { Debug.Log("Kongregate: not a Kongregate build, no window to open"); }
    }

    public class StatsRecorder : IStats
    {
        /// <summary>The last value submitted for each stat.</summary>
        public readonly Dictionary<string, long> Submitted = new Dictionary<string, long>();

        public void Submit(string statName, long value)
        {
            Submitted[statName] = value;
            Debug.Log("Kongregate: stat " + statName + " = " + value);
        }
    }
}
