// Stand-in for the Kongregate SDK's KongregateManager (namespace Kongregate): the SDK's component,
// made on demand on an object of the current scene (so a new scene starts a new, not yet ready one).
// It becomes ready, and raises eventReady, only when the game can take analytics: right after the
// game server stand-in (BlayFap.BlayFapClient) has raised AllowGameLoad(true) and the game's load
// handlers have run (BlayFapClient calls OnGameLoadAllowed). eventInitializing is never raised.
using System;
using UnityEngine;

namespace Kongregate
{
    public class KongregateManager : MonoBehaviour
    {
        static KongregateManager instance;
        bool ready;

        public static event Action eventReady;
        public static event Action eventInitializing;

        public static KongregateManager Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("KongregateManager").AddComponent<KongregateManager>();
                return instance;
            }
        }

        internal static bool Ready { get { return instance != null && instance.ready; } }

        internal static void OnGameLoadAllowed()
        {
            var manager = Instance;
            if (manager.ready) return;
            manager.ready = true;
            Debug.Log("Kongregate: ready (environment " + (KongregateAPI.Settings.AdjustEnvironment ?? "default") + ")");
            if (eventReady != null) eventReady();
        }
    }
}
