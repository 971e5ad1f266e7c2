/*
 * Drives the kitty panel. It builds the row of slot buttons for unlocked kitties and shows the
 * selected kitty's name, level, sprite, outfits and level-up requirements. It also handles
 * petting, talking, treats, crafts and dates. Init caches UI lookups, wires the buttons, creates a
 * KittyData for each kitty entry in the universe data, loads the saved unlock and slot lists, then
 * builds the slots. SetKitty switches the static CurrentKitty and rebinds its cooldown listeners;
 * Update animates requirement progress, sprites, date particles and sleep icons every frame from
 * each kitty's Requirements array. StoreState and LoadState keep unlocked ids and slot contents in
 * PlayerPrefs as colon-separated strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    /// <summary>
    /// CurrentKitty is static, so the selection belongs to the class rather than to one panel
    /// instance; OnDestroy clears it.
    /// </summary>
    public class Kitties : MonoBehaviour
    {
        /// <summary>
        /// These UI handles are null until Init builds them from child paths, so any method that
        /// touches them depends on Init having run first.
        /// </summary>
        CachedObject<TMP_Text>        kittyName;
        CachedObject<TMP_Text>        kittyLevel;
        CachedObject<TMP_Text>        speechBoxText;
        CachedObject<Image>           cooldownTalk;
        CachedObject<Image>           cooldownDate;
        CachedObject<Image>           kittySprite;
        CachedObject<Image>           levelUp;
        CachedObject<Image>           rarity;
        CachedObject<Image>           favouriteCraftIcon;
        CachedObject<Image>           sleepIcon1;
        CachedObject<Image>           sleepIcon2;
        CachedObject<Button>          buttonTalk;
        CachedObject<Button>          buttonCraft;
        CachedObject<Button>          buttonDate;
        CachedObject<Button>          buttonTreat;
        CachedObject<HorizontalLayoutGroup> kittySlots;
        CachedObject<Transform>       dateParticles;
        CachedObject<ParticleSystem>  heartParticles;
        CachedObject<ParticleSystem>  giftParticles;
        CachedObject<Image>           speechBox;
        CachedObject<TMP_Text>        favouriteCraft;
        CachedObject<Image>           upgradeFill;

        /// <summary>
        /// Found in Start under the child named "Emote" and used to play reactions after talk,
        /// dates, treats, crafts and level-ups.
        /// </summary>
        Emote                         emote;

        /// <summary>
        /// Parallel per-row arrays for the requirement list, indexed the same way as the kitty's
        /// level requirements; UpdateRequirements creates them lazily and rebinds them whenever the
        /// selected kitty changes.
        /// </summary>
        CachedObject<TMP_Text>[]      progressText;
        CachedObject<Image>[]         progressBars;
        /// <summary>
        /// Snapshot of each requirement row for the next level; a Type of None marks a row that is
        /// hidden and skipped by UpdateRequirementProgress.
        /// </summary>
        RequirementPair[]             cachedRequirements = null;
        ReactiveProperty<long>[]      reactiveProgress = null;

        /// <summary>
        /// Fill and outline tints for requirement rows, picked in UpdateRequirements by requirement
        /// kind (date, hearts, matched craft resource, other currency).
        /// </summary>
        public Color                  DateProgressColor;
        public Color                  HeartProgressColor;
        public Color                  GiftProgressColor;
        public Color                  TreatProgressColor;

        public Sprite                 ProgressComplete;
        public Sprite                 ProgressIncomplete;
        public Sprite[]               Rarities;

        /// <summary>
        /// Heart count as displayed, which eases toward the kitty's real heart progress each frame
        /// so the remaining-hearts text counts down smoothly; LevelUp resets it to 0.
        /// </summary>
        double                        currentHearts = 0;
        /// <summary>
        /// Seconds the date particles have been animating; reset to 0 whenever the particles are
        /// hidden, so each showing starts at the same phase.
        /// </summary>
        float                         dateTime;
        /// <summary>
        /// Seconds left before the kitty returns to its default pose; actions set it to 2 and
        /// Update counts it down.
        /// </summary>
        float                         spriteTime;
        /// <summary>
        /// Phase of the sleep-icon cycle, kept in the range 0 to 7 by the modulo in Update.
        /// </summary>
        float                         sleepTime;
        /// <summary>
        /// Frame of the squash-and-stretch animation at 30 frames per second; any value of 8 or
        /// more means no animation is running, which is why it starts at 8.
        /// </summary>
        int                           spriteFrame = 8;
        float                         spriteFrameCounter;
        /// <summary>
        /// Sprite that Update swaps in once the squash animation reaches frame 4.
        /// </summary>
        Sprite                        queuedSprite;
        public  Sprite                Fireworks;
        Image[]                       dateSprites;

        /// <summary>
        /// Index is the requirement's position in the kitty's LevelRequirement list, which is also
        /// its slot in the kitty's Requirements progress array.
        /// </summary>
        struct RequirementPair
        {
            public short Target;
            public double Value;
            public RequirementType Type;
            public int Index;
        }

        /// <summary>
        /// Wraps a KittyData so lists of kitties can be sorted by difficulty through IComparable.
        /// </summary>
        class SortableKitty : IComparable<SortableKitty>
        {
            public SortableKitty(KittyData kitty)
            {
                Kitty = kitty;
            }

            public KittyData Kitty { get; private set; }

            public int CompareTo(SortableKitty other)
            {
                // Delegates to the Difficulty value's own comparison, so a sort puts the lowest
                // difficulty first.
                return Kitty.Difficulty.CompareTo(other.Kitty.Difficulty);
            }
        }

        /// <summary>
        /// Parts of the date-progress panel, which replaces the bottom dialog while the selected
        /// kitty is on a date.
        /// </summary>
        private CachedObject<Image>       dateProgressBar;
        private CachedObject<TMP_Text>    dateProgressText;
        private CachedObject<TMP_Text>    dateTaiyakiText;
        private CachedObject<Image>       dateProgress;
        private CachedObject<Image>       bottomDialog;
        private CachedObject<DateSelection> dateSelection;

        /// <summary>
        /// All of the kitties in the DB, including ones not unlocked
        /// </summary>
        public Dictionary<short, KittyData> AllKitties = new Dictionary<short, KittyData>();
        /// <summary>
        /// All of the kitties current unlocked by the player
        /// </summary>
        public HashSet<short> UnlockedKitties = new HashSet<short>();
        /// <summary>
        /// The kitty shown in the panel, or null when none is selected; SetKitty is the only place
        /// that changes it apart from OnDestroy.
        /// </summary>
        public static Kitty              CurrentKitty;
        /// <summary>
        /// Kitty instances in slot order; after UpdateKittySlots, entry i is the component on child
        /// i of the slot content, and SetKittyExclamation relies on that match.
        /// </summary>
        public List<Kitty>               ActiveKitties = new List<Kitty>();

        public Kitty                     KittyPrefab;
        /// <summary>
        /// Slot contents by position, with null for an empty slot. LoadState replaces this array
        /// with one sized by the saved string, so its length can differ from the initial six.
        /// </summary>
        public KittyData[]               KittySlots = new KittyData[6];
        /// <summary>
        /// Ids that have already had their chance at an automatic slot. Init seeds it with every
        /// kitty unlocked at load, so only kitties unlocked later are placed automatically.
        /// </summary>
        HashSet<short>                   slotsBuiltFor = new HashSet<short>();
        public Transform                 SlotPrefab;
        public Transform                 PlusPrefab;
        Audio                            gameAudio;

        public Action                    OnKittyUpdate;

        /// <summary>
        /// Outfit preview sprites cached by sprite key after their first load from the "gamedata"
        /// bundle, so later panel refreshes skip the bundle request.
        /// </summary>
        Dictionary<string, Sprite>       outfitSprites = new Dictionary<string, Sprite>();
        public Sprite                    OutfitLocked, OutfitActive, OutfitInactive;

        /// <summary>
        /// Speech-box pop-in timer: 1 means the box is at rest, SpeechBox resets it to 0, and
        /// Update advances it until it reaches 1 again.
        /// </summary>
        float                            speechBoxTime = 1.0f;

        /// <summary>
        /// Current taiyaki price for finishing the running date; DateCooldownUpdate sets it and the
        /// listener added in UpdateDateUI writes it to the button text.
        /// </summary>
        private ReactiveProperty<int>    dateTaiyakiCost = new ReactiveProperty<int>();

        /// <summary>
        /// Compares by reference against each slotted instance, so a different Kitty object holding
        /// the same data counts as not active.
        /// </summary>
        public bool IsKittyActive(Kitty kitty)
        {
           foreach (var item in ActiveKitties)
           {
               if (item == kitty)
               {
                   return true;
               }
           }

            return false;
        }

        /// <summary>
        /// Matches by data id and skips null entries, unlike the overload above.
        /// </summary>
        public bool IsKittyActive(short id)
        {
           foreach (var item in ActiveKitties)
           {
               if (item != null && item.Data.Id == id)
               {
                   return true;
               }
           }

           return false;
        }

        /// <summary>
        /// Unity calls this before the first Update. The date particle images are cached in child
        /// order, and Update animates each one with its own offset based on that index.
        /// </summary>
        public void Start()
        {
            gameAudio = GameState.CurrentState.GetComponent<Audio>();
            emote = transform.Find("Emote").GetComponent<Emote>();
            Transform particles = transform.Find("Cat/Date Particles");
            dateSprites = new Image[particles.childCount];
            for (int i = 0; i < dateSprites.Length; i++)
            {
                dateSprites[i] = particles.GetChild(i).GetComponent<Image>();
            }
        }

        /// <summary>
        /// Must run before the panel is used. The order matters: LoadState resolves saved slot ids
        /// through AllKitties, so every kitty has to be added first, and slotsBuiltFor is seeded
        /// only after LoadState so that UpdateKittySlots auto-places only kitties unlocked after
        /// this point.
        /// </summary>
        public void Init()
        {
            kittyName = new CachedObject<TMP_Text>(gameObject, "UI/Top Dialog/Name");
            kittyLevel = new CachedObject<TMP_Text>(gameObject, "UI/Top Dialog/Level");
            cooldownTalk = new CachedObject<Image>(gameObject, "UI/Bottom Dialog/Talk Button/Fill");
            cooldownDate = new CachedObject<Image>(gameObject, "UI/Bottom Dialog/Date Button/Fill");
            kittySprite = new CachedObject<Image>(gameObject, "Cat/Image");
            buttonTalk = new CachedObject<Button>(gameObject, "UI/Bottom Dialog/Talk Button");
            buttonCraft = new CachedObject<Button>(gameObject, "UI/Bottom Dialog/Craft Button");
            buttonDate = new CachedObject<Button>(gameObject, "UI/Bottom Dialog/Date Button");
            buttonTreat = new CachedObject<Button>(gameObject, "UI/Bottom Dialog/Treat Button");
            kittySlots = new CachedObject<HorizontalLayoutGroup>(gameObject, "Slots/Viewport/Content");
            speechBox = new CachedObject<Image>(gameObject, "Speech Box");
            speechBoxText = new CachedObject<TMP_Text>(gameObject, "Speech Box/Text");
            // Keeps the speech text from catching pointer events, so taps on the text pass through
            // to whatever lies underneath.
            speechBoxText.Object.raycastTarget = false;
            dateSelection = new CachedObject<DateSelection>(gameObject, "Dates");
            bottomDialog = new CachedObject<Image>(gameObject, "UI/Bottom Dialog");
            dateProgress = new CachedObject<Image>(gameObject, "UI/Date Progress");
            dateProgressBar = new CachedObject<Image>(gameObject, "UI/Date Progress/Progress Bar/Progress Fill");
            dateProgressText = new CachedObject<TMP_Text>(gameObject, "UI/Date Progress/Progress Bar/Time Remaining");
            dateTaiyakiText = new CachedObject<TMP_Text>(gameObject, "UI/Date Progress/Taiyaki Button/Text");
            levelUp = new CachedObject<Image>(gameObject, "UI/Bottom Dialog/Level Up");
            rarity = new CachedObject<Image>(gameObject, "UI/Top Dialog/Name Icon");
            dateParticles = new CachedObject<Transform>(gameObject, "Cat/Date Particles");
            heartParticles = new CachedObject<ParticleSystem>(gameObject, "Cat/Heart Particles");
            giftParticles = new CachedObject<ParticleSystem>(gameObject, "Gifts Scroll Rect/Heart Particles");
            favouriteCraft = new CachedObject<TMP_Text>(gameObject, "UI/Top Dialog/Favourite Craft");
            favouriteCraftIcon = new CachedObject<Image>(gameObject, "UI/Top Dialog/Craft Icon");
            upgradeFill = new CachedObject<Image>(gameObject, "UI/Top Dialog/Rarity Progress/Fill");
            sleepIcon1 = new CachedObject<Image>(gameObject, "Cat/Sleep Icon 1");
            sleepIcon2 = new CachedObject<Image>(gameObject, "Cat/Sleep Icon 2");

            buttonTalk.Object.onClick.AddListener(Talk);

            buttonCraft.Object.onClick.AddListener(Craft);

            buttonTreat.Object.onClick.AddListener(Gift);

            buttonDate.Object.onClick.AddListener(Date);

            // A single tap on the kitty pets it through Click.
            transform.Find("Kitty Interaction").GetComponent<Button>().onClick.AddListener(Click);

            // Holding on the kitty gives hearts continuously. Example: LEVEL 2 and a favourite
            // craft at level 0 (so level is 1) gives 4 × (6 + 3 + 1) = 40 hearts per unit of
            // updateTime, four times what one tap gives.
            transform.Find("Kitty Interaction").GetComponent<ExtendedButton>().WhileMouseDown = (updateTime) =>
            {
                // Below tutorial state 20, holding on the kitty does nothing.
                if (Tutorial.TutorialState < 20)
                {
                    return;
                }

                // Sleeping kitties, a hidden panel and a zero updateTime give no hearts.
                if (CurrentKitty != null && gameObject.activeSelf && CurrentKitty.Asleep == 0 && updateTime > 0)
                {
                    var craft = CraftManager.GetCrafts().Find(c => c.Data.Id == CurrentKitty.Data.Data.FavoriteCraft);
                    // With no matching favourite craft the bonus level is 1; otherwise it is the
                    // craft's level plus one.
                    int level = craft == null ? 1 : craft.Level.Value + 1;

                    AddHearts(CurrentKitty, 4 * (6 + (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value + 1 + level)) * updateTime);
                }
            };

            Transform buttons = transform.Find("UI/Top Dialog/Outfits");
            for (int i = 0; i < buttons.childCount; i++)
            {
                // Copies the loop variable so each button's closure passes its own child index;
                // index 0 is the no-outfit button and index n selects outfit n - 1.
                int index = i;
                buttons.GetChild(i).GetComponent<Button>().onClick.AddListener(() => SelectOutfit(index));
            }

            // init all possible kittys so we know what is available
            for (int i = 0; i < GameState.Universe.KittiesLength; i++)
            {
                // Universe entries without a value are skipped.
                var data = GameState.Universe.Kitties(i);
                if (!data.HasValue)
                {
                    continue;
                }

                KittyData kitty = new KittyData(data.Value);
                // Dictionary.Add throws on a repeated id, so the universe data must hold unique
                // kitty ids.
                AllKitties.Add(kitty.Id, kitty);

                // Each kitty restores its own saved progress before LoadState reads the unlock and
                // slot lists.
                kitty.LoadState();
            }

            LoadState();
            slotsBuiltFor.UnionWith(UnlockedKitties);
            UpdateKittySlots();
            UpdatePlayTime();
        }

        /// <summary>
        /// Brings the slot buttons in line with KittySlots. It reuses existing slot objects where
        /// it can, creates the missing ones, removes leftovers, and rebuilds ActiveKitties in the
        /// order of the filled slots.
        /// </summary>
        public void UpdateKittySlots()
        {
            ActiveKitties.Clear();

            // A kitty unlocked since the slots were last built takes the first empty slot; with no
            // empty slot it waits in the collection. Kitties out of the slots at load stay out.
            foreach (var item in UnlockedKitties)
            {
                // The first empty index is looked up again on every pass, so several new kitties
                // fill successive gaps. Example: slots [A, null, B, null] and new kitties C and D
                // give [A, C, B, D].
                int empty = Array.IndexOf(KittySlots, null);
                // The Add runs first and records the id even when no slot is free, so a kitty that
                // found no room is not auto-placed on a later call; the IndexOf check stops a
                // kitty already slotted from being placed twice.
                if (slotsBuiltFor.Add(item) && empty >= 0 && Array.IndexOf(KittySlots, AllKitties[item]) < 0)
                {
                    KittySlots[empty] = AllKitties[item];
                }
            }

            // Empty slots stay in KittySlots and the save; the slot objects and ActiveKitties
            // follow the filled slots in order.
            List<KittyData> slotted = new List<KittyData>();
            // Only filled slots get slot objects, so a gap in KittySlots does not leave a gap in
            // the button row.
            foreach (var item in KittySlots)
            {
                if (item != null)
                {
                    slotted.Add(item);
                }
            }

            bool loadMore = false;
            // Each filled slot i reuses a child that already shows that kitty, searching from i
            // onward because children before i were already placed by earlier passes.
            for (int i = 0; i < slotted.Count; i++)
            {
                // make sure we have space in ActiveKitties
                if (i == ActiveKitties.Count)
                {
                    // ActiveKitties was cleared at the top, so it grows by one entry for each
                    // filled slot.
                    ActiveKitties.Add(null);
                }

                Kitty instance = null;
                for (int j = i; j < kittySlots.Object.transform.childCount; j++)
                {
                    // Every child of the slot content is expected to carry a Kitty component with
                    // Data set.
                    var childKitty = kittySlots.Object.transform.GetChild(j).GetComponent<Kitty>();
                    if (childKitty.Data.Id == slotted[i].Id)
                    {
                        instance = childKitty;
                    }
                }

                if (instance != null)
                {
                    instance.transform.SetSiblingIndex(i);
                    ActiveKitties[i] = instance;
                }
                else
                {
                    KittyData data = slotted[i];

                    // New slot object for a kitty that had none. It is subscribed to the game
                    // state before Init so it receives updates from the start.
                    Kitty newKitty = GameObject.Instantiate(KittyPrefab, kittySlots.Object.transform);
                    GameState.CurrentState.Subscribe(newKitty);
                    newKitty.Init(data);
                    ActiveKitties[i] = newKitty;

                    // A null icon means the kitty's assets are not loaded yet; the button is wired
                    // later by LoadKittyAssets instead of here.
                    if (data.Icon == null)
                    {
                        loadMore = true;
                    }
                    else
                    {
                        Image icon = newKitty.transform.Find("Icon").GetComponent<Image>();
                        icon.sprite = newKitty.Data.Icon;
                        var iconButton = newKitty.transform.Find("Icon").GetComponent<Button>();
                        iconButton.interactable = true;
                        iconButton.onClick.AddListener(() => SetKitty(newKitty));
                        iconButton.onClick.AddListener(() => gameAudio.PlayOnce(Audio.BuiltInSounds.ClickKitty));
                        // The first kitty with a usable icon becomes the selection when nothing is
                        // selected yet.
                        if (CurrentKitty == null)
                        {
                            SetKitty(newKitty);
                        }
                    }

                    // Places the new object at position i so the child order matches
                    // ActiveKitties.
                    newKitty.transform.SetSiblingIndex(i);
                }
            }

            // Slot objects whose kitty has left the slots end up after the filled ones, and go.
            for (int j = slotted.Count; j < kittySlots.Object.transform.childCount; j++)
            {
                // Unity's Destroy takes effect at the end of the frame, so childCount stays the
                // same during this loop and the indices do not shift.
                Destroy(kittySlots.Object.transform.GetChild(j).gameObject);
            }

            if (loadMore)
            {
                // Runs the coroutine on the game state's component, so it keeps going even if this
                // panel's GameObject is deactivated.
                GameState.CurrentState.StartCoroutine(LoadKittyAssets());
            }

            // TOTALKITTIES mirrors the unlocked set size, not the number of slot instances.
            GameState.CurrentState.ResourceMap[Resource.TOTALKITTIES].Value = UnlockedKitties.Count;
        }

        /// <summary>
        /// Works on a snapshot of ActiveKitties so changes made to the list while the coroutine
        /// waits do not break the loop. It waits on each kitty's LoadAssets in turn and, once it
        /// finishes, wires the icon button the same way the synchronous path in UpdateKittySlots
        /// does.
        /// </summary>
        IEnumerator LoadKittyAssets()
        {
            foreach (var kitty in ActiveKitties.ToArray())
            {
                if (kitty == null)
                {
                    continue;
                }

                yield return kitty.LoadAssets(loadedCat => 
                {
                    Image icon = loadedCat.transform.Find("Icon").GetComponent<Image>();
                    icon.sprite = loadedCat.Data.Icon;
                    var iconButton = loadedCat.transform.Find("Icon").GetComponent<Button>();
                    iconButton.interactable = true;
                    iconButton.onClick.AddListener(() => SetKitty(kitty));
                    iconButton.onClick.AddListener(() => gameAudio.PlayOnce(Audio.BuiltInSounds.ClickKitty));
                    if (CurrentKitty == null)
                    {
                        SetKitty(kitty);
                    }
                });
            }
        }

        /// <summary>
        /// Clears the static selection so it does not outlive this panel.
        /// </summary>
        void OnDestroy()
        {
            CurrentKitty = null;
        }

        /// <summary>
        /// Removes the old kitty's cooldown listeners before switching, so only the selected
        /// kitty's timers drive the buttons. Passing null hides the UI, makes the sprite
        /// transparent and hides the speech box.
        /// </summary>
        public void SetKitty(Kitty newKitty)
        {
            if (CurrentKitty != null)
            {
                CurrentKitty.TalkCooldown -= TalkCooldownUpdate;
                CurrentKitty.DateCooldown -= DateCooldownUpdate;
            }

            CurrentKitty = newKitty;

            if (CurrentKitty == null)
            {
                transform.Find("UI").gameObject.SetActive(false);
                // Alpha 0 hides the cat image without deactivating it.
                transform.Find("Cat/Image").GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0f);
                HideSpeechBox();
                return;
            }

            if (!transform.Find("UI").gameObject.activeSelf)
            {
                transform.Find("UI").gameObject.SetActive(true);
            }

            // Each selection opens the speech box with the kitty's popup line.
            SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.PopupToken()));

            // SelectedOutfit counts from 1, with 0 meaning no outfit, so LoadOutfit gets it minus
            // one; loading happens only when the outfit bundle is not already present.
            if (CurrentKitty.Data.SelectedOutfit != 0 && CurrentKitty.Data.OutfitBundle == null)
            {
                CurrentKitty.LoadOutfit(CurrentKitty.Data.SelectedOutfit - 1);
            }

            kittyName.Object.text = Localization.GetTextFromToken(CurrentKitty.Data.Data.NameToken());
            // Level counts from 0 and is shown plus one, with 10 as the cap. Example: Level 3
            // shows "LVL 4" and Level 10 shows "Max LVL".
            kittyLevel.Object.text = "<sprite index=1> " + (CurrentKitty.Level == 10 ? "Max LVL" : "LVL " + (CurrentKitty.Level + 1).ToString());

            rarity.Object.sprite = Rarities[Utilities.SpriteIndexFromRarity(CurrentKitty.Data.DuplicateRarity)];

            kittySprite.Object.sprite = CurrentKitty.GetSprite(Kitty.KittyPose.Default);
            kittySprite.Object.color = Color.white;
            if (kittySprite.Object.sprite != null)
            {
                // Sets the image to half the sprite's pixel size (bounds times pixelsPerUnit).
                // Example: a sprite 540 pixels tall gets height 270 and y -135; one 600 pixels
                // tall gets 300 and y -135 - 15 = -150.
                int newWidth = (int)(kittySprite.Object.sprite.bounds.size.x * kittySprite.Object.sprite.pixelsPerUnit / 2.0f);
                int newHeight = (int)(kittySprite.Object.sprite.bounds.size.y * kittySprite.Object.sprite.pixelsPerUnit / 2.0f);
                if (kittySprite.Object.rectTransform.sizeDelta != new Vector2(newWidth, newHeight))
                {
                    kittySprite.Object.rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
                    int delta = (newHeight - 270) / 2;
                    kittySprite.Object.rectTransform.localPosition = new Vector3(0, -135 - delta);
                }

                // Stops any squash animation still running from the previous kitty and restores
                // normal scale.
                if (spriteFrame < 8)
                {
                    spriteFrame = 8;
                    kittySprite.Object.transform.localScale = Vector3.one;
                }
            }

            // Rebuilds the requirement rows for the new kitty before its cooldown listeners are
            // attached.
            UpdateRequirements();

            CurrentKitty.TalkCooldown += TalkCooldownUpdate;
            CurrentKitty.DateCooldown += DateCooldownUpdate;

            // Talk is available only once the talk cooldown has run out.
            buttonTalk.Object.interactable = CurrentKitty.TalkCooldown.Value <= 0.0f;

            // Closes the date picker, gift list and treat shop that may still be open for the
            // previous kitty.
            dateSelection.Object.gameObject.SetActive(false);
            transform.Find("Gifts Scroll Rect").gameObject.SetActive(false);
            GameState.CurrentState.transform.Find("Popups/Treat Shop").gameObject.SetActive(false);

            // While a date is running the date-progress panel replaces the bottom dialog.
            dateProgress.Object.gameObject.SetActive(CurrentKitty.CurrentDate != 0);
            bottomDialog.Object.gameObject.SetActive(CurrentKitty.CurrentDate == 0);
            if (CurrentKitty.CurrentDate != 0)
            {
                // A date whose timer ran out while another kitty was shown goes straight to the
                // completion state.
                if (CurrentKitty.DateCooldown.Value <= 0.0f)
                {
                    // complete date
                    CompleteDateUI(CurrentKitty);
                }
                else
                {
                    // While the date runs, Complete and Go Again stay disabled; the taiyaki and
                    // auto-run buttons appear only from tutorial state 64, and auto-run only if
                    // more dates of this kind are still needed.
                    dateProgress.Object.transform.Find("Complete Button").GetComponent<Button>().interactable = false;
                    dateProgress.Object.transform.Find("Go Again Button").GetComponent<Button>().interactable = false;
                    dateProgress.Object.transform.Find("Taiyaki Button").gameObject.SetActive(Tutorial.TutorialState >= 64);
                    dateProgress.Object.transform.Find("Auto Run Button").gameObject.SetActive(Tutorial.TutorialState >= 64 && NeedsDateRestart(CurrentKitty));
                    dateProgress.Object.transform.Find("Auto Run Button").GetComponent<Button>().interactable = !CurrentKitty.AutoRunDate;
                }

                UpdateDateUI();
            }

            PopulateOutfits();

            // The favourite-craft label and icon appear only when the kitty's FavoriteCraft is not
            // 0.
            favouriteCraft.Object.gameObject.SetActive(CurrentKitty.Data.Data.FavoriteCraft != 0);
            favouriteCraftIcon.Object.gameObject.SetActive(CurrentKitty.Data.Data.FavoriteCraft != 0);
            if (CurrentKitty.Data.Data.FavoriteCraft != 0)
            {
                var craftData = CraftManager.GetCrafts().Find(c => c.Data.Id == CurrentKitty.Data.Data.FavoriteCraft);
                // The "KittyPanel_Loves" text is a format string that receives the localized craft
                // name.
                favouriteCraft.Object.text = string.Format(Localization.GetTextFromToken("KittyPanel_Loves"), Localization.GetTextFromToken(craftData.Data.NameToken()));
                Sprite icon = Utilities.SpriteFromResource(craftData.Data.Resource);
                favouriteCraftIcon.Object.sprite = icon;
                favouriteCraftIcon.Object.gameObject.SetActive(icon != null);
            }

            // display correct amount of upgrade progress
            CurrentKitty.Data.GetDuplicateData(out int lastMin, out int lastMax);
            // Fill is progress through the current duplicate band. Example: band 2 to 6 with 4
            // duplicates gives 2 / 4 = 0.5; Supreme shows a full bar.
            int duplicates = CurrentKitty.Data.Duplicates - lastMin;
            upgradeFill.Object.fillAmount = CurrentKitty.Data.DuplicateRarity == Rarity.Supreme ? 1.0f : (float)duplicates / (lastMax - lastMin);

            // Below tutorial state 64 the action buttons and sleep icons are left as they are.
            if (Tutorial.TutorialState >= 64)
            {
                // A sleeping kitty (Asleep above 0) has all four action buttons disabled and their
                // fills hidden.
                SetInteractionButtonActive(buttonCraft, CurrentKitty.Asleep == 0);
                SetInteractionButtonActive(buttonDate, CurrentKitty.Asleep == 0);
                SetInteractionButtonActive(buttonTalk, CurrentKitty.Asleep == 0);
                SetInteractionButtonActive(buttonTreat, CurrentKitty.Asleep == 0);

                // SetInteractionButtonActive just enabled Talk, so it is disabled again while its
                // cooldown runs.
                if (CurrentKitty.TalkCooldown.Value > 0)
                {
                    buttonTalk.Object.interactable = false;
                }

                sleepIcon1.Object.gameObject.SetActive(CurrentKitty.Asleep > 0);
                sleepIcon2.Object.gameObject.SetActive(CurrentKitty.Asleep > 0);
            }
        }

        /// <summary>
        /// Child 0 of the outfit row is the no-outfit button and children 1 and 2 stand for outfits
        /// 0 and 1, so at most two outfits are shown. UnlockedOutfits and WornOutfit are bit masks
        /// with bit i for outfit i; for example, an UnlockedOutfits of 2 leaves outfit 0 locked and
        /// outfit 1 unlocked.
        /// </summary>
        void PopulateOutfits()
        {
            Transform buttonParent = transform.Find("UI/Top Dialog/Outfits");
            buttonParent.GetChild(0).GetComponent<Button>().interactable = true;
            // The no-outfit button is dimmed to half alpha whenever an outfit is selected.
            buttonParent.GetChild(0).GetComponent<Image>().color = (CurrentKitty.Data.SelectedOutfit != 0) ? new Color(1, 1, 1, 0.5f) : Color.white;

            for (int i = 0; i < Math.Min(2, CurrentKitty.Data.Data.OutfitLength); i++)
            {
                Transform item = buttonParent.GetChild(i + 1);
                Image outfitImage = item.Find("Image").GetComponent<Image>();
                string outfitSpriteName = CurrentKitty.Data.Data.Outfit(i).Value.SpriteKey;
                if ((CurrentKitty.Data.UnlockedOutfits & (1 << i)) == 0)
                {
                    outfitImage.sprite = OutfitLocked;
                }
                else if (outfitSprites.ContainsKey(outfitSpriteName))
                {
                    outfitImage.sprite = outfitSprites[outfitSpriteName];
                }
                else
                {
                    // Not cached yet, so the sprite is loaded from the bundle; the callback sets
                    // the captured image and stores the sprite for later refreshes.
                    GameState.AssetManager.GetBundle("gamedata", bundle => 
                    {
                        outfitImage.sprite = bundle.LoadAsset<Sprite>(outfitSpriteName);
                        outfitSprites[outfitSpriteName] = outfitImage.sprite;
                    });
                }

                // The notification dot marks an unlocked outfit that has never been worn. Drawing
                // the worn outfit sets its WornOutfit bit, so this method also changes kitty data.
                bool unlocked = (CurrentKitty.Data.UnlockedOutfits & (1 << i)) != 0;
                bool worn = CurrentKitty.Data.SelectedOutfit == i + 1;
                if (worn)
                {
                    CurrentKitty.Data.WornOutfit |= (1 << i);
                }
                item.GetComponent<Button>().interactable = unlocked;
                item.Find("Notification").gameObject.SetActive(unlocked && (CurrentKitty.Data.WornOutfit & (1 << i)) == 0);
                item.GetComponent<Image>().color = (CurrentKitty.Data.SelectedOutfit != i + 1) ? new Color(1, 1, 1, 0.5f) : Color.white;
            }

            // disable unused ones
            for (int i = CurrentKitty.Data.Data.OutfitLength; i < buttonParent.childCount - 1; i++)
            {
                Transform item = buttonParent.GetChild(i + 1);
                Image outfitImage = item.Find("Image").GetComponent<Image>();
                outfitImage.sprite = OutfitLocked;
                item.GetComponent<Button>().interactable = false;
                item.Find("Notification").gameObject.SetActive(false);
                item.GetComponent<Image>().color = (CurrentKitty.Data.SelectedOutfit != i + 1) ? new Color(1, 1, 1, 0.5f) : Color.white;
            }
        }

        /// <summary>
        /// index is the button's child position; LoadOutfit gets index - 1, matching how SetKitty
        /// uses SelectedOutfit. The loop then highlights only the pressed button.
        /// </summary>
        void SelectOutfit(int index)
        {
            if (CurrentKitty == null)
            {
                return;
            }

            CurrentKitty.Data.WornOutfit |= 1 << (index - 1);
            CurrentKitty.LoadOutfit(index - 1);

            Transform buttonParent = transform.Find("UI/Top Dialog/Outfits");
            for (int i = 0; i < buttonParent.childCount; i++)
            {
                buttonParent.GetChild(i).GetComponent<Image>().color = (i != index) ? new Color(1, 1, 1, 0.5f) : Color.white;
            }
        }

        /// <summary>
        /// Builds the requirement rows for reaching the next level (Level + 1). Each row gets a
        /// reactive "remaining" value whose listener redraws the text, fill and icon;
        /// UpdateRequirementProgress then feeds those values every frame.
        /// </summary>
        public void UpdateRequirements()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            int level = CurrentKitty.Level;

            VerticalLayoutGroup requirements = transform.Find("UI/Bottom Dialog/Requirements").GetComponent<VerticalLayoutGroup>();

            // Created on the first call, and again only if a kitty lists more requirements than
            // the cache holds; the row handles come from four fixed UI children.
            if (cachedRequirements == null || CurrentKitty.Data.Data.LevelRequirementLength > cachedRequirements.Length)
            {
                cachedRequirements = new RequirementPair[5];
                progressBars = new CachedObject<Image>[5];
                progressText = new CachedObject<TMP_Text>[5];
                reactiveProgress = new ReactiveProperty<long>[5];

                for (int i = 0; i < 4; i++)
                {
                    progressBars[i] = new CachedObject<Image>(gameObject, "UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1) + "/Container/Fill");
                    progressText[i] = new CachedObject<TMP_Text>(gameObject, "UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1) + "/Text");
                    reactiveProgress[i] = new ReactiveProperty<long>();
                }
            }

            // At Level 10 or above, only the Max Level label is shown and every requirement row is
            // hidden.
            transform.Find("UI/Bottom Dialog/Max Level").gameObject.SetActive(CurrentKitty.Level >= 10);
            if (CurrentKitty.Level >= 10)
            {
                for (int i = 0; i < 4; i++)
                {
                    transform.Find("UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1)).gameObject.SetActive(false);
                }
                return;
            }

            for (int i = 0; i < CurrentKitty.Data.Data.LevelRequirementLength; i++)
            {
                // cleanup from old kitty
                reactiveProgress[i].RemoveAllListeners();
                // Listeners are removed before rebinding so closures built for the previous kitty
                // stop writing into these rows.
                var levelRequirement = CurrentKitty.Data.LevelRequirement(i);
                // A zero amount or zero target for the next level hides the row and marks it None
                // so the per-frame update skips it.
                if (levelRequirement.Value.Value(level + 1) == 0 || levelRequirement.Value.Target(level + 1) == 0)
                {
                    cachedRequirements[i].Type = RequirementType.None;
                    transform.Find("UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1)).gameObject.SetActive(false);
                    continue;
                }

                cachedRequirements[i].Type = levelRequirement.Value.Requirement;
                cachedRequirements[i].Target = levelRequirement.Value.Target(level + 1);
                cachedRequirements[i].Value = levelRequirement.Value.Value(level + 1);
                cachedRequirements[i].Index = i;

                bool isTreat = false;
                // A SoftCurrency requirement whose resource matches a craft counts as a treat row,
                // and that craft is marked unlocked with experience 1 and saved if it was still
                // locked.
                if (cachedRequirements[i].Type == RequirementType.SoftCurrency)
                {
                    var crafts = CraftManager.GetCrafts();
                    foreach (var item in crafts)
                    {
                        if (item.Data.Resource == cachedRequirements[i].Target)
                        {
                            isTreat = true;
                            if (!item.Unlocked)
                            {
                                item.Unlocked = true;
                                item.Experience.Value = 1;
                                item.StoreState();
                            }

                            break;
                        }
                    }
                }

                Transform child = transform.Find("UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1));

                // Locals captured by the listener below. cachedRequirement is a copy of the
                // struct, so later writes to the array do not change what this closure sees.
                var requirementProgress = progressText[i].Object;
                var cachedRequirement = cachedRequirements[i];
                var progressBar = progressBars[i].Object;
                var progressIcon = child.Find("Icon").GetComponent<Image>();

                child.gameObject.SetActive(true);
                // Date rows use the date's icon (target minus one); other rows use the resource
                // sprite if one is registered; otherwise the generic incomplete icon is used.
                Sprite icon = ProgressIncomplete;
                if (cachedRequirements[i].Type == RequirementType.Date)
                {
                    icon = Utilities.GetGameStateComponent<DateSelection>("Kitty Panel/Dates").DateIcons[cachedRequirements[i].Target - 1];
                }
                else if (Utilities.IdToSprite.ContainsKey(cachedRequirements[i].Target))
                {
                    icon = Utilities.IdToSprite[cachedRequirements[i].Target];
                }

                // For the hearts row the displayed count starts at the real value, so the easing
                // begins from the right number.
                if (cachedRequirements[i].Type != RequirementType.Date && cachedRequirements[i].Target == Resource.HEART)
                {
                    currentHearts = CurrentKitty.Requirements[cachedRequirements[i].Index];
                }
                // The row's value is the amount still missing, floored at 0. Example: a target of
                // 500 with 320 done gives 180.
                reactiveProgress[i].Value = Math.Max(0, (long)(cachedRequirements[i].Value - CurrentKitty.Requirements[cachedRequirements[i].Index]));
                // On each change the listener redraws the text and fill; a full bar switches the
                // icon to ProgressComplete, and the fixed tint applies only to the fallback icon
                // while the row is incomplete.
                reactiveProgress[i] += value => { requirementProgress.text = GetRequirementDescription(levelRequirement.Value.Requirement, cachedRequirement); var fill = GetFillAmount(cachedRequirement); progressBar.fillAmount = fill; progressIcon.sprite = fill != 1.0f ? icon : ProgressComplete; progressIcon.color = fill == 1.0f || icon != ProgressIncomplete ? Color.white : new Color(0.9490196f, 0.5411765f, 0.6627451f); };

                Image progressFill = child.Find("Container/Fill").GetComponent<Image>();
                // The nested choice reads as follows: date rows get DateProgressColor, heart rows
                // HeartProgressColor, matched-craft rows GiftProgressColor, and any other currency
                // TreatProgressColor. The outline then copies the chosen color.
                progressFill.color = levelRequirement.Value.Requirement != RequirementType.Date ? cachedRequirements[i].Target != Resource.HEART ? isTreat ? GiftProgressColor : TreatProgressColor : HeartProgressColor : DateProgressColor;
                var progressOutline = child.Find("Container").GetComponent<Outline>();
                progressOutline.effectColor = progressFill.color;
            }

            // disable unused ones
            for (int i = CurrentKitty.Data.Data.LevelRequirementLength; i < 4; i++)
            {
                // Rows beyond the kitty's requirement count are hidden.
                transform.Find("UI/Bottom Dialog/Requirements/Kitty Requirement " + (i + 1)).gameObject.SetActive(false);
            }

            if (CurrentKitty.Data.Data.FavoriteCraft != 0 && favouriteCraftIcon.Object.sprite == null)
            {
                // Initial load can happen before sprites are loaded
                var craftData = CraftManager.GetCrafts().Find(u => u.Data.Id == CurrentKitty.Data.Data.FavoriteCraft);
                // Fills in the favourite-craft icon if SetKitty ran before resource sprites were
                // available.
                Sprite icon = Utilities.SpriteFromResource(craftData.Data.Resource);
                favouriteCraftIcon.Object.sprite = icon;
                favouriteCraftIcon.Object.gameObject.SetActive(icon != null);
            }
        }

        /// <summary>
        /// Builds the remaining-amount text for one row. Heart rows use the eased currentHearts, so
        /// the number ticks down smoothly; for example, a target of 500 and a currentHearts of
        /// 123.6 give 376 after truncation.
        /// </summary>
        string GetRequirementDescription(RequirementType type, RequirementPair requirement)
        {
            if (requirement.Target == 0)
            {
                return "Unknown requirement";
            }

            var value = Math.Max(0, (long)(requirement.Value - CurrentKitty.Requirements[requirement.Index]));

            if (type != RequirementType.Date && requirement.Target == Resource.HEART)
            {
                value = Math.Max(0, (long)(requirement.Value - currentHearts));
            }

            var resource = GameState.Universe.ResourcesByKey(requirement.Target);
            // The resource name is chosen singular or plural from the remaining amount; with no
            // resource entry it is empty.
            string resourceName = !resource.HasValue ? String.Empty : Localization.GetTextFromToken(resource.Value.SingularOrPluralToken(value));
            switch (type)
            {
                case RequirementType.Date:
                    // Date rows read "N DateName", using the date looked up by the row's target
                    // id.
                    return string.Format("{0} {1}", value.ToString("n0"), Localization.GetTextFromToken(GameState.Universe.GetDate(requirement.Target).NameToken()));
                case RequirementType.SoftCurrency:
                    return value.ToString("n0") + " " + resourceName;
                case RequirementType.SoftCurrencyLifetime:
                    return value.ToString("n0") + " " + resourceName;
            }

            return "Unknown requirement";
        }

        /// <summary>
        /// Returns progress as a 0-to-1 ratio. Example: 3 of 5 dates gives 0.6. Lifetime rows other
        /// than hearts read global totals (FreeTime for TIMEBLOCK, the resource map otherwise)
        /// rather than the kitty's own progress. The heart fill uses the real value, not the eased
        /// one.
        /// </summary>
        float GetFillAmount(RequirementPair requirement)
        {
            var resource = requirement.Target;
            var requiredAmount = requirement.Value;
            switch (requirement.Type)
            {
                case RequirementType.Date:
                    return Mathf.Clamp01((float)(CurrentKitty.Requirements[requirement.Index] / requiredAmount));
                case RequirementType.SoftCurrencyLifetime:
                    switch (resource)
                    {
                        case Resource.HEART:
                            return Mathf.Clamp01((float)(CurrentKitty.Requirements[requirement.Index] / requiredAmount));
                        case Resource.TIMEBLOCK:
                            return Mathf.Clamp01((float)((GameState.CurrentState.FreeTime) / requiredAmount));
                        default:
                            return Mathf.Clamp01((float)(GameState.CurrentState.ResourceMap[resource].Value / requiredAmount));
                    }
                case RequirementType.SoftCurrency:
                    return Mathf.Clamp01((float)(CurrentKitty.Requirements[requirement.Index] / requiredAmount));
            }
            return 0f;
        }

        /// <summary>
        /// Runs every frame. It eases the displayed hearts, pushes each row's remaining amount, and
        /// shows the level-up button and slot exclamation only when every active row has nothing
        /// left.
        /// </summary>
        void UpdateRequirementProgress()
        {
            bool levelUpVisible = true;
            for (int i = 0; i < CurrentKitty.Data.Data.LevelRequirementLength; i++)
            {
                if (cachedRequirements[i].Type == RequirementType.None)
                {
                    continue;
                }
                if (cachedRequirements[i].Type != RequirementType.Date && cachedRequirements[i].Target == Resource.HEART)
                {
                    // The gap closes by ten times its size per second. Example: a gap of 100 and a
                    // 0.016 s frame add 16. It snaps when the gap is 1 or less or the frame is
                    // longer than a second, and the branch below snaps it back if it overshoots.
                    if (currentHearts < CurrentKitty.Requirements[cachedRequirements[i].Index])
                    {
                        double deltaHearts = CurrentKitty.Requirements[cachedRequirements[i].Index] - currentHearts;
                        if (deltaHearts <= 1.0f || Time.deltaTime > 1.0f)
                        {
                            currentHearts = CurrentKitty.Requirements[cachedRequirements[i].Index];
                        }
                        else
                        {
                            currentHearts += (deltaHearts * Time.deltaTime) * 10.0f;
                        }
                    }
                    else if (currentHearts > CurrentKitty.Requirements[cachedRequirements[i].Index])
                    {
                        currentHearts = CurrentKitty.Requirements[cachedRequirements[i].Index];
                    }
                    reactiveProgress[i].Value = Math.Max(0, (long)(cachedRequirements[i].Value - currentHearts));
                }
                else
                {
                    reactiveProgress[i].Value = Math.Max(0, (long)(cachedRequirements[i].Value - CurrentKitty.Requirements[cachedRequirements[i].Index]));
                }
                // A single row with anything remaining keeps the level-up button hidden.
                if (reactiveProgress[i].Value > 0)
                {
                    levelUpVisible = false;
                }
            }

            // The level-up button appears only below level 10.
            levelUp.Object.gameObject.SetActive(levelUpVisible && CurrentKitty.Level < 10);

            // At tutorial state 20 the tutorial advances once the kitty is ready to level up.
            if (levelUpVisible && Tutorial.TutorialState == 20)
            {
                GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().Next();
            }
            SetKittyExclamation(CurrentKitty.Data.Id, levelUpVisible && CurrentKitty.Level < 10);
        }

        /// <summary>
        /// Restarts the squash animation; the new sprite appears a few frames later, in Update.
        /// </summary>
        void QueueSprite(Sprite sprite)
        {
            spriteFrame = 0;
            spriteFrameCounter = 0;
            queuedSprite = sprite;
        }

        void Update()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            // Frames run at 30 per second: 0–1 squash, 2–5 stretch, 6 settle, 7 and up normal.
            // Example: 0.1 s gives frame 3 and a scale of (0.97, 1.05). Once the frame reaches 8
            // this block stops running.
            if (spriteFrame < 8)
            {
                spriteFrameCounter += Time.deltaTime;
                spriteFrame = (int)(spriteFrameCounter * 30.0f);

                Vector3 scale = Vector3.one;
                switch (spriteFrame)
                {
                    case 0:
                    case 1:
                        scale = new Vector3(1.04f, 0.92f, 1);
                        break;
                    case 2:
                    case 3:
                        scale = new Vector3(0.97f, 1.05f, 1);
                        break;
                    case 4:
                    case 5:
                        scale = new Vector3(0.94f, 1.07f, 1);
                        break;
                    case 6:
                        scale = new Vector3(1.01f, 0.98f, 1);
                        break;
                    default:
                        scale = Vector3.one;
                        break;
                }

                kittySprite.Object.transform.localScale = scale;

                if (spriteFrame >= 4)
                {
                    // The sprite swaps at frame 4, about 0.13 s in, mid-stretch.
                    kittySprite.Object.sprite = queuedSprite;
                    kittySprite.Object.color = Color.white;
                }
            }

            // update progress circles
            UpdateRequirementProgress();

            // handle date particles
            if ((CurrentKitty.DateCooldown.Value > 0 && CurrentKitty.CurrentDate != 0) || transform.Find("Level Earnings").gameObject.activeSelf)
            {
                // Particles show while a date is counting down or the Level Earnings view is open.
                if (!dateParticles.Object.gameObject.activeSelf)
                {
                    dateParticles.Object.gameObject.SetActive(true);
                }

                // Sprites are updated only when visible, and replaced only when the kitty's date
                // sprite changed.
                if (dateSprites != null && dateSprites[0].gameObject.activeInHierarchy)
                {
                    if (dateSprites[0].sprite != CurrentKitty.DateSprite)
                    {
                        for (int i = 0; i < dateSprites.Length; i++)
                        {
                            dateSprites[i].sprite = CurrentKitty.DateSprite;
                        }
                    }

                    // In Level Earnings each sprite cycles over 2 s; the offset of i × 7.2 puts
                    // consecutive sprites 1.2 s apart in that cycle. Scale grows on an ease-out
                    // curve, and alpha holds at 1 for the first second, then falls linearly to 0.
                    if (transform.Find("Level Earnings").gameObject.activeSelf)
                    {
                        for (int i = 0; i < dateSprites.Length; i++)
                        {
                            float modifiedTime = (dateTime + i * 7.2f) % 2.0f;
                            float scalePhase = 2 * Utilities.Easing.CubicEaseOut(modifiedTime / 2.0f, 0, 1, 1);
                            float alpha = modifiedTime > 1 ? 2.0f - modifiedTime : 1.0f;
                            dateSprites[i].rectTransform.localScale = new Vector3(scalePhase, scalePhase, scalePhase);
                            dateSprites[i].color = new Color(1, 1, 1, alpha);
                        }
                    }
                    else
                    {
                        // During a date the sprites pulse between 0.7 and 1.1 and shrink in the
                        // last second. Example: 0.5 s left halves the pulse.
                        for (int i = 0; i < dateSprites.Length; i++)
                        {
                            float scalePhase = (0.9f + 0.2f * Mathf.Sin((dateTime + i) * 10.0f)) * Mathf.Min(1.0f, CurrentKitty.DateCooldown.Value);
                            dateSprites[i].rectTransform.localScale = new Vector3(scalePhase, scalePhase, scalePhase);
                            dateSprites[i].color = new Color(1, 1, 1, 1.0f);
                        }
                    }

                    dateTime += Time.deltaTime;
                }
            }
            else
            {
                if (dateParticles.Object.gameObject.activeSelf)
                {
                    dateParticles.Object.gameObject.SetActive(false);
                }
                dateTime = 0;
            }

            if (spriteTime > 0)
            {
                // When the pose timer runs out, the kitty returns to its default pose unless it is
                // already showing it.
                spriteTime -= Time.deltaTime;
                if (spriteTime < 0 && kittySprite.Object.sprite != CurrentKitty.GetSprite(Kitty.KittyPose.Default))
                {
                    QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Default));
                }
            }

            if (speechBoxTime < 1)
            {
                // (speechBoxTime − 0.75) × 4 is negative before 0.75 s and reaches 1 at 1.0 s, so
                // the box pops in during the last quarter second.
                float boxScale = Utilities.CubicEaseInOut((speechBoxTime - 0.75f) * 4f, 0.0f, 1.0f, 1.0f); // start to fade in at 75%
                speechBox.Object.transform.localScale = new Vector3(boxScale, boxScale, 1);
                speechBoxTime += Time.deltaTime;
            }
            else if (speechBoxTime != 1)
            {
                // Snaps once to exactly 1 and full scale, so this branch stops running on later
                // frames.
                speechBoxTime = 1;
                speechBox.Object.transform.localScale = new Vector3(1, 1, 1);
            }

            // Sleeping kitties
            if (CurrentKitty.Asleep > 0)
            {
                // The second icon runs half a cycle (3.5 of 7) behind the first. Each icon rises
                // 15 units per phase unit while swaying on a sine, fades in over the first unit
                // and out over the last. The phase advances 3 per second, so a cycle takes about
                // 2.3 s.
                float sleepTimeOffset = (sleepTime + 3.5f) % 7.0f;
                sleepIcon1.Object.rectTransform.localPosition = new Vector3(-40.0f + 10.0f * Mathf.Sin(sleepTime), 40.0f + sleepTime * 15.0f);
                sleepIcon2.Object.rectTransform.localPosition = new Vector3(-10.0f - 10.0f * Mathf.Sin(sleepTimeOffset), 40.0f + sleepTimeOffset * 15.0f);

                if (sleepTime > 6.0f)
                {
                    sleepIcon1.Object.color = new Color(1, 1, 1, 7.0f - sleepTime);
                }
                else if (sleepTime < 1.0f)
                {
                    sleepIcon1.Object.color = new Color(1, 1, 1, sleepTime);
                }
                else if (sleepTime < 6.0f)
                {
                    sleepIcon1.Object.color = new Color(1, 1, 1, 1.0f);
                }

                if (sleepTimeOffset > 6.0f)
                {
                    sleepIcon2.Object.color = new Color(1, 1, 1, 7.0f - sleepTimeOffset);
                }
                else if (sleepTimeOffset < 1.0f)
                {
                    sleepIcon2.Object.color = new Color(1, 1, 1, sleepTimeOffset);
                }
                else if (sleepTimeOffset < 6.0f)
                {
                    sleepIcon2.Object.color = new Color(1, 1, 1, 1.0f);
                }

                sleepTime = (sleepTime + Time.deltaTime * 3.0f) % 7.0f;
            }
        }

        /// <summary>
        /// Cost is one taiyaki per full Discount of remaining time, capped at MaximumCost, and 0
        /// when Discount is not positive. Example: 250 remaining with a Discount of 60 gives 4,
        /// capped to 3 if MaximumCost is 3.
        /// </summary>
        int GetDateTaiyakiCost(float timeRemaining)
        {
            var boost = GameState.Universe.GetKittyTaiyakiBoost(CurrentKitty.CurrentDate);
            return (boost.Discount <= 0) ? 0 : (Mathf.Min((int)boost.MaximumCost, Mathf.FloorToInt(timeRemaining / boost.Discount)));
        }

        /// <summary>
        /// The price is fixed when the button is pressed. On confirm the timer is zeroed and the
        /// Complete button is enabled; the date itself is credited only when CompleteDate runs.
        /// </summary>
        public void TaiyakiCompleteDate()
        {
            var cost = GetDateTaiyakiCost(CurrentKitty.DateCooldown.Value);
            var icon = transform.Find("Dates").GetComponent<DateSelection>().DateIcons[CurrentKitty.CurrentDate - 1];
            transform.Find("UI/Date Progress/Image").GetComponent<Image>().sprite = icon;
            Utilities.Popups.ConfirmTaiyakiPurchase(cost, () => 
            {
                CurrentKitty.DateCooldown.Value = 0;
                CompleteDateUI(CurrentKitty);
                GameState.CurrentState.QueueSave();
            }, icon, "Taiyaki Boost Date");
        }

        /// <summary>
        /// Listener on the selected kitty's date timer. With no date it forces the timer to 0; the
        /// 0 that triggers this listener again returns at once. Example: a length of 100 with 25
        /// left fills the bar to 0.75.
        /// </summary>
        void DateCooldownUpdate(float value)
        {
            if (CurrentKitty.CurrentDate == 0)
            {
                if (value != 0)
                {
                    CurrentKitty.DateCooldown.Value = 0;
                }

                return;
            }

            if (value > 0.0f)
            {
                dateProgressBar.Object.fillAmount = (CurrentKitty.DateCooldownLength - value) / CurrentKitty.DateCooldownLength;
                // The timer counts game seconds, so it is divided by TimeMultiplier for display;
                // hours come from the total, so 26 hours shows as 26, not 2.
                TimeSpan time = TimeSpan.FromSeconds(value / GameState.CurrentState.TimeMultiplier);
                double hours = Math.Floor(time.TotalHours);
                int minutes = time.Minutes;
                int seconds = time.Seconds;
                dateProgressText.Object.text = string.Format(Localization.GetTextFromToken("KittyPanel_DateProgress"), hours, minutes, seconds);
                dateTaiyakiCost.Value = GetDateTaiyakiCost(value);
            }
            else
            {
                dateProgressBar.Object.fillAmount = 1.0f;
                dateProgressText.Object.text = "Done!";

                // show completion as N/N when date is completed
                int requirement = 0, progress = 0;
                // At completion the status counts the finished date. Example: a target of 5 with 2
                // done shows "3/5", and Go Again stays available because 3 < 5. If several rows
                // match, the last one wins.
                foreach (var pair in cachedRequirements)
                {
                    if (pair.Type == RequirementType.Date && pair.Target == CurrentKitty.CurrentDate)
                    {
                        requirement = (int)pair.Value;
                        progress = (int)CurrentKitty.Requirements[pair.Index];
                    }
                }
                dateProgress.Object.transform.Find("Go Again Button").gameObject.SetActive(requirement != 0 && Mathf.Min(progress + 1, requirement) < requirement);
                transform.Find("UI/Date Progress/Requirement Status").GetComponent<TMP_Text>().text = string.Format("{0}/{1}", Mathf.Min(progress + 1, requirement), requirement);
            }
        }

        /// <summary>
        /// Refreshes the date panel's icon, requirement status, reward text and taiyaki price
        /// binding for the selected kitty's running date.
        /// </summary>
        void UpdateDateUI()
        {
            if (CurrentKitty == null || CurrentKitty.CurrentDate == 0)
            {
                return;
            }

            var date = GameState.Universe.DatesByKey(CurrentKitty.CurrentDate);
            if (!date.HasValue)
            {
                return;
            }

            Sprite icon = transform.Find("Dates").GetComponent<DateSelection>().DateIcons[CurrentKitty.CurrentDate - 1];
            transform.Find("UI/Date Progress/Image").GetComponent<Image>().sprite = icon;

            int requirement = 0, progress = 0;
            int heartRequirement = 0;
            foreach (var pair in cachedRequirements)
            {
                if (pair.Type == RequirementType.Date && pair.Target == CurrentKitty.CurrentDate)
                {
                    requirement = (int)pair.Value;
                    progress = (int)CurrentKitty.Requirements[pair.Index];
                }
                else if (pair.Type != RequirementType.Date && pair.Target == Resource.HEART)
                {
                    heartRequirement = (int)pair.Value;
                }
            }

            transform.Find("UI/Date Progress/Auto Run Button").gameObject.SetActive(requirement != 0 && NeedsDateRestart(CurrentKitty) && CurrentKitty.DateCooldown.Value > 0.0f);
            // The finished-but-uncredited date is counted only once the timer reads 0, matching
            // DateCooldownUpdate's "progress + 1".
            transform.Find("UI/Date Progress/Go Again Button").gameObject.SetActive(requirement != 0 && Mathf.Min(progress + (CurrentKitty.DateCooldown.Value != 0.0f ? 0 : 1), requirement) < requirement);

            transform.Find("UI/Date Progress/Requirement Status").gameObject.SetActive(requirement != 0);
            if (requirement != 0)
            {
                transform.Find("UI/Date Progress/Requirement Status").GetComponent<TMP_Text>().text = string.Format("{0}/{1}", Mathf.Min(progress + ((CurrentKitty.DateCooldown.Value != 0.0f) ? 0 : 1), requirement), requirement);
            }

            transform.Find("UI/Date Progress/Hearts").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("KittyPanel_DateReward"), date.Value.MinimumAward.ToString("n0"));

            // Clears earlier handlers so the taiyaki text has exactly one listener.
            dateTaiyakiCost.RemoveAllListeners();
            // A cost of 0 shows "Free" rather than a number.
            dateTaiyakiCost += value => { dateTaiyakiText.Object.text = value != 0 ? value.ToString() : "Free"; };
        }

        public void StartDate(Kitty kitty, short dateId, float cooldown, Sprite dateSprite, Sprite dateBackground, int timeBlocks, bool userInteraction = true)
        {
            // The date length has a floor of 1.5 s, raised by SUGARBOOST percent; e.g. 20
            // gives 1.8 s, and a longer given cooldown is kept.
            cooldown = Mathf.Max(1.5f * (1.0f + (float)GameState.CurrentState.ResourceMap[Resource.SUGARBOOST].Value * 0.01f), cooldown);
            // The date is recorded on the kitty first; the panel is updated below only when this
            // kitty is the selected one, and otherwise SetKitty shows it later.
            kitty.CurrentDate = dateId;
            kitty.DateCooldownLength = cooldown;
            kitty.DateCooldown.Value = cooldown;
            kitty.DateSprite = dateSprite;
            kitty.DateBackground = dateBackground;
            if (userInteraction)
            {
                // The purr plays only for player-started dates, not for automatic restarts.
                transform.Find("Cat/Purr").GetComponent<AudioSource>().Play();
            }
            if (kitty == CurrentKitty)
            {
                dateProgress.Object.gameObject.SetActive(true);
                bottomDialog.Object.gameObject.SetActive(false);
                dateProgress.Object.transform.Find("Complete Button").GetComponent<Button>().interactable = false;
                dateProgress.Object.transform.Find("Go Again Button").GetComponent<Button>().interactable = false;
                dateProgress.Object.transform.Find("Taiyaki Button").gameObject.SetActive(Tutorial.TutorialState >= 64);
                dateProgress.Object.transform.Find("Auto Run Button").gameObject.SetActive(Tutorial.TutorialState >= 64 && NeedsDateRestart(kitty));
                dateProgress.Object.transform.Find("Auto Run Button").GetComponent<Button>().interactable = !kitty.AutoRunDate;
                kitty.PlaySound(Kitty.KittySound.Date);
                QueueSprite(kitty.GetSprite(Kitty.KittyPose.Date));
                // Shows the date pose for 2 seconds before the default pose returns.
                spriteTime = 2;

                UpdateDateUI();
            }
            

            // Play time is recomputed after every start, so the total follows the dates now
            // running.
            UpdatePlayTime();

            if (userInteraction)
            {
                GameState.CurrentState.QueueSave();
            }
        }

        /// <summary>
        /// Sums the TimeBlocks of every slotted kitty currently on a date. Example: dates worth 2
        /// and 3 blocks give 5. Kitties outside the slots are not counted.
        /// </summary>
        public void UpdatePlayTime()
        {
            int time = 0;
            foreach (Kitty kitty in ActiveKitties)
            {
                if (kitty == null)
                {
                    continue;
                }

                if (kitty.CurrentDate != 0)
                {
                    var date = GameState.Universe.DatesByKey(kitty.CurrentDate);
                    time += date.Value.TimeBlocks;
                }
            }
            GameState.CurrentState.PlayTime.Value = time;
        }

        /// <summary>
        /// Go Again is enabled only if the player has enough Kash for another run of this date.
        /// </summary>
        public void CompleteDateUI(Kitty kitty)
        {
            if (kitty == CurrentKitty)
            {
                var date = GameState.Universe.DatesByKey(CurrentKitty.CurrentDate);
                dateProgress.Object.transform.Find("Complete Button").GetComponent<Button>().interactable = true;
                dateProgress.Object.transform.Find("Go Again Button").GetComponent<Button>().interactable = GameState.CurrentState.ResourceMap[Resource.KASH].Value >= date.Value.Cost;
                dateProgress.Object.transform.Find("Taiyaki Button").gameObject.SetActive(false);
                dateProgress.Object.transform.Find("Auto Run Button").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// After confirmation the date is dropped with no credit, its timer and auto-run flag are
        /// cleared, and the state is saved.
        /// </summary>
        public void CancelDate()
        {
            Utilities.Popups.ConfirmStopDate(() => 
            {
                CurrentKitty.CurrentDate = 0;
                dateProgress.Object.gameObject.SetActive(false);
                bottomDialog.Object.gameObject.SetActive(true);

                CurrentKitty.DateCooldown.Value = 0;
                CurrentKitty.DateCooldownLength = 0;
                CurrentKitty.AutoRunDate = false;

                UpdatePlayTime();

                CurrentKitty.StoreState();
                GameState.CurrentState.QueueSave();
            }, "DateCancel_Body");
        }

        public void RestartDate()
        {
            RestartDate(CurrentKitty, false);
        }

        /// <summary>
        /// Without autorun the Kash cost is paid first, and the method stops with nothing changed
        /// if funds are short. The date id is read before CompleteDate clears it, then the same
        /// date starts again with its CompletionTime.
        /// </summary>
        public void RestartDate(Kitty kitty, bool autorun = false, bool userInteraction = true, int count = 1)
        {
            short dateId = kitty.CurrentDate;
            var date = GameState.Universe.DatesByKey(dateId);

            if (!date.HasValue)
            {
                return;
            }

            if (!autorun)
            {
                if (GameState.CurrentState.ResourceMap[Resource.KASH].Value < date.Value.Cost)
                {
                    return;
                }

                // The spent Kash is also added to KASHSPENT, which tracks lifetime Kash spending, as
                // ConfirmPurchase does.
                GameState.CurrentState.ResourceMap[Resource.KASH].Value -= date.Value.Cost;
                GameState.CurrentState.ResourceMap[Resource.KASHSPENT].Value += date.Value.Cost;
            }

            CompleteDate(kitty, userInteraction, count);
            StartDate(kitty, dateId, date.Value.CompletionTime, kitty.DateSprite, kitty.DateBackground, date.Value.TimeBlocks, userInteraction);
        }

        /// <summary>
        /// Returns the index of the date requirement for the next level whose target is the kitty's
        /// current date, or -1 if there is none.
        /// </summary>
        private int GetDateRequirement(Kitty kitty)
        {
            for (int i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
            {
                var requirement = kitty.Data.LevelRequirement(i);
                RequirementType type = requirement.Value.Requirement;
                short target = requirement.Value.Target(kitty.Level + 1);

                if (type == RequirementType.Date && target == kitty.CurrentDate)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The price covers the dates still needed after the current one. Example: a target of 5
        /// with 2 done gives 5 − 2 − 1 = 2 dates, times the date cost. Confirming sets the kitty's
        /// AutoRunDate flag and disables the button.
        /// </summary>
        public void AutoRunDate()
        {
            var index = GetDateRequirement(CurrentKitty);
            var requirement = CurrentKitty.Data.LevelRequirement(index);
            var date = GameState.Universe.DatesByKey(CurrentKitty.CurrentDate);
            if (requirement.HasValue)
            {
                double remaining = (int)(requirement.Value.Value(CurrentKitty.Level + 1) - CurrentKitty.Requirements[index] - 1);
                Utilities.Popups.ConfirmKashPurchase(remaining * date.Value.Cost, () => 
                {
                    CurrentKitty.AutoRunDate = true;
                    dateProgress.Object.transform.Find("Auto Run Button").GetComponent<Button>().interactable = false;

                    if (date.Value.Cost == 0)
                    {
                        // A free purchase plays the button's click sound here.
                        GameState.CurrentState.GetComponent<Audio>().PlayOnce(dateProgress.Object.transform.Find("Auto Run Button").GetComponent<ButtonAudio>().OnMouseClick);
                    }
                }, CurrentKitty.DateSprite, "Auto Run Dates");
            }
        }

        /// <summary>
        /// Returns how many more dates are needed after the current one. Example: a target of 5
        /// with 2 done gives 2. It returns -1 when no requirement matches the current date.
        /// </summary>
        public int GetRemainingDateCount(Kitty kitty)
        {
            int index = GetDateRequirement(kitty);
            if (index == -1)
            {
                return -1;
            }

            var requirement = kitty.Data.LevelRequirement(index);

            if (requirement.HasValue)
            {
                if (kitty.CurrentDate != requirement.Value.Target(kitty.Level + 1))
                {
                    return -1;
                }
                return (int)(requirement.Value.Value(kitty.Level + 1) - kitty.Requirements[index] - 1);
            }

            return -1;
        }

        public bool NeedsDateRestart(Kitty kitty)
        {
            // True only when at least one more date is needed after the current one.
            return GetRemainingDateCount(kitty) > 0;
        }

        public void CompleteDate()
        {
            CompleteDate(CurrentKitty, true, 1);
        }

        /// <summary>
        /// count is how many dates to credit at once. CurrentDate is cleared first, so the kitty
        /// counts as free even if the date id no longer resolves.
        /// </summary>
        public void CompleteDate(Kitty kitty, bool userInteraction, int count)
        {
            if (count <= 0)
            {
                return;
            }

            short dateId = kitty.CurrentDate;
            kitty.CurrentDate = 0;
            var date = GameState.Universe.DatesByKey(dateId);
            if (!date.HasValue)
            {
                return;
            }
            float heartsGenerated = date.Value.HeartsGenerated;

            UpdatePlayTime();

            // Update requirements if needed
            if (kitty.Level < 10)
            {
                var prev = kitty.Data.LevelRequirement(kitty.Level - 1);
                // Date rows for this date that are not yet full gain count; each heart row adds
                // MinimumAward × count through AddHearts, which caps it at the room left.
                for (int i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
                {
                    var requirement = kitty.Data.LevelRequirement(i);
                    RequirementType type = requirement.Value.Requirement;
                    short target = requirement.Value.Target(kitty.Level + 1);
                    double value = requirement.Value.Value(kitty.Level + 1);

                    if (type == RequirementType.Date && kitty.Requirements[i] < value && target == dateId)
                    {
                        kitty.Requirements[i] += count;
                    }
                    else if (type != RequirementType.Date && target == Resource.HEART)
                    {
                        AddHearts(kitty, date.Value.MinimumAward * count, userInteraction);
                    }

                    if (CurrentKitty == kitty)
                    {
                        // From level 5 up the kitty uses its Great date line, otherwise its Good
                        // one.
                        SpeechBox(Localization.GetTextFromToken(kitty.Data.Data.DateToken(kitty.Level >= 5 ? SuccessRating.Great : SuccessRating.Good)));
                    }
                }
            }

            if (CurrentKitty == kitty)
            {
                QueueSprite(kitty.GetSprite(Kitty.KittyPose.Default));
                emote.SetEmote(CurrentKitty, Emote.EmoteType.Date);

                dateProgress.Object.gameObject.SetActive(false);
                bottomDialog.Object.gameObject.SetActive(true);
            }
            // TOTALDATES grows even when the kitty is at max level.
            GameState.CurrentState.ResourceMap[Resource.TOTALDATES].Value += count;

            // save it
            if (userInteraction)
            {
                // Only player actions write the kitty state and queue a save here; with
                // userInteraction false neither happens in this method.
                kitty.StoreState();
                GameState.CurrentState.QueueSave();
            }
        }

        /// <summary>
        /// Toggles both the button and its Fill child, so the cooldown fill is hidden along with a
        /// disabled button.
        /// </summary>
        void SetInteractionButtonActive(CachedObject<Button> button, bool active)
        {
            button.Object.interactable = active;
            button.Object.transform.Find("Fill").gameObject.SetActive(active);
        }

        /// <summary>
        /// Asleep counts the taps needed to wake the kitty. Example: at 3, two taps bring it to 1
        /// with the sleep pose each time, and the third tap wakes it, re-enables the buttons and
        /// pets it.
        /// </summary>
        void Click()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            if (CurrentKitty.Asleep > 1)
            {
                --CurrentKitty.Asleep;
                QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Sleep));
                return;
            }
            else if (CurrentKitty.Asleep == 1)
            {
                SetInteractionButtonActive(buttonCraft, true);
                SetInteractionButtonActive(buttonDate, true);
                SetInteractionButtonActive(buttonTalk, true);
                SetInteractionButtonActive(buttonTreat, true);

                sleepIcon1.Object.gameObject.SetActive(false);
                sleepIcon2.Object.gameObject.SetActive(false);

                CurrentKitty.Asleep = 0;
            }

            if (spriteTime <= 0)
            {
                // The tickle line appears only when no pose timer is running; its rating is Bad
                // below level 4, Good from 4 to 6, and Great from 7 up.
                SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.TickleToken(CurrentKitty.Level >= 4 ? (CurrentKitty.Level >= 7 ? SuccessRating.Great : SuccessRating.Good) : SuccessRating.Bad)));
            }

            var craft = CraftManager.GetCrafts().Find(c => c.Data.Id == CurrentKitty.Data.Data.FavoriteCraft);
            int level = craft == null ? 1 : craft.Level.Value + 1;

            if (Tutorial.TutorialState >= 20)
            {
                // Pet hearts are 6 + (LEVEL + 1 + level). Example: LEVEL 2 with a favourite craft
                // at level 0 gives 6 + 3 + 1 = 10.
                AddHearts(CurrentKitty, 6 + (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value + 1 + level));
            }
            CurrentKitty.PlaySound(Kitty.KittySound.Pet);
            QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Pet));
            spriteTime = 2;
        }

        void Talk()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            // Starts the cooldown and disables Talk right away; TalkCooldownUpdate enables it
            // again when the cooldown reaches 0.
            CurrentKitty.TalkCooldown.Value = Kitty.TalkCooldownLength;
            buttonTalk.Object.interactable = false;

            var craft = CraftManager.GetCrafts().Find(c => c.Data.Id == CurrentKitty.Data.Data.FavoriteCraft);
            int level = craft == null ? 1 : craft.Level.Value + 1;

            // Example: LEVEL 2 with a favourite craft at level 1 (so level is 2) gives 50 + 20 × 3
            // × 2 = 170 hearts.
            AddHearts(CurrentKitty, 50 + 20 * (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value + 1) * level);

            gameAudio.PlayOnce(Audio.BuiltInSounds.Talk);
            CurrentKitty.PlaySound(Kitty.KittySound.GreetGreat);

            // Level / 2 selects one of the talk lines, so each pair of levels shares a line.
            SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.TalkToken(CurrentKitty.Level / 2)));

            QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Talk));
            emote.SetEmote(CurrentKitty, Emote.EmoteType.Talk);
            spriteTime = 2;
        }

        void Craft()
        {
            // The callback receives the chosen craft id; only the sound depends on whether it is
            // the favourite.
            Utilities.Popups.DisplayCraftInventory((id) =>
            {
                if (id == CurrentKitty.Data.Data.FavoriteCraft)
                {
                    CurrentKitty.PlaySound(Kitty.KittySound.GiftGreat);
                }
                else
                {
                    CurrentKitty.PlaySound(Kitty.KittySound.GiftGood);
                }
                QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Gift));
                emote.SetEmote(CurrentKitty, Emote.EmoteType.Gift);
                spriteTime = 2;
            });
        }

        void Gift()
        {
            // Favourite, least favourite and any other treat each get their own sound and Great,
            // Bad or Good line.
            Utilities.Popups.DisplayGiftInventory((id) =>
            {
                if (id == CurrentKitty.Data.Data.FavoriteTreat)
                {
                    CurrentKitty.PlaySound(Kitty.KittySound.GiftGreat);
                    SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.GiftToken(SuccessRating.Great)));
                }
                else if (id == CurrentKitty.Data.Data.LeastFavoriteTreat)
                {
                    CurrentKitty.PlaySound(Kitty.KittySound.GiftBad);
                    SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.GiftToken(SuccessRating.Bad)));
                }
                else
                {
                    CurrentKitty.PlaySound(Kitty.KittySound.GiftGood);
                    SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.GiftToken(SuccessRating.Good)));
                }

                QueueSprite(CurrentKitty.GetSprite(Kitty.KittyPose.Gift));
                emote.SetEmote(CurrentKitty, Emote.EmoteType.Treat);
                spriteTime = 2;
            });
        }

        void Date()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            // Opens the date picker; the picked date is expected to come back through StartDate.
            dateSelection.Object.gameObject.SetActive(true);
        }

        void TalkCooldownUpdate(float value)
        {
            // Talk uses the fixed Kitty.TalkCooldownLength as the full length.
            UpdateCooldown(value, Kitty.TalkCooldownLength, buttonTalk.Object, cooldownTalk.Object);
        }

        void UpdateCooldown(float cooldownLeft, float cooldownLength, Button button, Image fill)
        {
            if (cooldownLeft > 0.0f)
            {
                // Fill shows elapsed time. Example: a length of 60 with 15 left gives 0.75. At 0
                // the button is enabled again and the fill is full.
                fill.fillAmount = (cooldownLength - cooldownLeft) / cooldownLength;
            }
            else
            {
                button.interactable = true;
                fill.fillAmount = 1.0f;
            }
        }

        void SpeechBox(string text)
        {
            // Restarting the timer makes Update scale the box in again with the new line.
            speechBoxText.Object.text = text;
            // Restarting the timer makes Update scale the box in again with the new line.
            speechBoxTime = 0;
        }

        public void HideSpeechBox()
        {
            // speechBoxTime is left as is, so a box at rest stays hidden until the next SpeechBox
            // call.
            speechBox.Object.transform.localScale = new Vector3(0.0f, 0.0f, 1);
        }

        /// <summary>
        /// For each heart row, count is cut to the room left, and the cut value carries on to later
        /// rows and to TOTALHEARTS. Example: a target of 1000 with 950 done turns 100 into 50. At
        /// Level 10 or above the full count goes to TOTALHEARTS.
        /// </summary>
        public void AddHearts(Kitty kitty, double count, bool userInteraction = true)
        {
            if (kitty.Level < 10)
            {
                for (int i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
                {
                    var requirement = kitty.Data.LevelRequirement(i);
                    RequirementType type = requirement.Value.Requirement;
                    short target = requirement.Value.Target(kitty.Level + 1);
                    double value = requirement.Value.Value(kitty.Level + 1);

                    if (type != RequirementType.Date && target == Resource.HEART)
                    {
                        count = Math.Min(count, value - kitty.Requirements[i]);

                        if (count > 0)
                        {
                            kitty.Requirements[i] += count;

                            kitty.StoreState();

                            if (userInteraction)
                            {
                                GameState.CurrentState.QueueSave();
                            }

                            if (!Settings.ParticlesDisabled && kitty == CurrentKitty && gameObject.activeInHierarchy)
                            {
                                if (userInteraction)
                                {
                                    // At most 50 particles are emitted, and only for player-driven
                                    // gains on the selected kitty while the panel is visible.
                                    heartParticles.Object.Emit((int)Math.Min(50, count));
                                }
                            }
                        }
                    }
                }
            }

            // A negative total is reset to 0 before the new hearts are added.
            if (GameState.CurrentState.ResourceMap[Resource.TOTALHEARTS].Value < 0)
            {
                GameState.CurrentState.ResourceMap[Resource.TOTALHEARTS].Value = 0;
            }

            if (count > 0)
            {
                GameState.CurrentState.ResourceMap[Resource.TOTALHEARTS].Value += count;
            }
        }

        public void LevelUp()
        {
            if (CurrentKitty == null)
            {
                return;
            }

            if (CurrentKitty.Level < 10)
            {
                // Reset this because we're calculating things client side and it messes with the math
                currentHearts = 0;

                // SetKitty then redraws the whole panel for the new level, and the fireworks
                // sprite becomes the particle image.
                CurrentKitty.LevelUp();
                GameState.CurrentState.QueueSave();

                SetKitty(CurrentKitty);
                CurrentKitty.DateSprite = Fireworks;

                SpeechBox(Localization.GetTextFromToken(CurrentKitty.Data.Data.UpgradeToken(CurrentKitty.Level / 2)));

                emote.SetEmote(CurrentKitty, Emote.EmoteType.LevelUp);

                // notify popups that we've updated a kitty
                OnKittyUpdate?.Invoke();

                // The slot's exclamation is cleared at once instead of waiting for the next
                // frame's check.
                SetKittyExclamation(CurrentKitty.Data.Id, false);

                GameState.CurrentState.transform.Find("Popups/Catsanova").GetComponent<Catsanova>().InitRequirements();
            }

            if (Tutorial.TutorialState == 24)
            {
                // At tutorial state 24 the tutorial advances after the level-up press, even if the
                // kitty is already at max level.
                GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().Next();
            }
        }

        /// <summary>
        /// Uses the ActiveKitties index as the slot child index, which holds because
        /// UpdateKittySlots orders both the same way.
        /// </summary>
        void SetKittyExclamation(short id, bool visible)
        {
            for (int i = 0; i < ActiveKitties.Count; i++)
            {
                if (ActiveKitties[i] != null && ActiveKitties[i].Data != null && ActiveKitties[i].Data.Id == id)
                {
                    Transform slot = transform.Find("Slots/Viewport/Content").GetChild(i);
                    slot.Find("Exclamation").gameObject.SetActive(visible);
                }
            }
        }

        public void NapTime()
        {

            // Every unlocked kitty naps, not only the slotted ones; the selected kitty is then
            // redrawn so sleep icons and buttons update.
            foreach (var kitty in UnlockedKitties)
            {
                AllKitties[kitty].Naptime();
            }

            if (CurrentKitty != null)
            {
                SetKitty(CurrentKitty);
            }

            // notify popups that we've updated a kitty
            OnKittyUpdate?.Invoke();
        }

        public void StoreState()
        {
            if (UnlockedKitties.Count == 0)
            {
                // With nothing unlocked the saved lists are read back first, so an empty in-memory
                // set does not wipe the save.
                LoadState();
            }

            if (UnlockedKitties.Count > 0)
            {
                List<short> sorted = new List<short>();
                foreach (var key in UnlockedKitties)
                {
                    sorted.Add(key);
                }
                // Ids are stored sorted and colon-separated. Example: {7, 2, 5} becomes "2:5:7".
                sorted.Sort();
                string output = sorted[0].ToString();
                for (int i = 1; i < sorted.Count; i++)
                {
                    output += ":" + sorted[i];
                }
                PlayerPrefs.SetString("UnlockedKitties", output);
            }
            else
            {
                PlayerPrefs.DeleteKey("UnlockedKitties");
            }

            if (KittySlots != null && KittySlots.Length > 0)
            {
                // Each slot keeps its position, with "null" for a gap. Example: "3:null:8:null".
                string output = KittySlots[0] != null ? KittySlots[0].Id.ToString() : "null";
                for (int i = 1; i < KittySlots.Length; i++)
                {
                    output += ":" + (KittySlots[i] != null ? KittySlots[i].Id.ToString() : "null");
                }
                PlayerPrefs.SetString("ActiveKitties", output);
            }
            else
            {
                PlayerPrefs.DeleteKey("ActiveKitties");
            }
        }

        public void LoadState()
        {
            // Runs once: a version of 0 resets the five per-rarity requirement ids, then the
            // version is set to 1.
            if (PlayerPrefs.GetInt("KittyRequirementVersion", 0) == 0)
            {
                PlayerPrefs.SetInt("CommonRequirementId", 0);
                PlayerPrefs.SetInt("UncommonRequirementId", 0);
                PlayerPrefs.SetInt("RareRequirementId", 0);
                PlayerPrefs.SetInt("LegendaryRequirementId", 0);
                PlayerPrefs.SetInt("SupremeRequirementId", 0);
                PlayerPrefs.SetInt("KittyRequirementVersion", 1);
            }

            UnlockedKitties.Clear();
            string[] saved = PlayerPrefs.GetString("UnlockedKitties", string.Empty).Split(':');
            foreach (var id in saved)
            {
                // Entries that are not numbers, are 0 or below, or repeat are dropped.
                if (short.TryParse(id, out short parsedId))
                {
                    if (!UnlockedKitties.Contains(parsedId) && parsedId > 0)
                    {
                        UnlockedKitties.Add(parsedId);
                    }
                }
            }

            // populate kitty slots

            // figure out what active kitties
            bool emptyKittySlots = true;
            // The default is four empty slots; the array takes its length from the saved list, and
            // ids missing from AllKitties leave their slot null.
            string[] loadedKitties = PlayerPrefs.GetString("ActiveKitties", "null" + ":" + "null" + ":" + "null" + ":" + "null").Split(':');
            KittySlots = new KittyData[loadedKitties.Length];
            for (int i = 0; i < loadedKitties.Length; i++)
            {
                if (short.TryParse(loadedKitties[i], out short parsedId))
                {
                    if (AllKitties.ContainsKey(parsedId))
                    {
                        KittySlots[i] = AllKitties[parsedId];
                        emptyKittySlots = false;
                    }
                }
            }

            // The tutorial state is read here, so Init's call to LoadState sets it before any UI
            // work.
            Tutorial.TutorialState = PlayerPrefs.GetInt("TutorialState", 0);

            if (Tutorial.TutorialState > 0)
            {
                // Once the tutorial has started, kitty 1 is unlocked, and it fills slot 0 if every
                // slot was empty.
                if (!UnlockedKitties.Contains(AllKitties[1].Id))
                {
                    UnlockedKitties.Add(AllKitties[1].Id);
                }

                if (emptyKittySlots)
                {
                    KittySlots[0] = AllKitties[1];
                }
            }

            // Unlocks are rebuilt from every claimed Catsanova reward; a STARTINGKITTY reward with Qty below 1024 carries
            // the kitty id in Qty, so claiming rewards 1..N re-adds those kitties even if the
            // saved list lacks them.
            for (int i = 0; i < (int)GameState.CurrentState.ResourceMap[Resource.LEVEL].Value; i++)
            {
                // Catsanova rewards are read for levels 1 through the player's LEVEL.
                var item = GameState.Universe.Catsanova(i + 1);
                if (item.HasValue)
                {
                    for (int r = 0; r < item.Value.RewardLength; r++)
                    {
                        var reward = item.Value.Reward(r);
                        if (!reward.HasValue) continue;
                        ResourceBundle resource = reward.Value;
                        if (resource.Id == Resource.STARTINGKITTY && resource.Qty < 1024)
                        {
                            if (!UnlockedKitties.Contains(reward.Value.Qty))
                            {
                                UnlockedKitties.Add(reward.Value.Qty);
                            }
                        }
                    }
                }
            }
        }
    }
}
