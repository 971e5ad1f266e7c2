/*
 * Runs the game's top-level scene controller: it loads asset bundles, the locale and the
 * flat-buffer universe data, then waits for the login client's load permission before building
 * resource state from PlayerPrefs and starting each game system. After loading, Update advances
 * every subscribed IUpdateable with a wall-clock time step and the current multiplier, refreshes
 * alerts, and flushes queued saves to PlayerPrefs. Every few local saves, and on each
 * high-priority save, the saved prefs are also exported to the server. Resource values live in
 * ResourceMap as reactive properties whose listeners write PlayerPrefs and drive the UI. Those
 * listeners are kept in disposable lists so reloading or destroying the scene detaches them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using ValnoDor;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Kongregate;
using BlayFap;
using BlayFapShared;
using System.Linq;
using AssetBundles;
using IAnalytics = Kongregate.IAnalytics;

namespace ValnoDor {

    public class GameState : MonoBehaviour {

        /// <summary>
        /// Prefix for the per-resource PlayerPrefs keys, so a resource with id 12 is stored under
        /// "R_12".
        /// </summary>
        private const string RESOURCE_SAVE_KEY = "R_";

        /// <summary>
        /// The byte values (Kitty 0 to Store 5) are used as bottom-bar child indices in Start and
        /// SelectPanel, so the enum order must match the order of the buttons in the hierarchy.
        /// </summary>
        public enum Panel : byte {
            Kitty,
            Crafts,
            Jobs,
            Gacha,
            Prestige,
            Store
        }

        /// <summary>
        /// Shared parsed game data, set once by InitializeUniverse and read through Universe or
        /// directly by InitState and InitTreats.
        /// </summary>
        private static UniverseModel universe;

        /// <summary>
        /// Assigned in Start; static helpers and the analytics callback reach the live instance
        /// through it, so it is null until the scene has started.
        /// </summary>
        public static GameState CurrentState;

        /// <summary>
        /// Keyed by resource id; InitState rebuilds it from the universe, and LoadState then fills
        /// each entry from PlayerPrefs and attaches save and UI listeners.
        /// </summary>
        public Dictionary<short, ReactiveProperty<double>> ResourceMap = new Dictionary<short, ReactiveProperty<double>>();
        /// <summary>
        /// Time budget values whose changes update the top-bar labels and the free-time text wired
        /// up in Start.
        /// </summary>
        public ReactiveProperty<int> TotalTime = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> JobTime = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> PlayTime = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> CraftTime = new ReactiveProperty<int>(0);
        /// <summary>
        /// Becomes true only at the end of the load chain in Start and false again in OnDestroy;
        /// Update does nothing until it is true.
        /// </summary>
        public ReactiveProperty<bool> GameLoaded = new ReactiveProperty<bool>();

        /// <summary>
        /// Returns null and logs an error when called before Start has set CurrentState.
        /// </summary>
        public static Audio GetAudioComponent()
        {
            if (CurrentState != null) {
                return CurrentState.GetComponent<Audio>();
            }
            
            Debug.LogError("Tried to get audio component before the game was initialized.");
            return null;
        }

        public static AssetBundleManager AssetManager;

        public Store Store;
        public GiftShopManager GiftShopManager = new GiftShopManager();

        /// <summary>
        /// Cached lookups of top-bar labels; the 999 passed in Start is a value handed to each
        /// cached text object.
        /// </summary>
        private CachedTextObject<int> textPlayTime, textJobTime, textCraftTime;
        private CachedObject<TMPro.TMP_Text> textMoney, textFreeTime;
        private TMPro.TMP_Text textBells, textTaiyaki;
        private Button[] navButtons;
        
        /// <summary>
        /// Lazily resolved panel transforms used by SelectPanel to show exactly one panel at a
        /// time.
        /// </summary>
        private CachedObject<Transform> kittyPanel, craftPanel, jobPanel, gachaPanel, prestigePanel, storePanel, sideBar;

        private Adwatch adwatch;
        public bool FirstSession = false;
        
        /// <summary>
        /// Previous frame's wall-clock time, used by Update to measure real elapsed seconds rather
        /// than frame time.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        /// <summary>
        /// Holds the load-permission handler added in Start so OnDestroy can remove that same
        /// delegate instance.
        /// </summary>
        private Action<bool> allowGameLoad;

        private Achievements achievements;
        private Catsanova catsanova;

        /// <summary>
        /// Accumulates elapsed seconds so Update can add one minute to TOTALTIME each time it
        /// passes 60.
        /// </summary>
        private float seconds;

        private GameObject gachaAlert, adAlert, cativityAlert;
        private Cativities cativities;

        private Tutorial tutorial;

        public DateTime SaveDateTime { get; private set; }

        /// <summary>
        /// Hours not assigned to any activity, e.g. a total of 8 with job 3, play 2 and craft 1
        /// leaves 2.
        /// </summary>
        public int FreeTime { get { return TotalTime.Value - JobTime.Value - PlayTime.Value - CraftTime.Value; } }

        /// <summary>
        /// Save queue state: saveActions counts local saves since the last cloud upload,
        /// queueSaveTime is the quiet period still to wait, and queueSaveWait is how long the
        /// current request has been pending.
        /// </summary>
        private int saveActions = 0;
        private bool saveQueued = false;
        private bool highPrioritySave = false;
        private float queueSaveTime = 0;
        private float queueSaveWait = 0;

        /// <summary>
        /// Sent with each cloud save and replaced from the server's reply; the sequence number
        /// wraps within a byte.
        /// </summary>
        private byte sequenceId = 0;
        private ulong sessionId = 0;

        /// <summary>
        /// Systems advanced each frame by ProcessTimeStep and asked to record their time by
        /// StoreState.
        /// </summary>
        private List<IUpdateable> updates = new List<IUpdateable>();
        /// <summary>
        /// Handles for listeners added by LoadState and SubscribeCatsanova, disposed before
        /// re-adding and on destroy so listeners never stack.
        /// </summary>
        private DisposableList resourceMonitoringDisposables = new DisposableList();
        private DisposableList catsanovaDisposables = new DisposableList();

        /// <summary>
        /// Ignores an object that is already subscribed, so each IUpdateable is stepped at most
        /// once per frame.
        /// </summary>
        public void Subscribe(IUpdateable update)
        {
            if (!updates.Contains(update))
            {
                updates.Add(update);
            }
        }

        /// <summary>
        /// Only logs when the object was not in the list; nothing throws.
        /// </summary>
        public void Unsubscribe(IUpdateable update)
        {
            if (!updates.Remove(update))
            {
                Debug.LogFormat("Tried to remove IUpdateable {0}, but it had never been subscribed.", update);
            }
        }

        /// <summary>
        /// Set after the universe bundle request finishes; Update also waits on it.
        /// </summary>
        public static ReactiveProperty<bool> UniverseReady = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Logs an error when the data buffer is not loaded yet but still returns the unloaded
        /// value.
        /// </summary>
        public static UniverseModel Universe
        {
            get
            {
                // A FlatBuffers table with no buffer means InitializeUniverse has not finished.
                if (universe.ByteBuffer == null)
                {
                    Debug.LogError("Universe was queried before it was loaded.");
                }
                return universe;
            }
        }

        /// <summary>
        /// Creates the shared asset manager once; later calls skip initialization and invoke the
        /// callback right away.
        /// </summary>
        public static void InitializeAssetManager(Action onComplete)
        {
            if (AssetManager != null)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }

            // Blocking prioritization is set before Initialize so the bundle requests made during
            // startup use it.
            AssetManager = new AssetBundleManager();
            AssetManager.SetPrioritizationStrategy(AssetBundleManager.PrioritizationStrategy.BlockingAll);
            AssetManager.SetBaseUri("//bundles.game.example/AssetBundles/0.1");
            // The locale is loaded whatever the success value, and onComplete runs only after the
            // locale has finished loading.
            AssetManager.Initialize(delegate (bool success) {
                // The saved language setting is read as an int and cast to the locale enum, with 0
                // used when nothing is saved.
                Localization.LoadLocale((Localization.Locale)PlayerPrefs.GetInt("SettingsLanguage", 0), () => {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            });
        }

        /// <summary>
        /// Loads the universe data from the "gamedata" bundle once; later calls only run the
        /// callback. Requires InitializeAssetManager to have finished.
        /// </summary>
        public static void InitializeUniverse(Action onComplete) {

            // Returns without invoking onComplete, so a caller chained on it never continues.
            if (AssetManager == null)
            {
                Debug.Log("AssetManager was not initialized.");
                return;
            }

            // UniverseReady is only set inside the bundle callback, so two calls made before it
            // fires each request the bundle.
            if (!UniverseReady.Value)
            {
                // The bundle is unloaded after parsing, so the universe buffer is built from the
                // text asset's byte array read beforehand.
                AssetManager.GetBundle("gamedata", (AssetBundle bundle) =>
                {
                    if (bundle == null)
                    {
                        Debug.Log("Could not load 'gamedata' bundle.");
                    }
                    else
                    {
                        var textAsset = bundle.LoadAsset<TextAsset>("Universe");
                        // Wraps the raw bytes of the "Universe" text asset as a flat buffer and
                        // reads the root table from it.
                        universe = UniverseModel.GetRootAsUniverseModel(new FlatBuffers.ByteBuffer(textAsset.bytes));
                        AssetManager.UnloadBundle(bundle);
                    }

                    // Runs before UniverseReady is set, and also when the bundle failed to load,
                    // leaving universe unparsed.
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    UniverseReady.Value = true;

                });
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        /// <summary>
        /// The changed value is ignored; the label is rebuilt from FreeTime and TotalTime, giving
        /// text like "2/8".
        /// </summary>
        private void UpdateFreeTime(int value) {
            textFreeTime.Object.text = FreeTime + "/" + TotalTime.Value;
        }

        // Use this for initialization
        private void Start() {
            // Everything here up to the asset manager chain runs synchronously on scene start;
            // game state is only built later, once the login client allows it.
            Application.targetFrameRate = 60;
            CurrentState = this;
            Store = new Store();
            textFreeTime = new CachedObject<TMP_Text>(gameObject, "UI/Top Bar/Time/Free Time");
            textPlayTime = new CachedTextObject<int>(gameObject, "UI/Top Bar/Time/Play Time", 999);
            textJobTime = new CachedTextObject<int>(gameObject, "UI/Top Bar/Time/Job Time", 999);
            textCraftTime = new CachedTextObject<int>(gameObject, "UI/Top Bar/Time/Craft Time", 999);
            adwatch = transform.Find("Popups/Adwatch").GetComponent<Adwatch>();

            // Each time value drives its own label plus the shared free-time label; TotalTime only
            // affects the free-time text.
            PlayTime += textPlayTime.SetValue;
            PlayTime += UpdateFreeTime;

            JobTime += textJobTime.SetValue;
            JobTime += UpdateFreeTime;

            CraftTime += textCraftTime.SetValue;
            CraftTime += UpdateFreeTime;

            TotalTime += UpdateFreeTime;

            textMoney = new CachedObject<TMP_Text>(gameObject, "UI/Top Bar/Currency/Money");

            textBells = transform.Find("UI/Top Bar/Currency/Bells").GetComponent<TMP_Text>();
            textTaiyaki = transform.Find("UI/Top Bar/Currency/Taiyaki").GetComponent<TMP_Text>();

            kittyPanel = new CachedObject<Transform>(gameObject, "Kitty Panel");
            craftPanel = new CachedObject<Transform>(gameObject, "Craft Panel");
            jobPanel = new CachedObject<Transform>(gameObject, "Job Panel");
            gachaPanel = new CachedObject<Transform>(gameObject, "Gacha Panel");
            prestigePanel = new CachedObject<Transform>(gameObject, "Prestige Panel");
            storePanel = new CachedObject<Transform>(gameObject, "Store Panel");
            sideBar = new CachedObject<Transform>(gameObject, "UI/Side Bar");
            
            // Bottom-bar child i selects Panel i, so the children must stay in enum order.
            var bottomBar = transform.Find("UI/Bottom Bar");
            navButtons = new Button[bottomBar.childCount];
            for (int i = 0; i < navButtons.Length; i++)
            {
                // Copied per iteration so each click handler captures its own index rather than
                // the loop variable.
                int panel = i;
                navButtons[i] = bottomBar.GetChild(i).GetComponent<Button>();
                navButtons[i].onClick.AddListener(() => SelectPanel((Panel)panel));
            }

            // A missing save date means StoreState has never run on this device.
            FirstSession = string.IsNullOrEmpty(PlayerPrefs.GetString("GameStateDate"));

            // Startup order: asset manager, then locale, then universe, then the SDK setup below;
            // each step starts only from the previous one's callback.
            InitializeAssetManager(() => {
                InitializeUniverse(() => {

                    // Adds the Kongregate component when it is missing, so the manager is not
                    // given a second one.
                    if (KongregateManager.Instance.GetComponent<Kongregate>() == null)
                    {
                        KongregateManager.Instance.gameObject.AddComponent<Kongregate>();
                    }
                    // InitCommonAnalytics removes itself once the API exists, so the common
                    // properties are registered once.
                    KongregateManager.eventReady += InitCommonAnalytics;

                    IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY");

                    // The login handler is attached before setup is called so it is in place for
                    // the login response.
                    BlayFapClient.Instance.OnBlayFapLogin += OnBlayFapLogin;
                    BlayFapClient.Instance.SetupBlayFap(false);
                    // The handler is kept in allowGameLoad so OnDestroy can detach it; nothing
                    // loads when the flag is false.
                    BlayFapClient.Instance.AllowGameLoad += allowGameLoad = (bool allowLoad) => {
                        if (allowLoad) {
                            // it is time to initialize the game
                            Settings.LoadState();
                            // Settings are loaded before the volume is applied, which reads them.
                            GetComponent<Audio>().SetVolume();
                            // InitState must run before LoadState, because LoadState only restores
                            // resources that already have a ResourceMap entry.
                            InitState();
                            LoadState();
                            CraftManager.InitCrafts();
                            StartCoroutine(transform.Find("Craft Panel").GetComponent<CraftPanel>().InitCraftPrefabs());
                            JobManager.InitJobs();
                            StartCoroutine(transform.Find("Job Panel").GetComponent<JobPanel>().InitJobPrefabs());
                            Store.InitializePurchasing();
                            transform.Find("Store Panel").GetComponent<StorePresenter>().InitializeStore(Store);
                            StartCoroutine(InitTreats());
                            GiftShopManager.Initialize(this);
                            transform.Find("Kitty Panel").GetComponent<Kitties>().Init();
                            transform.Find("Gacha Panel").GetComponent<Gacha>().Init();
                            transform.Find("Popups/Adwatch").GetComponent<Adwatch>().LoadState();
                            transform.Find("Cativities").GetComponent<Cativities>().LoadState();
                            transform.Find("Popups/Daily Reward").GetComponent<DailyRewards>().LoadState();
                            transform.Find("Popups/Achievements").GetComponent<Achievements>().Init();
                            // Runs after all systems have loaded their state, since offline
                            // progress is applied to them; GameLoaded is set afterward so Update
                            // starts only on a fully built state.
                            CalculateOfflineProgress();
                            GameLoaded.Value = true;
                        }
                    };
                });
            });
            // Wired immediately rather than inside the load chain, so this button works before
            // loading finishes.
            transform.Find("Prestige Panel/Information/Interior/Start Container/Start").GetComponent<Button>().onClick.AddListener(() => {
                Utilities.Popups.DisplayNapTime(null);
            });

            // Only players whose tutorial state has reached 64 land on the Kitty panel at start.
            if (Tutorial.TutorialState >= 64)
            {
                SelectPanel(Panel.Kitty);
            }

            KongregateAPI.Settings.AdjustEnvironment = "sandbox";

        }

        /// <summary>
        /// A null response is ignored; an error response opens the server-issues popup and skips
        /// the refund claim.
        /// </summary>
        private void OnBlayFapLogin(LoginResponse response)
        {
            if (response == null)
            {
                return;
            }

            if (response.Error != null)
            {
                Debug.Log("BlayFap login error: " + response.Error.ErrorType);
                transform.Find("Popups/Server Issues").gameObject.SetActive(true);
                return;
            }

            // The player id is shown in uppercase hexadecimal in both dialogs, e.g. 255 becomes
            // "FF".
            transform.Find("Popups/Settings/Dialog/BlayFap ID").GetComponent<TMP_Text>().text = string.Format("Bright Otter ID:\n{0}", response.BlayFapId.ToString("X"));
            transform.Find("Popups/Contact Support/Dialog/BlayFap ID").GetComponent<TMP_Text>().text = string.Format("Your ID: {0}", response.BlayFapId.ToString("X"));

            // The two refund currencies are combined as flags so one request claims both.
            var request = new ConsumeUserVirtualCurrencyRequest() { Currencies = CurrencyType.BellRefunds | CurrencyType.TaiyakiRefunds };
            BlayFapClient.Instance.ConsumeUserVirtualCurrency(request, (ConsumeUserVirtualCurrencyResponse currencyResult) => {
                if (currencyResult.Error == null)
                {
                    // Refund currencies are consumed server-side and added to BELL and TAIYAKI,
                    // then saved so the credit is not lost.
                    if (currencyResult.ConsumedCurrency.TryGetValue(CurrencyType.BellRefunds, out int addedBells))
                    {
                        ResourceMap[Resource.BELL].Value += addedBells;
                    }
                    if (currencyResult.ConsumedCurrency.TryGetValue(CurrencyType.TaiyakiRefunds, out int addedTaiyaki))
                    {
                        ResourceMap[Resource.TAIYAKI].Value += addedTaiyaki;
                    }
                    if (currencyResult.ConsumedCurrency.Count > 0)
                    {
                        QueueSave();
                    }
                }
            });
        }

        /// <summary>
        /// Packs unlocked kitty ids 1 through 30 into an int with id n at bit n - 1, e.g. ids 1 and
        /// 3 give 5; higher ids are left out.
        /// </summary>
        private int GetWave1BitField()
        {
            if (kittyPanel == null || kittyPanel.Object == null)
            {
                kittyPanel = new CachedObject<Transform>(gameObject, "Kitty Panel");
            }

            // Re-resolves the panel when the cache is missing, because analytics can ask for this
            // at any time.
            int bitField = 0;
            foreach (var id in kittyPanel.Object.GetComponent<Kitties>().UnlockedKitties)
            {
                if (id <= 30)
                {
                    bitField |= (1 << (id - 1));
                }
            }

            return bitField;
        }

        /// <summary>
        /// Registers a callback that supplies current player properties to Kongregate analytics; it
        /// returns early until the API exists.
        /// </summary>
        private void InitCommonAnalytics()
        {
            if (KongregateAPI.GetAPI() == null)
            {
                return;
            }

            // Unsubscribed before the rest runs, so a later ready event does not register the
            // properties callback again.
            KongregateManager.eventReady -= InitCommonAnalytics;

            KongregateAPI kg = KongregateAPI.GetAPI();

            Kongregate.SubmitStat("initialized", 1);

            IAnalytics analytics = kg.Analytics;
            
            // The analytics library calls this when it needs the properties, so values are read
            // from CurrentState at that moment and truncated to int.
            analytics.SetCommonPropsCallback(() => {

                int bitField = CurrentState.GetWave1BitField();
                var resources = CurrentState.ResourceMap;

                // Player level adds 1 because the LEVEL resource counts from 0, matching the "Lvl"
                // text set in SubscribeCatsanova.
                var dict = new Dictionary<string, object>
                {
                    {"hard_currency_balance", (int)resources[Resource.BELL].Value},
                    {"hard_currency_bought", (int)resources[Resource.BELLSBOUGHT].Value},
                    {"hard_currency_spent", (int)resources[Resource.BELLSSPENT].Value },
                    {"hard_currency_earned", (int)resources[Resource.BELLSEARNED].Value },

                    {"soft_currency_balance", (int)resources[Resource.TAIYAKI].Value },
                    {"soft_currency_bought", (int)resources[Resource.TAIYAKIBOUGHT].Value },
                    {"soft_currency_spent", (int)resources[Resource.TAIYAKISPENT].Value },
                    {"soft_currency_earned", (int)resources[Resource.TAIYAKIEARNED].Value },

                    {"tutorial_completed", Tutorial.TutorialState >= 64},
                    {"num_prestige", (int)resources[Resource.PRESTIGECOUNT].Value},
                    {"platform", AssetBundles.Utility.GetPlatformName()},
                    {"server_player_id", BlayFapClient.BlayFapId.ToString()},

                    {"soft_currency_2_balance", (int)resources[Resource.SUGARBOOST].Value },
                    {"soft_currency_2_bought", (int)resources[Resource.BOOSTBOUGHT].Value },
                    {"soft_currency_2_earned", (int)resources[Resource.BOOSTEARNED].Value },

                    {"soft_currency_3_balance", (int)resources[Resource.KASH].Value },
                    {"soft_currency_3_earned", (int)resources[Resource.KASHEARNED].Value },
                    {"soft_currency_3_spent", (int)resources[Resource.KASHSPENT].Value },

                    {"player_level", (int)resources[Resource.LEVEL].Value + 1},

                    {"wave1_kitties", bitField}
                };

                Debug.Log("Sending CommonProps");
                
                return dict;
            });
            
            analytics.UpdateCommonProps();
            kg.Mobile.ButtonHide();
        }

        /// <summary>
        /// Detaches everything this scene added to shared objects and resets GameLoaded, so a
        /// reloaded scene starts with no leftover listeners or cached sprites.
        /// </summary>
        private void OnDestroy()
        {
            // The login client and Kongregate may outlive the scene, so this scene's handlers
            // leave them.
            BlayFapClient.Instance.OnBlayFapLogin -= OnBlayFapLogin;
            BlayFapClient.Instance.AllowGameLoad -= allowGameLoad;
            KongregateManager.eventReady -= InitCommonAnalytics;
            // These managers are static, so they are disposed here for a reloaded scene to start
            // afresh.
            JobManager.Dispose();
            CraftManager.Dispose();
            GiftShopManager.Dispose();
            Utilities.IdToSprite.Clear();
            resourceMonitoringDisposables.DisposeAll();
            catsanovaDisposables.DisposeAll();
            PlayTime.RemoveAllListeners();
            JobTime.RemoveAllListeners();
            CraftTime.RemoveAllListeners();
            TotalTime.RemoveAllListeners();
            GameLoaded.Value = false;
        }

        static string GetStreamingAssetsPath()
        {
            return Application.streamingAssetsPath;
        }

        /// <summary>
        /// Forwards pause and resume to the Kongregate API when it exists and to the IronSource
        /// agent in every case.
        /// </summary>
        private void OnApplicationPause(bool pausing)
        {
            KongregateAPI kg = KongregateAPI.GetAPI();
            if (kg != null)
            {
                if (pausing)
                {
                    kg.OnPause();
                } else
                {
                    kg.OnResume();
                }
            }
            
            // Pausing bypasses the save queue and writes state and prefs at once, because the app
            // may not resume.
            if (pausing)
            {
                StoreState();
                PlayerPrefs.Save(); // Always when pausing.
            }
            IronSource.Agent.onApplicationPause(pausing);

            Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0); // Might have overwritten tutorial state while this screen was paused.
            // When the first session resumes after the tutorial has reached 64, FirstSession is
            // cleared and the daily reward state reloads, so this happens at most once.
            if (FirstSession && !pausing && Tutorial.TutorialState >= 64)
            {
                FirstSession = false;
                transform.Find("Popups/Daily Reward").GetComponent<DailyRewards>().LoadState();
            }
        }

        // Update is called once per frame
        void Update() {
            // Nothing runs until both the universe and the saved game have loaded.
            if (!UniverseReady.Value || !GameLoaded.Value)
            {
                return;
            }

            // Components below are looked up once and cached in fields to avoid a hierarchy search
            // every frame.
            if (achievements == null)
            {
                achievements = transform.Find("Popups/Achievements").GetComponent<Achievements>();
            }
            achievements.CheckAchievements(RequirementType.All, false);

            if (catsanova == null)
            {
                catsanova = transform.Find("Popups/Catsanova").GetComponent<Catsanova>();
            }
            catsanova.CheckLevel();

            if (gachaAlert == null)
            {
                gachaAlert = transform.Find("UI/Bottom Bar/Gacha Button/Alert").gameObject;
            }
            // The gacha alert needs a pull to be available, the tutorial state at 64 or more and a
            // level value of at least 3; the ad alert further down needs level 4.
            if (gachaPanel.Object != null)
            {
                gachaAlert.SetActive(gachaPanel.Object.GetComponent<Gacha>().PullAvailable && Tutorial.TutorialState >= 64 && ResourceMap[Resource.LEVEL].Value >= 3);
            }

            if (adAlert == null)
            {
                adAlert = transform.Find("Kitty Panel/Side Bar/Ad Watch Button/Alert").gameObject;
            }
            if (adwatch != null)
            {
                adAlert.gameObject.SetActive(adwatch.AdAvailable && Tutorial.TutorialState >= 64 && ResourceMap[Resource.LEVEL].Value >= 4);
            }

            if (cativityAlert == null)
            {
                cativityAlert = transform.Find("Kitty Panel/Side Bar/Cativities/Alert").gameObject;
            }
            if (cativities == null)
            {
                cativities = transform.Find("Cativities").GetComponent<Cativities>();
            }
            cativities.UpdateCativities();
            if (cativityAlert != null)
            {
                cativityAlert.gameObject.SetActive(cativities.Alert && Tutorial.TutorialState >= 64);
            }

            // Elapsed time comes from the system clock so progress continues to match real time
            // across long frames.
            float dt = (float)(DateTime.Now - lastTime).TotalSeconds;
            // A clock moved backward gives a negative value, so the frame time is used instead.
            if (dt < 0)
            {
                dt = Time.deltaTime;
            }
            lastTime = DateTime.Now;

            // Only one minute is added per frame; any surplus over 60 seconds carries over to
            // later frames.
            if (dt > 0) {
                seconds += dt;
                if (seconds > 60) {
                    ResourceMap[Resource.TOTALTIME].Value += 1;
                    seconds -= 60;
                }
                
                ProcessTimeStep(dt);
            }
            
            // A queued save waits until one second has passed with no new request, 20 seconds in
            // total, or a high-priority request.
            if (saveQueued) {
                queueSaveWait += Time.deltaTime;
                // QueueSave resets this to 1 on every call, so bursts of changes are written once.
                if (queueSaveTime > 0) {
                    queueSaveTime -= Time.deltaTime;
                }
                if (queueSaveTime <= 0 || queueSaveWait > 20 || highPrioritySave) {
                    // The flag is copied before being cleared so the cloud decision below still
                    // sees it.
                    bool highPriority = highPrioritySave;
                    StoreState();
                    saveQueued = false;
                    highPrioritySave = false;
                    queueSaveWait = 0;
                    queueSaveTime = 0;
                    PlayerPrefs.Save(); // Once per queue
                    // Local saves increment saveActions from 0 to 11; the save that finds it at 11
                    // uploads and resets it, so every twelfth save, and each high-priority save,
                    // reaches the server.
                    if (highPriority || saveActions > 10) {
                        saveActions = 0;
                        CloudSave();
                    } else {
                        saveActions++;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the rules of cloud saving.
        /// </summary>
        public void QueueSave() {
            // Also refreshes the Daily Reward popup from its saved state on every request.
            saveQueued = true;
            queueSaveTime = 1;
            transform.Find("Popups/Daily Reward").GetComponent<DailyRewards>().LoadState(); // This updates the Daily Reward screen when it saves.
        }

        /// <summary>
        /// This is a request that surpasses the rules of cloud saving.
        /// </summary>
        public void QueueHighPrioritySave() {
            // Sets the flag and the queue together so the next Update writes and uploads without
            // waiting for the quiet period.
            highPrioritySave = saveQueued = true;
            queueSaveTime = 1;
        }

        /// <summary>
        /// Uploads all exported PlayerPrefs as the session; does nothing when the login client is
        /// not logged in.
        /// </summary>
        public void CloudSave() {

            // The queued local save has already happened, so skipping the upload here loses only
            // the server copy.
            if (!BlayFapClient.LoggedIn) return;

            string session = PlayerPrefs.Export();

            var request = new UpdateUserSessionRequest()
            {
                SequenceID = sequenceId,
                Session = session,
                BlayFapId = BlayFapClient.BlayFapId,
                SessionID = sessionId
            };

            // The next sequence number is taken from the server's reply, so 255 wraps to 0; a
            // reply that never arrives leaves both ids unchanged.
            BlayFap.BlayFapClient.Instance.UpdateUserSession(request, (response) => {
                // response critical to processing results
                sequenceId = (byte)((response.SequenceID + 1) % 256);
                Debug.Log("Saved to sequence " + response.SequenceID + " with session id " + response.SessionID);
                sessionId = response.SessionID;

            });
        }

        /// <summary>
        /// Store the current state to the PlayerPrefs. Is not saved this way, just stored in memory.
        /// </summary>
        private void StoreState() {
            // Saved as the binary form of the UTC time, which CalculateOfflineProgress parses back
            // to measure offline time.
            PlayerPrefs.SetString("GameStateDate", DateTime.UtcNow.ToBinary().ToString());
            PlayerPrefs.SetString("GameStateLoginDate", BlayFapClient.LoginTime.ToBinary().ToString());
            // Empty kitty slots are skipped.
            foreach (var kitty in kittyPanel.Object.GetComponent<Kitties>().ActiveKitties)
            {
                if (kitty != null)
                {
                    kitty.StoreState();
                }
            }
            // Each subscribed system records its current time so offline progress can be measured
            // from it.
            foreach (var update in updates)
            {
                update.SaveCurrentTime();
            }
            transform.Find("Cativities").GetComponent<Cativities>().StoreState();
        }

        /// <summary>
        /// Mirrors every later change of a resource into PlayerPrefs under its prefixed key; the
        /// handle stored in the list removes the listener.
        /// </summary>
        private void MonitorResource(short id, ReactiveProperty<double> value)
        {
            string key = RESOURCE_SAVE_KEY + id;
            ReactiveProperty<double>.Changed monitor = (double v) =>
            {
                PlayerPrefs.SetDouble(key, v);
            };
            // The listener is added after LoadState has assigned the restored value, so the
            // restore itself does not write the prefs again.
            value.AddLateListener(monitor);
            resourceMonitoringDisposables.Add(Disposable.Create(() => {
                value -= monitor;
            }));
        }

        /// <summary>
        /// Creates one zero-valued entry per resource in the universe; entries without data are
        /// skipped, and a repeated id makes Add throw.
        /// </summary>
        private void InitState()
        {
            ResourceMap.Clear();

            for (int i = 0; i < universe.ResourcesLength; i++)
            {
                var resource = universe.Resources(i);
                if (!resource.HasValue) continue;
                
                ResourceMap.Add(resource.Value.Id, new ReactiveProperty<double>(0));
            }
        }

        /// <summary>
        /// Loads treat and currency sprites into the shared id-to-sprite cache, then refreshes
        /// kitty and Catsanova requirements; a missing bundle ends the coroutine before that
        /// refresh.
        /// </summary>
        private IEnumerator InitTreats()
        {
            var bundleRequest = AssetManager.GetBundleAsync("item_sprites");
            yield return bundleRequest;
            
            AssetBundle bundle = bundleRequest.AssetBundle;
            if (bundle == null) { yield break; }

            var treatSprites = bundle.LoadAssetWithSubAssets<Sprite>("TreatAtlas");
            for (int i = 0; i < universe.TreatsLength; i++)
            {
                var treat = universe.Treats(i).Value;
                
                if (!string.IsNullOrEmpty(treat.SpriteKey))
                {
                    // The sprite key must hold a colon followed by an integer atlas index, e.g. a
                    // key ending ":4" selects sprite 4; anything else makes int.Parse throw.
                    int spriteIndex = int.Parse(treat.SpriteKey.Split(':')[1]);
                    // Out-of-range indices or a missing atlas give no sprite, so that treat is
                    // skipped.
                    Sprite sprite = (treatSprites == null || spriteIndex < 0 || spriteIndex >= treatSprites.Length) ? null : treatSprites[spriteIndex];
                    // The first sprite found for an id is kept; later matches do not replace it.
                    if (sprite != null && !Utilities.IdToSprite.ContainsKey(treat.Resource))
                    {
                        Utilities.IdToSprite.Add(treat.Resource, sprite);
                    }
                }
            }

            var currencyRequest = AssetManager.GetBundleAsync("currency_sprites");
            yield return currencyRequest;
            bundle = currencyRequest.AssetBundle;
            if (bundle == null) { yield break; }

            // Every asset in the currency bundle is loaded one at a time and matched against all
            // resources.
            string[] names = bundle.GetAllAssetNames();
            for (int i = 0; i < names.Length; i++)
            {
                AsyncSpriteAssetRequest spriteRequest = new AsyncSpriteAssetRequest(bundle, names[i]);
                yield return spriteRequest.GetSpriteAsync();
                if (spriteRequest.Sprite == null) continue;

                for (int j = 0; j < universe.ResourcesLength; j++)
                {
                    var resource = universe.Resources(j).Value;
                    // An asset name containing a resource's sprite key supplies that resource's
                    // sprite, unless the id already has one.
                    if (names[i].Contains(resource.SpriteKey) && !Utilities.IdToSprite.ContainsKey(resource.Id))
                    {
                        Utilities.IdToSprite.Add(resource.Id, spriteRequest.Sprite);
                    }
                }
            }

            // Reached only when both bundles loaded, so requirements are refreshed with the sprite
            // cache filled.
            kittyPanel.Object.GetComponent<Kitties>().UpdateRequirements();
            CurrentState.transform.Find("Popups/Catsanova").GetComponent<Catsanova>().InitRequirements();
        }
        
        /// <summary>
        /// Adds the resource listeners for time budget, prestige alert, level and hourglass;
        /// earlier ones are disposed first, so calling it again does not duplicate them.
        /// </summary>
        private void SubscribeCatsanova()
        {
            // Catsanova's experience is seeded from the restored XP value before any listener is
            // attached.
            catsanovaDisposables.DisposeAll();
            transform.Find("Popups/Catsanova").GetComponent<Catsanova>().CurrentExperience = (int)ResourceMap[Resource.XP].Value;

            // Total time follows TIMEBLOCK with a base of 6, e.g. a value of 2 gives a total of
            // 8.
            var timeblockDelegate = new ReactiveProperty<double>.Changed((v)=> TotalTime.Value = 6 + (int)v);
            ResourceMap[Resource.TIMEBLOCK] += timeblockDelegate;
                
            catsanovaDisposables.Add(Disposable.Create(() => ResourceMap[Resource.TIMEBLOCK] -= timeblockDelegate));

            // Alerts the Prestige panel when pending sugar would at least double the multiplier,
            // e.g. 50 boost gives 1.5, so pending 150 (reaching 3.0) alerts while pending 100
            // (2.5) does not.
            var prestigeDelegate = new ReactiveProperty<double>.Changed((v) => {
                float currentPrestigeMultiplier = 1 + (float)ResourceMap[Resource.SUGARBOOST].Value * 0.01f;
                float prestigeMultiplier = 1 + (float)(ResourceMap[Resource.SUGARBOOST].Value + ResourceMap[Resource.PENDING_SUGAR].Value) * 0.01f;
                if (prestigeMultiplier >= currentPrestigeMultiplier * 2)
                {
                    transform.Find("Prestige Panel").GetComponent<Prestige>().SetAlert();
                }
            });
            ResourceMap[Resource.PENDING_SUGAR] += prestigeDelegate;
            catsanovaDisposables.Add(Disposable.Create(() => ResourceMap[Resource.PENDING_SUGAR] -= prestigeDelegate));
            
            // Updates the level label, unlocks nav buttons and reports the level-up to analytics
            // whenever the LEVEL value changes.
            var levelDelegate = new ReactiveProperty<double>.Changed((v) => {
                transform.Find("UI/Top Bar/Level/Text").GetComponent<TMP_Text>().text = "Lvl " + ((int)v + 1);
                // Nav buttons 3 and 4 (Gacha and Prestige by enum order) unlock at level values 3
                // and 5; displayed level is value + 1.
                if (v >= 3)
                {
                    navButtons[3].interactable = true;
                    navButtons[3].transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("BottomUI_Button4");
                    navButtons[3].transform.Find("Locked").gameObject.SetActive(false);
                    navButtons[3].transform.Find("Image").gameObject.SetActive(true);
                }
                if (v >= 5)
                {
                    navButtons[4].interactable = true;
                    navButtons[4].transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("BottomUI_Button5");
                    navButtons[4].transform.Find("Locked").gameObject.SetActive(false);
                    navButtons[4].transform.Find("Image").gameObject.SetActive(true);
                }
                
                // The level-up event is sent only when the API exists and reports ready; otherwise
                // it is not recorded.
                KongregateAPI kg = KongregateAPI.GetAPI();
                if (kg != null && kg.IsReady())
                {
                    var dict = new Dictionary<string, object>() {
                        {"new_level", (int)(v+1)},
                        {"full_reset", false}
                    };

                    kg.Analytics.AddEvent("player_level_ups", dict);
                    
                }
                
            });
            ResourceMap[Resource.LEVEL] += levelDelegate;
            catsanovaDisposables.Add(Disposable.Create(() => ResourceMap[Resource.LEVEL] -= levelDelegate));

            // A method group is used here, and the disposal removes the same method.
            ResourceMap[Resource.HOURGLASS] += UpdateHourGlassText;
            catsanovaDisposables.Add(Disposable.Create(() => ResourceMap[Resource.HOURGLASS] -= UpdateHourGlassText));
        }

        private void UpdateDebugText(double value)
        {
            transform.Find("Kitty Panel/UI/Top Dialog/Debug").GetComponent<TMP_Text>().text = "Total Hearts: " + Utilities.ToPrefixedNumber(value, false);
        }

        private TMP_Text hourGlassText;
        /// <summary>
        /// The label shows the integer part of the value and is hidden below 1, e.g. 0.5 shows "0"
        /// and hides it.
        /// </summary>
        private void UpdateHourGlassText(double value)
        {
            if (hourGlassText == null)
            {
                hourGlassText = transform.Find("Kitty Panel/Side Bar/Timejumpers/Text").GetComponent<TMP_Text>();
            }
            // Any positive value starts the time-skip tutorial while bit 131072 of the tutorial
            // state is clear.
            if (value > 0 && (Tutorial.TutorialState & 131072) == 0)
            {
                transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowTimeSkipTutorial(0);
            }
            hourGlassText.text = ((int)value).ToString();
            hourGlassText.gameObject.SetActive(value >= 1);
        }

        /// <summary>
        /// Restores every resource from PlayerPrefs, then attaches save and display listeners;
        /// running it again replaces the old listeners.
        /// </summary>
        private void LoadState() {
            // Old monitors are removed first so restoring values does not write them back, and a
            // reload does not add a second set.
            resourceMonitoringDisposables.DisposeAll();
            foreach (var pair in ResourceMap)
            {
                // Resources never saved start at 0.
                double value = PlayerPrefs.GetDouble(RESOURCE_SAVE_KEY + pair.Key, 0);
                pair.Value.Value = value;
                MonitorResource(pair.Key, pair.Value);
            }

            {
                // Currency labels show whole numbers with group separators, e.g. 12345.7 becomes
                // "12,345".
                var bellUpdate = new ReactiveProperty<double>.Changed((v) => {
                    textBells.text = ((int)v).ToString("n0");
                });
                ResourceMap[Resource.BELL] += bellUpdate;
                resourceMonitoringDisposables.Add(Disposable.Create(() => ResourceMap[Resource.BELL] -= bellUpdate));
            }

            {
                var taiyakiUpdate = new ReactiveProperty<double>.Changed((v) => {
                    textTaiyaki.text = ((int)v).ToString("n0");
                });
                ResourceMap[Resource.TAIYAKI] += taiyakiUpdate;
                resourceMonitoringDisposables.Add(Disposable.Create(() => ResourceMap[Resource.TAIYAKI] -= taiyakiUpdate));
            }

            {
                // Reads ResourceMap[Resource.KASH] directly rather than the passed value; both refer to the
                // same property.
                var kashUpdate = new ReactiveProperty<double>.Changed((v) => textMoney.Object.text = Utilities.ToPrefixedNumber(ResourceMap[Resource.KASH].Value, false));
                ResourceMap[Resource.KASH] += kashUpdate;
                resourceMonitoringDisposables.Add(Disposable.Create(() => ResourceMap[Resource.KASH] -= kashUpdate));
            }

            // Run after values are restored so Catsanova sees the loaded XP.
            SubscribeCatsanova();

        }

        /// <summary>
        /// Sets SaveDateTime and, for a returning player, unlocks the side-bar UI and applies
        /// progress for the time since the last save; a first run only decides which tutorial to
        /// show.
        /// </summary>
        private void CalculateOfflineProgress()
        {
            // Defaults to now, so a first run counts as no time offline.
            SaveDateTime = DateTime.UtcNow;
            // Only a device that has saved before takes the offline branch.
            if (PlayerPrefs.GetString("GameStateDate") != string.Empty)
            {
                // An unparseable date returns here, skipping both the UI setup and offline
                // progress.
                if (!long.TryParse(PlayerPrefs.GetString("GameStateDate"), out long saveValue))
                {
                    return;
                }

                SaveDateTime = DateTime.FromBinary(saveValue);
                TimeSpan offlineTimespan = DateTime.UtcNow.Subtract(SaveDateTime);
                // Offline time is capped at 259200 seconds, which is three days.
                float saveTime = (float)(offlineTimespan.TotalDays < 3 ? offlineTimespan.TotalSeconds : 259200);
                // A save date in the future, from a changed clock, counts as no offline time.
                if (saveTime < 0) saveTime = 0;

                Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
                // FirstTimePlaying runs here only when the saved tutorial state is below 64.
                if (Tutorial.TutorialState < 64) {
                    FirstTimePlaying();
                }

                // The timejumper button is usable only once bit 131072 of the tutorial state is
                // set; the ad button needs a level value of 4.
                transform.Find("Kitty Panel/Side Bar/Timejumpers").GetComponent<Button>().interactable = (Tutorial.TutorialState & 131072) != 0;
                transform.Find("Kitty Panel/Side Bar/Ad Watch Button").GetComponent<Button>().interactable = ResourceMap[Resource.LEVEL].Value >= 4;
                transform.Find("Kitty Panel/Side Bar/Achievements").GetComponent<Button>().interactable = true;
                transform.Find("Kitty Panel/Side Bar/Cativities").GetComponent<Button>().interactable = true;
                transform.Find("Kitty Panel/Collection Button").GetComponent<Button>().interactable = true;

                transform.Find("UI/Top Bar/Currency/Bells").gameObject.SetActive(true);
                transform.Find("UI/Top Bar/Currency/Taiyaki").gameObject.SetActive(true);
                transform.Find("UI/Top Bar/Currency/Button Taiyaki").gameObject.SetActive(true);
                transform.Find("UI/Top Bar/Currency/Button Catbells").gameObject.SetActive(true);

                // Bit 64 is added and saved, so a returning player with a saved date is treated as
                // past that tutorial step from now on.
                Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0) | 64;
                PlayerPrefs.SetInt("TutorialState", Tutorial.TutorialState);
                
                // Ad boost time that overlapped the offline period is added again, so boosted
                // seconds count double.
                DateTime boostEndTime = transform.Find("Popups/Adwatch").GetComponent<Adwatch>().BoostEndTime;
                float boostTimeLeft = (float)(boostEndTime - SaveDateTime).TotalSeconds;
                float offlineBoost = 0;
                // A boost ending before the save gives a negative value, which the Max clamps to
                // 0.
                if (boostTimeLeft != 0)
                {
                    offlineBoost = Mathf.Max(0, Mathf.Min(saveTime, boostTimeLeft));
                }
                // Example: 3600 seconds offline with a boost ending 600 seconds after the save
                // gives 4200 seconds of progress.
                saveTime += offlineBoost;
                // The progress popup applies the boosted seconds as offline progress.
                Utilities.Popups.CalculateProgress(saveTime, OfflineProgress.ProgressType.Offline);
                // The state is read again after progress is applied and the tutorial is shown only
                // when it reads 0.
                Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
                if (Tutorial.TutorialState == 0) {
                    transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowTutorial(Tutorial.TutorialState);
                }
            }
            else {
                // No save date: a state below 64 shows the tutorial from that step, otherwise only
                // the side-bar buttons are enabled.
                Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
                if (Tutorial.TutorialState < 64) {
                    transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowTutorial(Tutorial.TutorialState);
                } else
                {
                    transform.Find("Kitty Panel/Side Bar/Timejumpers").GetComponent<Button>().interactable = (Tutorial.TutorialState & 131072) != 0;
                    transform.Find("Kitty Panel/Side Bar/Ad Watch Button").GetComponent<Button>().interactable = ResourceMap[Resource.LEVEL].Value >= 4;
                    transform.Find("Kitty Panel/Side Bar/Achievements").GetComponent<Button>().interactable = true;
                    transform.Find("Kitty Panel/Side Bar/Cativities").GetComponent<Button>().interactable = true;
                }
            }

        }

        /// <summary>
        /// Current speed factor: 1% per point of SUGARBOOST, doubled while the ad boost has not
        /// expired, e.g. 20 points gives 1.2, or 2.4 while boosted.
        /// </summary>
        public float TimeMultiplier {
            get {
                float multiplier = 1 + (float)ResourceMap[Resource.SUGARBOOST].Value * 0.01f;
                if (adwatch != null && DateTime.UtcNow < adwatch.BoostEndTime)
                {
                    multiplier *= 2;
                }
                return multiplier;
            }
        }

        /// <summary>
        /// Advances every subscribed system by dt seconds at the current multiplier.
        /// </summary>
        public void ProcessTimeStep(float dt) {
            // Same formula as TimeMultiplier: 1% per point of SUGARBOOST, doubled while the ad
            // boost runs. Example: 50 points with an active boost gives (1 + 0.5) * 2 = 3.
            float multiplier = 1 + (float)ResourceMap[Resource.SUGARBOOST].Value * 0.01f;
            if (adwatch != null && DateTime.UtcNow < adwatch.BoostEndTime)
            {
                multiplier *= 2;
            }

            // Count is read on each pass because updates may leave the list during the loop.
            for (int i = 0; i < updates.Count; i++)
            {
                UpdateType result = updates[i].PerformUpdate(dt, multiplier);
                // A result with the Removed flag means that entry is no longer at index i, so i is
                // stepped back to keep the next entry, now at i, from being skipped.
                if ((result & UpdateType.Removed) == UpdateType.Removed)
                {
                    i--;
                }
            }
        }

        public void OpenKongregate()
        {
            KongregateAPI.GetAPI().Mobile.OpenKongregateWindow();
        }

        public void OpenRating()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }

        /// <summary>
        /// Shows only the selected panel, raises its nav button and may start a panel tutorial.
        /// </summary>
        public void SelectPanel(Panel panel)
        {
            kittyPanel.Object.gameObject.SetActive(panel == Panel.Kitty);
            jobPanel.Object.gameObject.SetActive(panel == Panel.Jobs);
            gachaPanel.Object.gameObject.SetActive(panel == Panel.Gacha);
            prestigePanel.Object.gameObject.SetActive(panel == Panel.Prestige);
            storePanel.Object.gameObject.SetActive(panel == Panel.Store);
            craftPanel.Object.gameObject.SetActive(panel == Panel.Crafts);

            // The selected button is moved up by 15 units and all others are set back to 0; this
            // relies on button index matching the enum value.
            for (int i = 0; i < navButtons.Length; i++) {
                navButtons[i].transform.localPosition = new Vector3(navButtons[i].transform.localPosition.x, (byte)panel == i ? 15 : 0, 0);
            }

            // The treat shop popup is closed on every panel change.
            transform.Find("Popups/Treat Shop").gameObject.SetActive(false);

            if (tutorial == null) {
                tutorial = transform.Find("Popups/Tutorial").GetComponent<Tutorial>();
            }
            // On the Kitty panel the wake-up tutorial only appears when the current kitty is
            // asleep.
            if (panel == Panel.Kitty && Kitties.CurrentKitty != null && Kitties.CurrentKitty.Asleep > 0) {
                tutorial.ShowWakeUpTutorial(1);
            }
            else if (panel == Panel.Gacha) { // Start When Player Arrive to Gacha Panel
                tutorial.ShowGachaTutorial(1);
            }
            else if (panel == Panel.Store) { // Start when Player Arrive to Store Panel
                tutorial.ShowStoreTutorial(0);
            }
        }

        /// <summary>
        /// Parameterless form of SelectPanel(Panel.Store), for callers that cannot pass an enum.
        /// </summary>
        public void SelectStorePanel()
        {
            SelectPanel(Panel.Store);
        }

        public void Prestige(bool usedBells, Action onSuccess)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        private void FirstTimePlaying() {
        }
    }
}
