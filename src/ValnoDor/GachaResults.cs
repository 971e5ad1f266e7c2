namespace ValnoDor
{
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class GachaResults : MonoBehaviour
    {
        private CachedObject<Image> basket;                                     // The Object that holds the Active Basket plus truck graphics
        private CachedObject<Image> flash;                                      // The flash drawing over the screen when the basket reveals
        private CachedObject<Image> basketFront;                                // The front of the basket that covers to kittyResult
        private CachedObject<Image> basketBack;                                 // The back of the basket the kittyResult is behind
        private GameObject baskets;                                             // The baskets are variations of the gachaReward. They come in 2 frames allowing us to fall backwards
        public Sprite[] BasketBacks;                                            // All sprites for the back of the Active Baskets
        public Sprite[] BasketFronts;                                           // All sprites for the front of the Active Baskets
        private float currentTime;                                              // Current time of either active animation
        public Sprite[] RewardSprite;                                           // All sprites that can be displayed as a reward for the user
        public Sprite[] Rarities;                                               // All rarity sprites
        public Sprite[] Presents;                                               // All sprites for the presents box lid (should look attractive but not beat out kitty)
        public Sprite[] KittyBackgrounds;                                       // Backgrounds for kitties (nearly acting as a glow)
        public Sprite CremeIcon;                                                // Legendary icon for Creme Brule
        public Sprite WonkyIcon;                                                // Legendary icon for Wonky
        public Color[] RarityColors;                                            // Colors of each border
        private CachedObject<Image>[] spriteBurstWhite;
        private CachedObject<Image>[] spriteBurstColor;
        private CachedObject<Image> largeBurst1;
        private CachedObject<Image> largeBurst2;
        private float burstAnimation;                                           // Animation value for any progressive angle changes
        private UnityAction onClaimAction;                                      // Callback function to execute when Claim is hit
        
        /// <summary>
        /// Setup the rarity colors of the giveaway UI
        /// </summary>
        /// <param name="basketType">Which basket have we opened</param>
        private void SetupPull(GachaBasket basketType)
        {
            // Cache the basket so it's not literally looping through every single object every call
            if (this.basket == null)
            {
                this.basket = new CachedObject<Image>(this.gameObject, "Basket Animation");
                this.flash = new CachedObject<Image>(this.gameObject, "White Flash");
                this.basketBack = new CachedObject<Image>(this.gameObject, "Basket Animation/Basket");
                this.basketFront = new CachedObject<Image>(this.gameObject, "Basket Animation/Basket/Basket Foreground");
                this.baskets = this.transform.Find("Baskets").gameObject;
            }

            // Configure the object to be the appropriate size and state
            this.basketBack.Object.sprite = this.BasketBacks[(int)basketType];
            this.basketFront.Object.sprite = this.BasketFronts[(int)basketType];
            // A zero scale is the starting point RollAsync grows from.
            this.basket.Object.rectTransform.localScale = new Vector3(0.0f, 0.0f, 1.0f); // 0 scale indicates we are ready to scale up
            this.basket.Object.gameObject.SetActive(true);
            this.flash.Object.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            this.baskets.SetActive(false);
            this.transform.Find("Baskets/Gacha Reward 2").gameObject.SetActive(true); // PullCatsanova may have hidden it
            this.gameObject.SetActive(true);
            // Both timers restart here. RollAsync loops until currentTime reaches 1, and the burst
            // rotation starts from angle 0.
            this.currentTime = 0.0f;
            this.burstAnimation = 0;
            // Reset on every pull because a duplicate kitty from an earlier pull leaves
            // OnDuplicateKitty in place. Without this, a later pull's Claim would open the stale
            // duplicate dialog instead of closing.
            this.onClaimAction = this.OnClose;
            this.ScaleCenterBasket();
        }

        private void ScaleCenterBasket()
        {
            // Only the center slot is enlarged by 1.3.
            Transform t = transform.Find("Baskets/Gacha Reward 2");
            t.localScale = new Vector3(1.3f, 1.3f, 1);
        }
        /// <summary>
        /// Initiate a gacha pull
        /// </summary>
        /// <param name="rewards">The rewards that have been won</param>
        /// <param name="basketType">What basket was used during the pull</param>
        public void Pull(GachaSystem.RolledReward[] rewards, GachaBasket basketType)
        {
            // Calling setup next is ILLEGAL
            this.SetupPull(basketType);
            // SetupPull must run before the UpdatePrefab calls. It resets onClaimAction to
            // OnClose, and AwardKitty may then switch it to OnDuplicateKitty for a duplicate
            // kitty. Running setup afterwards would drop that override and skip the duplicate
            // dialog. rewards needs at least three entries, one per slot.
            this.UpdatePrefab(this.transform.Find("Baskets/Gacha Reward 1"), rewards[0]);
            this.UpdatePrefab(this.transform.Find("Baskets/Gacha Reward 2"), rewards[1]);
            this.UpdatePrefab(this.transform.Find("Baskets/Gacha Reward 3"), rewards[2]);
            this.transform.Find("Baskets/Gacha Reward 1").gameObject.SetActive(true);
            this.transform.Find("Baskets/Gacha Reward 3").gameObject.SetActive(true);
            GachaItem.Items = 3;
            this.StartCoroutine(this.RollAsync(rewards, basketType, null));
        }

        /// <summary>
        /// Invoked when the tutorial has reached the 2nd swipe step. Shows a single item.
        /// </summary>
        /// <param name="onComplete">
        /// Called when the user taps claim, positions the user into step 3 of the tutorial. Should yield
        /// a callback to Tutorial so we can request the user claim the kitty.
        /// </param>
        public void PullTutorial(UnityAction onComplete)
        {
            this.SetupPull(GachaBasket.Premium);

            // This array would usually contain multiple rewards, but hey! It's the basket with guaranteed kitties
            GachaSystem.RolledReward[] rewards = new GachaSystem.RolledReward[1];
            // Only BasketType is set; RollAsync needs nothing else from this entry.
            rewards[0] = new GachaSystem.RolledReward()
            {
                BasketType = GachaBasket.Premium,
            };

            // Enable / disable every right/left element
            this.transform.Find("Baskets/Gacha Reward 1").gameObject.SetActive(false);
            this.transform.Find("Baskets/Gacha Reward 3").gameObject.SetActive(false);
            Transform prefab = this.transform.Find("Baskets/Gacha Reward 2");

            // We've got to actually award the kitty. prefab comes into play a little later, but the rest is similiar.
            Kitties kittyController = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            // Always awards the kitty at AllKitties index 1. The Contains check below keeps a
            // repeat run of the tutorial from adding the id twice.
            KittyData kitty = kittyController.AllKitties[1];

            // Copying title behavior from UpdatePrefab
            string kittyName = string.Format("{0}", Localization.GetTextFromToken(kitty.Data.NameToken()));

            // Override some default progress behavior
            prefab.transform.Find("Kitty").GetComponent<Image>().sprite = this.Rarities[Utilities.SpriteIndexFromRarity(Rarity.Common)];
            prefab.transform.Find("Kitty/Background").GetComponent<Image>().sprite = this.KittyBackgrounds[Utilities.SpriteIndexFromRarity(Rarity.Common)];
            prefab.transform.Find("Kitty/Border").GetComponent<Image>().color = this.RarityColors[Utilities.SpriteIndexFromRarity(Rarity.Common)];

            // Award the Kitty
            if (!kittyController.UnlockedKitties.Contains(kitty.Id))
            {
                kittyController.UnlockedKitties.Add(kitty.Id);
            }

            // Invoke Update and store state to disk
            if (kittyController.OnKittyUpdate != null) { kittyController.OnKittyUpdate(); }
            kittyController.StoreState();

            // Load the icon
            kitty.OnIconLoad(icon =>
            {
                this.AddKittySprite(prefab, icon);
            });
            kitty.LoadIcon();

            // Copied from UpdatePrefab
            prefab.transform.Find("Title/Text").GetComponent<TMP_Text>().text = kittyName;
            prefab.transform.Find("Title").gameObject.SetActive(false);
            prefab.transform.Find("Reward").gameObject.SetActive(false);
            prefab.transform.Find("Kitty").gameObject.SetActive(true);
            prefab.transform.Find("Present").GetComponent<Image>().sprite = this.Presents[0];

            // Flush the local to disk and enqueue a save
            GameState.CurrentState.QueueSave();

            // Let the user know they have obtained the Kitty
            GachaItem.Items = 1;
            this.StartCoroutine(this.RollAsync(rewards, GachaBasket.Premium, onComplete));
        }

        /// <summary>
        /// Invoked when a Catsanova rank is claimed, to show its rewards.
        /// </summary>
        /// <param name="kittyId">
        /// The kitty awarded in the center slot, or 0 to show the third resource there instead.
        /// All rewards are revealed in a single animation.
        /// </param>
        /// <param name="onComplete">
        /// Called when the user taps claim, positions the user into step 5 of the tutorial. Should yield
        /// a callback to Tutorial so we can request the user claim the Fish Snacks.
        /// </param>
        public void PullCatsanova(
           short resource1,
           int qty1,
           short resource2,
           int qty2,
           short resource3,
           int qty3,
           short kittyId,
           UnityAction onComplete)
        {
            this.SetupPull(GachaBasket.Premium);
            UniverseModel univ = GameState.Universe;

            //  So this one gets a little bit crazy with the special transforms, but here's the layout of what is displayed:
            //      transform.Find("Baskets/Gacha Reward 2")    :   Fish Snacks     : qty3
            //      transform.Find("Baskets/Gacha Reward 1")    :   Fish Kibble     : qty1
            //      transform.Find("Baskets/Gacha Reward 3")    :   Fish Kibble     : qty2
            //      kitty (Creme Brulee)     : Kitty             : kittyId
            //

            // Award the Kitty first
            if (kittyId != 0)
            {
                UnityEngine.Transform prefab = this.transform.Find("Baskets/Gacha Reward 2");

                // We've got to actually award the kitty. prefab comes into play a little later, but the rest is similiar.
                Kitties kittyController = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                // AllKitties is indexed directly by kittyId here.
                KittyData kitty = kittyController.AllKitties[kittyId];

                // Copying title behavior from UpdatePrefab
                string kittyName = string.Empty;
                prefab.transform.Find("Kitty").gameObject.SetActive(true);
                prefab.transform.Find("Reward").gameObject.SetActive(false);
                this.AwardKitty(kitty, prefab, new GachaSystem.RolledReward(GachaBasket.Premium, new GachaRankRewardModel(), false), ref kittyName, true);
                prefab.transform.Find("Title/Text").GetComponent<TMP_Text>().text = kittyName;
            }
            else if (qty3 != 0)
            {
                UnityEngine.Transform prefab = this.transform.Find("Baskets/Gacha Reward 2");
                prefab.gameObject.SetActive(true);
                // This mirrors the side slots below: resource sprite, fitted size, and a quantity
                // title with a singular or plural name.
                prefab.transform.Find("Reward").GetComponent<Image>().sprite = Utilities.SpriteFromResource(resource3);
                this.UpdateImageSize(prefab.transform.Find("Reward").GetComponent<Image>());
                prefab.transform.Find("Kitty").gameObject.SetActive(false);
                prefab.transform.Find("Reward").gameObject.SetActive(true);
                prefab.transform.Find("Title/Text").GetComponent<TMP_Text>().text = string.Format("{0} {1}", qty3, Localization.GetTextFromToken(univ.ResourcesByKey(resource3).Value.SingularOrPluralToken(qty3)));
                prefab.transform.Find("Present").GetComponent<Image>().sprite = this.Presents[5]; // Mystery box
            }
            else
            {
                this.transform.Find("Baskets/Gacha Reward 2").gameObject.SetActive(false);
            }

            this.transform.Find("Baskets/Gacha Reward 2/Title").gameObject.SetActive(false);

            // Fish kibble #1 - replaces Creme Brulee actually LOL
            UnityEngine.Transform prefab1 = this.transform.Find("Baskets/Gacha Reward 1");
            prefab1.gameObject.SetActive(true);
            prefab1.transform.Find("Reward").GetComponent<Image>().sprite = Utilities.SpriteFromResource(resource1);
            this.UpdateImageSize(prefab1.transform.Find("Reward").GetComponent<Image>());
            prefab1.transform.Find("Reward").gameObject.SetActive(true);
            prefab1.transform.Find("Kitty").gameObject.SetActive(false);
            prefab1.transform.Find("Title/Text").GetComponent<TMP_Text>().text = string.Format(
                "{0} {1}",
                qty1,
                Localization.GetTextFromToken(univ.ResourcesByKey(resource1).Value.SingularOrPluralToken(qty1)));
            prefab1.transform.Find("Title").gameObject.SetActive(false);

            // Fish kibble #2 ---- there was already fish kibble in the 3rd slot before we made modifications
            UnityEngine.Transform prefab3 = this.transform.Find("Baskets/Gacha Reward 3");
            prefab3.gameObject.SetActive(true);
            prefab3.transform.Find("Reward").GetComponent<Image>().sprite = Utilities.SpriteFromResource(resource2);
            this.UpdateImageSize(prefab3.transform.Find("Reward").GetComponent<Image>());
            prefab3.transform.Find("Reward").gameObject.SetActive(true);
            prefab3.transform.Find("Kitty").gameObject.SetActive(false);
            prefab3.transform.Find("Title/Text").GetComponent<TMP_Text>().text = string.Format(
                "{0} {1}",
                qty2,
                Localization.GetTextFromToken(univ.ResourcesByKey(resource2).Value.SingularOrPluralToken(qty2)));
            prefab3.transform.Find("Title").gameObject.SetActive(false);

            // Give the user the rest of the resources
            Utilities.AddSoftCurrency(resource1, qty1);
            Utilities.AddSoftCurrency(resource2, qty2);
            Utilities.AddSoftCurrency(resource3, qty3);

            // Flush the local to disk and enqueue a save
            GameState.CurrentState.QueueSave();

            // Animate the Fish Snacks / Kitty (copy pasted from a regular Gacha)
            GachaSystem.RolledReward[] rolls = new GachaSystem.RolledReward[]
            {
                new GachaSystem.RolledReward()
                {
                    BasketType = GachaBasket.Premium,
                },
            };

            // Pulling again is intentional. We could hack stats but this is worse hack that those ones and this is way easier.
            this.gameObject.SetActive(true);
            // One present per shown slot; PullTutorial sets 1 and Pull sets 3.
            GachaItem.Items = this.transform.Find("Baskets/Gacha Reward 2").gameObject.activeSelf ? 3 : 2;
            StartCoroutine(this.RollAsync(rolls, GachaBasket.Premium, onComplete));
        }

        /// <summary>
        /// Basically just a copied version of the inner logic of UpdatePrefab, for giving some useful
        /// context for the tutorial.
        /// </summary>
        private void AwardKitty(KittyData kitty, Transform prefab, GachaSystem.RolledReward reward, ref string rewardString, bool addToKittySlot = false)
        {
            Kitties kittyController = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            if (kitty == null)
            {
                // Stupid Catsanova don't load. Just reward a few Bells or Taiyaki and call it a day here.
                short resId = reward.BasketType == GachaBasket.Basic || reward.BasketType == GachaBasket.Uncommon ? Resource.BELL : Resource.TAIYAKI;
                int count = reward.BasketType == GachaBasket.Basic ? 1 : reward.BasketType == GachaBasket.Uncommon ? 3 : reward.BasketType == GachaBasket.Premium ? 200 : 400;
                rewardString = string.Format("{0} {1}", count, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(resId).Value.PluralToken()));
                prefab.Find("Reward").GetComponent<Image>().sprite = Utilities.SpriteFromResource(resId);
                prefab.Find("Kitty").gameObject.SetActive(false);
                prefab.Find("Reward").gameObject.SetActive(true);
                prefab.Find("Present").GetComponent<Image>().sprite = this.Presents[5]; // Mystery box
                Utilities.AddSoftCurrency(resId, count);
            }
            else
            {
                // Kitty
                Rarity rarity = kitty.DuplicateRarity;
                // The duplicate path runs only when the kitty is already unlocked and a duplicate
                // is available. Otherwise the kitty is added to UnlockedKitties as a new unlock.
                if (kittyController.UnlockedKitties.Contains(kitty.Id) && kitty.IsDuplicateAvailable())
                {
                    rewardString = Localization.GetTextFromToken(kitty.Data.NameToken());

                    int duplicates = 0;
                    switch (kitty.Data.Rarity)
                    {
                        case Rarity.Common:
                            // UnityEngine.Random.Range with int arguments excludes its maximum,
                            // hence the "+ 1". Range(1, 3 + 1) yields 1 to 3, and Range(1, 1 + 1)
                            // always yields 1. A basket type with no branch here, such as
                            // Uncommon, leaves duplicates at 0 for non-legendary kitties.
                            if (reward.BasketType == GachaBasket.Basic) { duplicates = UnityEngine.Random.Range(1, 3 + 1); }
                            else if (reward.BasketType == GachaBasket.Premium) { duplicates = UnityEngine.Random.Range(3, 10 + 1); }
                            else if (reward.BasketType == GachaBasket.Ultimate) { duplicates = UnityEngine.Random.Range(20, 40 + 1); }
                            break;
                        case Rarity.Uncommon:
                            if (reward.BasketType == GachaBasket.Basic) { duplicates = UnityEngine.Random.Range(1, 1 + 1); }
                            else if (reward.BasketType == GachaBasket.Premium) { duplicates = UnityEngine.Random.Range(3, 5 + 1); }
                            else if (reward.BasketType == GachaBasket.Ultimate) { duplicates = UnityEngine.Random.Range(8, 15 + 1); }
                            break;
                        case Rarity.Rare:
                            if (reward.BasketType == GachaBasket.Basic) { duplicates = UnityEngine.Random.Range(1, 1 + 1); }
                            else if (reward.BasketType == GachaBasket.Premium) { duplicates = UnityEngine.Random.Range(1, 1 + 1); }
                            else if (reward.BasketType == GachaBasket.Ultimate) { duplicates = UnityEngine.Random.Range(3, 7 + 1); }
                            break;
                        case Rarity.Legendary:
                            duplicates = 1;
                            break;
                    }

                    // Attempt to supply the Player with the Boxes they need to win. Good luck!
                    UnityEngine.Transform duplicateTransform = this.transform.Find("Duplicate/Dialog");
                    UnityEngine.Transform rewardTransform = this.transform.Find("Duplicate/Gacha Reward");
                    this.transform.Find("Duplicate").GetComponent<DuplicateReward>().Init(kitty, duplicates);

                    // Must be stored here explicitly
                    kitty.StoreState();

                    // The super special transform, yes! MOST IMPORTANT PART OF THE SCRIPT UR WELCOME OP
                    rewardTransform.Find("Duplicates").GetComponent<TMP_Text>().text = string.Format("+{0}", duplicates.ToString());

                    // Our reward string
                    rewardTransform.Find("Title/Text").GetComponent<TMP_Text>().text = rewardString;

                    // Override the button claim behavior
                    this.onClaimAction = this.OnDuplicateKitty;
                }
                else
                {
                    rewardString = Localization.GetTextFromToken(kitty.Data.NameToken());
                    kittyController.UnlockedKitties.Add(kitty.Id);
                }

                // Copy the rarity icon, and not the 40% less metallic loser yep
                prefab.Find("Kitty").GetComponent<Image>().sprite = this.Rarities[Utilities.SpriteIndexFromRarity(rarity)];
                prefab.Find("Kitty/Background").GetComponent<Image>().sprite = this.KittyBackgrounds[Utilities.SpriteIndexFromRarity(rarity)];
                prefab.Find("Kitty/Border").GetComponent<Image>().color = this.RarityColors[Utilities.SpriteIndexFromRarity(rarity)];
                prefab.Find("Present").GetComponent<Image>().sprite = this.Presents[Utilities.SpriteIndexFromRarity(kitty.Data.Rarity)];

                // Award the Kitty
                kittyController.UpdateKittySlots();

                // Invoke Update and store state to disk
                if (kittyController.OnKittyUpdate != null) { kittyController.OnKittyUpdate(); }
                kittyController.StoreState();

                // Legendaries have a unique sprite, not sure if we should be managing this here? #TechnicalDebt?!
                if (kitty.Id == 21)
                {
                    this.AddKittySprite(prefab, this.CremeIcon);
                }
                else if (kitty.Id == 18)
                {
                    this.AddKittySprite(prefab, this.WonkyIcon);
                }
                else
                {
                    // The callback is registered before LoadIcon so it is already attached if the
                    // load finishes immediately. prefab is captured by the lambda, so the icon
                    // lands in the slot that was set up here.
                    kitty.OnIconLoad(icon =>
                    {
                        this.AddKittySprite(prefab, icon);
                    });
                    kitty.LoadIcon();
                }
            }
        }

        /// <summary>
        /// Modifies the children of a reward prefab
        /// </summary>
        /// <param name="prefab">The prefab transform we are updating</param>
        /// <param name="reward">The reward that should be put into it</param>
        private void UpdatePrefab(Transform prefab, GachaSystem.RolledReward reward)
        {
            GachaSystem gacha = GameState.CurrentState.transform.Find("Gacha Panel").GetComponent<Gacha>().GachaSystem;
            long rewardValue = gacha.GetReward(reward);
            // RewardSprite is indexed by the GachaReward value minus one. The enum's values must
            // start at 1, and the array order must follow the enum.
            Sprite rewardSprite = this.RewardSprite[(int)reward.Reward.Reward - 1];

            string rewardString = string.Empty;
            prefab.Find("Title").gameObject.SetActive(false);
            prefab.Find("Kitty").gameObject.SetActive(reward.Reward.Reward == GachaReward.KR);
            prefab.Find("Reward").gameObject.SetActive(reward.Reward.Reward != GachaReward.KR);
            prefab.Find("Present").GetComponent<Image>().sprite = this.Presents[5]; // Mystery box

            // Run through the logic of what has to be displayed
            if (reward.Reward.Reward == GachaReward.BHC)
            {
                // rewardValue packs two values: the rarity in the bits above 16 and the quantity in
                // the low 16 bits. For example, 131077 (0x20005) gives rarity value 2 and quantity
                // 5. Because of the mask, the quantity is at most 65535, so the int cast at the
                // AddSoftCurrency call cannot overflow.
                Rarity rarity = (Rarity)(rewardValue >> 16);
                long qty = rewardValue & 0xFFFF;

                // A random craft!
                List<Craft> crafts = CraftManager.GetCrafts();
                // Picks a random craft; Range(0, Count) excludes Count, so the index is always
                // valid. CraftManager.GetCrafts must not return an empty list.
                Craft craft = crafts[UnityEngine.Random.Range(0, crafts.Count)];
                ResourceModel resource = GameState.Universe.GetResource(craft.Data.Resource);
                rewardString = string.Format("{0} {1}", qty, Localization.GetTextFromToken(resource.PluralToken()));
                if (Utilities.IdToSprite.ContainsKey(resource.Id))
                {
                    rewardSprite = Utilities.IdToSprite[resource.Id];
                }

                Utilities.AddSoftCurrency(resource.Id, (int)qty);
            }
            else if (reward.Reward.Reward == GachaReward.SCS)
            {
                // The amount is added to TIMESKIP directly in ResourceMap, not through
                // AddSoftCurrency.
                GameState.CurrentState.ResourceMap[Resource.TIMESKIP].Value += rewardValue;
                // Integer division: a rewardValue of 30 shows "10m", and 31 also shows "10m".
                rewardString = string.Format("{0}m Time Surge!", (rewardValue / 3).ToString());
            }
            else if (reward.Reward.Reward == GachaReward.TG)
            {
                Utilities.AddSoftCurrency(Resource.TAIYAKI, (int)rewardValue);
                rewardString = string.Format("{0} Fishies!", rewardValue);
            }
            else if (reward.Reward.Reward == GachaReward.TR)
            {
                GameState.CurrentState.ResourceMap[Resource.TIMEBLOCK].Value += rewardValue;
                rewardString = string.Format("{0} Time Tokens!", rewardValue);
            }
            else if (reward.Reward.Reward == GachaReward.KR)
            {
                Rarity rarity = (Rarity)(rewardValue >> 16);
                if (reward.Reward.Level == 4)
                {
                    // Legendary Guarantee, just assign it to a real legendary.
                    rarity |= Rarity.Legendary;
                }

                // Select a Kitty from the users remaining (semi-random) collection of the same rarity
                if (reward.Guaranteed)
                {
                    // Change the Rarity depending on what basket we have
                    if (reward.BasketType == GachaBasket.Basic)
                    {
                        rarity = Rarity.Common;
                    }
                    else if (reward.BasketType == GachaBasket.Uncommon)
                    {
                        rarity = Rarity.Uncommon;
                    }
                    else if (reward.BasketType == GachaBasket.Premium)
                    {
                        rarity = Rarity.Rare;
                    }
                    else if (reward.BasketType == GachaBasket.Ultimate)
                    {
                        rarity = Rarity.Legendary;
                    }
                }

                KittyData kitty = GachaSystem.KittyFromRarity(rarity, false, reward.Guaranteed);
                // Recovery happens only when the reward is Guaranteed and no kitty could be
                // picked. It re-pulls one basket tier higher and renders entry [1] of that pull
                // into the same slot, so that pull must return at least two rewards. The recursion
                // stops at Ultimate, which falls back to a non-guaranteed pick. The return skips
                // this call's title and save, which the inner call performs instead.
                if (reward.Guaranteed && kitty == null)
                {
                    // The final Kitty in every Basket is guaranteed a kitty shown, but it still
                    // has a chance to be a duplicate. When we end up that situation, pull again
                    // with a higher tier basket.
                    if (reward.BasketType < GachaBasket.Ultimate)
                    {
                        GachaSystem.RolledReward[] rewards = gacha.Pull(reward.BasketType + 1, false);
                        this.UpdatePrefab(prefab, rewards[1]);
                        return;
                    }

                    // Circular dependency... not a problem lol.
                    kitty = GachaSystem.KittyFromRarity(rarity, false, false);
                }

                this.AwardKitty(kitty, prefab, reward, ref rewardString);
            }
            else if (reward.Reward.Reward == GachaReward.KSR)
            {
                Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                KittyData[] current = kitties.KittySlots;
                // Grows the slot array by rewardValue and copies the existing slots into the same
                // positions. The new slots stay null; 5 slots plus a reward of 2 gives 7 slots,
                // with the last two empty.
                kitties.KittySlots = new KittyData[current.Length + rewardValue];
                for (int i = 0; i < current.Length; i++)
                {
                    kitties.KittySlots[i] = current[i];
                }

                // The state is stored before UpdateKittySlots refreshes the panel from the
                // enlarged array.
                kitties.StoreState();
                kitties.UpdateKittySlots();
                rewardString = string.Format("{0} Kitty Slots!", rewardValue);
            }
            else if (reward.Reward.Reward == GachaReward.CB)
            {
                Utilities.AddSoftCurrency(Resource.BELL, (int)rewardValue);
                rewardString = string.Format("{0} Cat Bells!", rewardValue);
            }
            else if (reward.Reward.Reward == GachaReward.KP)
            {
                // The same amount is added to both KASHEARNED and KASH.
                GameState.CurrentState.ResourceMap[Resource.KASHEARNED].Value += rewardValue;
                GameState.CurrentState.ResourceMap[Resource.KASH].Value += rewardValue;
                rewardString = string.Format("{0} Kash!", Utilities.ToPrefixedNumber(rewardValue, true));
            }
            else if (reward.Reward.Reward == GachaReward.HGP)
            {
                Utilities.AddSoftCurrency(Resource.HOURGLASS, (int)rewardValue);
                rewardString = string.Format("{0} Time Skippers!", rewardValue);
            }
            else if (reward.Reward.Reward == GachaReward.SBP)
            {
                Utilities.AddSoftCurrency(Resource.SUGARBOOST, (int)rewardValue);
                rewardString = string.Format("+{0} Boosters!", rewardValue);
            }

            // No Sprite = no change, probably awarded kitties
            if (rewardSprite != null && reward.Reward.Reward != GachaReward.KR)
            {
                // Craft & Resources have unlimited sizes, just a max of 180 will suffice...
                float ratio;
                float maxSize = 180;
                if (reward.Reward.Reward == GachaReward.BHC)
                {
                    // Crafts are drawn in a fixed 128x128 box: 128 / (128/180) gives 180x180 on
                    // screen.
                    ratio = Mathf.Min(128 / maxSize, 128 / maxSize);
                }
                else if (reward.Reward.Reward == GachaReward.KR)
                {
                    // Not used
                    ratio = Mathf.Min(rewardSprite.rect.width / maxSize, rewardSprite.rect.height / maxSize);
                }
                else
                {
                    // Max makes the longer side exactly 180 and keeps the aspect. A 360x90 sprite
                    // gives ratio 2, so it is drawn at 180x45.
                    ratio = Mathf.Max(rewardSprite.rect.width / maxSize, rewardSprite.rect.height / maxSize);
                }

                prefab.Find("Reward").GetComponent<Image>().sprite = rewardSprite;
                if (reward.Reward.Reward == GachaReward.BHC)
                {
                    prefab.Find("Reward").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(128, 128) / ratio;
                }
                else
                {
                    prefab.Find("Reward").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(rewardSprite.rect.width, rewardSprite.rect.height) / ratio;
                }
            }

            // The text goes often unused, and it's not set for rewardIds
            prefab.Find("Title/Text").GetComponent<TMP_Text>().text = rewardString;

            // Flush the user to the disk, this has been an expensive session!
            GameState.CurrentState.QueueHighPrioritySave();
        }

        /// <summary>
        /// Update an image size to consume a maximum width/height, but keeping proportionality.
        /// </summary>
        private void UpdateImageSize(Image image)
        {
            if (image.sprite != null)
            {
                float maxSize = 180;
                // Fits the longer side to 180. A 90x45 sprite gives ratio 0.5 and is drawn at
                // 180x90. With no sprite, the size is left untouched.
                float ratio = Mathf.Max(image.sprite.rect.width / maxSize, image.sprite.rect.height / maxSize);
                image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height) / ratio;
            }
        }

        /// <summary>
        /// Adds a sprite to the cat's face. Why aren't the kitty's faces staying in proportion, even in 9:16?
        /// </summary>
        private void AddKittySprite(Transform prefab, Sprite sprite)
        {
            float maxSize = 152;
            // Min makes the shorter side exactly 152, so the longer side overflows and is cropped
            // by the Mask. A 200x100 icon gives ratio about 0.66 and is drawn at about 304x152.
            float ratio = Mathf.Min(sprite.rect.width / maxSize, sprite.rect.height / maxSize);
            prefab.Find("Kitty/Mask/Icon").GetComponent<Image>().sprite = sprite;
            prefab.Find("Kitty/Mask/Icon").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height) / ratio;

            // Duplicate reward window
            this.transform.Find("Duplicate/Gacha Reward/Kitty/Mask/Icon").GetComponent<Image>().sprite = sprite;
            this.transform.Find("Duplicate/Gacha Reward/Kitty/Mask/Icon").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height) / ratio;
        }

        //
        // Unity Functions
        //

        /// <summary>
        /// Initialize all the sprites we need to cache for later...
        /// </summary>
        private void Start()
        {
            this.largeBurst1 = new CachedObject<Image>(this.gameObject, "Basket Animation/Burst 1");
            this.largeBurst2 = new CachedObject<Image>(this.gameObject, "Basket Animation/Burst 2");
            this.spriteBurstWhite = new CachedObject<Image>[3];
            this.spriteBurstColor = new CachedObject<Image>[3];
            for (int i = 1; i <= 3; i++)
            {
                // The slot children must be named "Gacha Reward 1" to "Gacha Reward 3", and each
                // must hold "Burst 1" and "Burst 2" images.
                GameObject obj = this.transform.Find(string.Concat("Baskets/Gacha Reward ", i.ToString())).gameObject;
                this.spriteBurstWhite[i - 1] = new CachedObject<Image>(obj, "Burst 1");
                this.spriteBurstColor[i - 1] = new CachedObject<Image>(obj, "Burst 2");
            }
        }

        /// <summary>
        /// Updates rolling animations in a loop, keeps other coroutines smaller
        /// </summary>
        private void Update()
        {
            this.burstAnimation += Time.deltaTime;
            // Only the center slot's activity is checked, but all three slots are rotated. White
            // bursts turn at -10 degrees per second and colored bursts at +5, in opposite
            // directions.
            if (this.spriteBurstWhite != null && this.spriteBurstWhite[1].Object.gameObject.activeInHierarchy)
            {
                for (int i = 0; i < this.spriteBurstWhite.Length; i++)
                {
                    this.spriteBurstWhite[i].Object.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -this.burstAnimation * 10);
                    this.spriteBurstColor[i].Object.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, this.burstAnimation * 5);
                }
            }

            if (this.largeBurst1 != null && this.largeBurst1.Object.gameObject.activeInHierarchy)
            {
                this.largeBurst1.Object.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -this.burstAnimation * 10);
                this.largeBurst2.Object.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, this.burstAnimation * 5);
            }
        }

        /// <summary>
        /// On Claim will indirectly call different things depending on the context of the gacha
        /// </summary>
        private void OnClaim()
        {
            // Wow this is actually awful
            if (this.onClaimAction != null)
            {
                this.onClaimAction();
            }
        }

        //
        // Animations
        //

        /// <summary>
        /// Hide the results screen
        /// </summary>
        private void OnClose()
        {
            this.gameObject.SetActive(false);
        }

        private void OnDuplicateKitty()
        {
            this.transform.Find("Baskets").gameObject.SetActive(false);
            this.transform.Find("Duplicate").gameObject.SetActive(true);
        }

        /// <summary>
        /// Transition from Phase 1 (basket) to Phase 2 (colored / confetti burst)
        /// </summary>
        /// <param name="rewards">The rewards that have been won</param>
        /// <param name="basketType">What basket was used during the pull</param>
        private IEnumerator RollAsync(GachaSystem.RolledReward[] rewards, GachaBasket basketType, UnityAction onComplete)
        {
            // Makes the basket tappable again; CompleteRoll disables it on the first tap.
            this.transform.Find("Basket Animation/Basket").GetComponent<Button>().interactable = true;
            // Listeners are cleared first, so repeated pulls do not stack Claim handlers.
            // onComplete is added before OnClaim, so the tutorial callback runs before the close
            // or duplicate action.
            this.transform.Find("Baskets/Claim").GetComponent<Button>().onClick.RemoveAllListeners();
            if (onComplete != null)
            {
                this.transform.Find("Baskets/Claim").GetComponent<Button>().onClick.AddListener(onComplete);
            }

            this.transform.Find("Baskets/Claim").GetComponent<Button>().onClick.AddListener(this.OnClaim);
            WaitForFixedUpdate wait = new WaitForFixedUpdate();

            // This is the most useless thing you'll see all day, but I'm telling y'all 5min before it happens, I'm a visionary
            if (rewards[0].BasketType != basketType)
            {
                Debug.Log("You got an upgrade animation!");
            }

            GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.GachaPull);

            // Animate the basket scale up
            while (this.currentTime < 1.0f)
            {
                // Clamped so the final step lands exactly on full scale.
                this.currentTime = Mathf.Min(1.0f, this.currentTime + Time.fixedDeltaTime);
                float lerp = Utilities.CubicEaseInOut(this.currentTime, 0.0f, 1.0f, 1);
                this.basket.Object.rectTransform.localScale = new Vector3(lerp, lerp, 1);
                yield return wait;
            }
        }

        /// <summary>
        /// Complete a roll, called after the user taps on the screen.
        /// </summary>
        public void CompleteRoll()
        {
            // Disabled before starting the coroutine, so extra taps cannot start overlapping
            // CompleteRollAsync runs that fight over currentTime.
            this.transform.Find("Basket Animation/Basket").GetComponent<Button>().interactable = false;
            this.StartCoroutine(this.CompleteRollAsync());
        }

        /// <summary>
        /// Rolling complete, animate the crate away into the shadow realm.
        /// </summary>
        /// <returns>nty yay</returns>
        private IEnumerator CompleteRollAsync()
        {
            WaitForFixedUpdate wait = new WaitForFixedUpdate();

            // First phase is to animate the box becoming smaller
            this.currentTime = 0.0f;
            while (this.currentTime < 1.0f)
            {
                this.currentTime = Mathf.Min(1.0f, this.currentTime + Time.fixedDeltaTime);
                float lerp = Utilities.CubicEaseInOut(this.currentTime, 0.0f, 1.0f, 1);
                // The basket shrinks from full scale back to 0 over one second.
                this.basket.Object.rectTransform.localScale = new Vector3(1.0f - lerp, 1.0f - lerp, 1);
                yield return wait;
            }

            // Flash the screen with confetti (half second)
            this.currentTime = 0;
            GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.GachaReveal);
            while (this.currentTime < 0.5f)
            {
                // The baskets are enabled on the step that crosses 0.25 s, when the flash is fully
                // opaque. This keeps the swap hidden under the white.
                if (this.currentTime < 0.25f && (this.currentTime + Time.fixedDeltaTime) >= 0.25f)
                {
                    // Enable baskets at midpoint
                    this.baskets.SetActive(true);
                }

                this.currentTime += Time.fixedDeltaTime;
                // A triangle curve: alpha rises from 0 to 1 over the first 0.25 s and falls back
                // to 0 by 0.5 s. At 0.1 s it is 0.4, and at 0.4 s it is 0.4 again.
                float currentTimeFlash = this.currentTime <= 0.25f ? this.currentTime * 4 : 1 - (this.currentTime - 0.25f) * 4;
                float flashTimeEase = Utilities.CubicEaseInOut(currentTimeFlash, 0, 1, 1);
                this.flash.Object.color = new Color(1, 1, 1, flashTimeEase);
                yield return wait;
            }

            this.currentTime = 0.0f;
            while (this.currentTime < 1.0f)
            {
                this.currentTime = Mathf.Min(1.0f, this.currentTime + Time.fixedDeltaTime);
                float lerp = Utilities.CubicEaseInOut(this.currentTime, 0.0f, 1.0f, 1);
                yield return wait;
            }
        }
    }
}
