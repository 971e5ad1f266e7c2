// Stand-in for BlayFap.BlayFapClient, the client of the game's own login and cloud-save server. It
// answers on this machine, with no network:
// - login: SetupBlayFap returns at once; on the next frame (Host.NextFrame, after the caller has
//   subscribed) the player logs in with an id kept in a local file, OnBlayFapLogin is raised, then
//   AllowGameLoad(true), then the Kongregate stand-in is told the game can take analytics.
//   The file is the environment variable VALNODOR_BLAYFAP, else "<PlayerPrefs file>.blayfap" when
//   VALNODOR_PLAYERPREFS is set, else the id is kept in memory for the process.
// - UpdateUserSession is acknowledged with the request's sequence id and this login's session id;
//   ConsumeUserVirtualCurrency consumes nothing; receipt validation is refused; there is no Google Play
//   account to link; API counts are kept in memory.
// The client lives on an object of the current scene, so a new scene starts logged out.
using System;
using System.Collections.Generic;
using System.IO;
using BlayFapShared;
using UnityEngine;

namespace BlayFap
{
    public class BlayFapClient : MonoBehaviour
    {
        static BlayFapClient instance;
        static ulong idInMemory;

        public static BlayFapClient Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("BlayFapClient").AddComponent<BlayFapClient>();
                return instance;
            }
        }

        public static bool LoggedIn { get { return instance != null && instance.loggedIn; } }
        public static ulong BlayFapId { get { return instance != null ? instance.playerId : 0; } }
        public static DateTime LoginTime { get { return instance != null ? instance.loginTime : DateTime.MinValue; } }

        public event Action<LoginResponse> OnBlayFapLogin;
        public event Action<bool> AllowGameLoad;

        bool loggedIn;
        ulong playerId;
        ulong sessionId;
        DateTime loginTime;
        readonly Dictionary<string, int> apiCounts = new Dictionary<string, int>();

        public void SetupBlayFap(bool flag)
        {
            Host.NextFrame(Login);
        }

        void Login()
        {
            if (this == null) return; // the scene was left before the answer came
            playerId = PlayerId();
            sessionId = (ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
            loginTime = DateTime.UtcNow;
            loggedIn = true;
            Debug.Log("BlayFap: logged in as " + playerId.ToString("X"));
            if (OnBlayFapLogin != null) OnBlayFapLogin(new LoginResponse { BlayFapId = playerId });
            if (AllowGameLoad != null) AllowGameLoad(true);
            Kongregate.KongregateManager.OnGameLoadAllowed();
        }

        static ulong PlayerId()
        {
            string path = Environment.GetEnvironmentVariable("VALNODOR_BLAYFAP");
            string prefs = Environment.GetEnvironmentVariable("VALNODOR_PLAYERPREFS");
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(prefs)) path = prefs + ".blayfap";

            if (string.IsNullOrEmpty(path))
            {
                if (idInMemory == 0) idInMemory = (ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
                return idInMemory;
            }
            ulong id = 0;
            if (File.Exists(path))
            {
                ulong.TryParse(File.ReadAllText(path).Trim(), System.Globalization.NumberStyles.HexNumber, null, out id);
            }
            if (id == 0)
            {
                id = (ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
                File.WriteAllText(path, id.ToString("X") + "\n");
            }
            return id;
        }

        public void ConsumeUserVirtualCurrency(ConsumeUserVirtualCurrencyRequest request, Action<ConsumeUserVirtualCurrencyResponse> onComplete)
        {
            // No refunds are ever granted on this machine, so there is nothing to consume.
            onComplete(new ConsumeUserVirtualCurrencyResponse());
        }

        public void UpdateUserSession(UpdateUserSessionRequest request, Action<UpdateUserSessionResponse> onComplete)
        {
            Debug.Log("BlayFap: session " + request.SequenceID + " saved (" + (request.Session ?? "").Length + " characters)");
            onComplete(new UpdateUserSessionResponse { SequenceID = request.SequenceID, SessionID = sessionId });
        }

        public void ValidateGooglePlayReceipt(ValidateGooglePlayReceiptRequest request, Action<ValidateReceiptResponse> onComplete)
        {
            RefuseReceipt(onComplete);
        }

        public void ValidateItunesReceipt(ValidateItunesReceiptRequest request, Action<ValidateReceiptResponse> onComplete)
        {
            RefuseReceipt(onComplete);
        }

        static void RefuseReceipt(Action<ValidateReceiptResponse> onComplete)
        {
            Debug.Log("BlayFap: receipt validation refused, no store can confirm a payment here");
            onComplete(new ValidateReceiptResponse { Error = new BlayFapResponseError { ErrorType = BlayFapResponseError.BlayFapError.ReceiptRefused } });
        }

        public void AddApiCount(string api)
        {
            int count;
            apiCounts.TryGetValue(api, out count);
            apiCounts[api] = ++count;
            Debug.Log("BlayFap: " + api + " count " + count);
        }

        /// <summary>There is no Google Play account on this machine, so the player is never linked.</summary>
        public bool LinkedToGooglePlay()
        {
            return false;
        }

        public void UnlinkGooglePlay(Action<bool> onComplete)
        {
            onComplete(true);
        }

        public void LinkGooglePlay(bool flag, Action onSuccess, Action<BlayFapResponseError.BlayFapError, string> onError)
        {
            onError(BlayFapResponseError.BlayFapError.GooglePlayNotSignedIn, null);
        }
    }
}
