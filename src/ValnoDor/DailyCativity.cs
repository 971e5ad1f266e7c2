using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// One daily task of the Cativities panel: kitties dropped into its slots earn points each
    /// second by their rarity's CativityImpact; at the target the reward can be claimed, which
    /// frees the kitties. The model names only the reward resource, so the target is four hours
    /// of one point a second per required kitty, and the reward one of that resource per kitty.
    /// </summary>
    public class DailyCativity : MonoBehaviour, ICativityRemovable
    {
        private CativityModel model;
        private Transform[] slots;
        private List<short> kitties = new List<short>();
        private Dictionary<short, CativityDraggable> tabs = new Dictionary<short, CativityDraggable>();
        // Days since the same epoch as the task draw; a claim is stored as its day, so a task drawn
        // again on a later day starts over.
        private int day;
        private int claimedDay;

        public short[] Kitties { get { return kitties.ToArray(); } }

        public int RequiredKitties { get { return model.KittiesRequired; } }

        public long Points { get; private set; }

        public long Target { get { return model.KittiesRequired * 4 * 3600L; } }

        public int Quantity { get { return model.KittiesRequired; } }

        public bool Completed { get { return Points >= Target; } }

        public bool Claimed { get { return claimedDay == day; } }

        public bool Alert { get { return Completed && !Claimed; } }

        public void Init(CativityModel model, GameObject slotPrefab)
        {
            this.model = model;
            day = (int)(Utilities.CorrectedTime - new DateTime(2018, 2, 9)).TotalDays;
            gameObject.name = "Cativity " + model.Id;

            Transform slotContent = transform.Find("Slots");
            slots = new Transform[model.KittiesRequired];
            for (int i = 0; i < slots.Length; ++i)
            {
                int index = i;
                slots[i] = Instantiate(slotPrefab, slotContent).transform;
                slots[i].name = "Slot " + (i + 1);
                slots[i].GetComponent<Button>().onClick.AddListener(() => TakeOut(index));
            }

            transform.Find("Reward/Icon").GetComponent<Image>().sprite = Utilities.SpriteFromResource(model.Reward);
            transform.Find("Reward/Text").GetComponent<TMP_Text>().text = string.Format("x{0}", Quantity);
            transform.Find("Claim").GetComponent<Button>().onClick.AddListener(Claim);
            transform.Find("Autofill").GetComponent<Button>().onClick.AddListener(Autofill);
            UpdateSlots();
        }

        /// <summary>
        /// Takes the dragged tab's kitty when the task is neither full, completed nor claimed.
        /// </summary>
        public void OnDrop(object eventData)
        {
            CativityDraggable tab = CativityDraggable.item;
            if (tab == null || tab.InCativity || Completed || Claimed || kitties.Count >= RequiredKitties)
                return;

            kitties.Add(tab.Kitty.Id);
            tab.Kitty.Cativity = model.Id;
            tabs[tab.Kitty.Id] = tab;
            tab.UpdateTab(true);
            UpdateSlots();
        }

        public void Remove(short kittyId)
        {
            if (!kitties.Remove(kittyId))
                return;
            KittyData kitty;
            if (Utilities.GetGameStateComponent<Kitties>("Kitty Panel").AllKitties.TryGetValue(kittyId, out kitty))
                kitty.Cativity = 0;
            UpdateSlots();
        }

        /// <summary>
        /// Slot button: the kitty goes back to its tab.
        /// </summary>
        public void TakeOut(int slot)
        {
            if (slot >= kitties.Count)
                return;
            short id = kitties[slot];
            Remove(id);
            ReturnTab(id);
        }

        public void Autofill()
        {
            Utilities.GetGameStateComponent<Cativities>("Cativities").Autofill(this);
        }

        public void Claim()
        {
            if (!Alert)
                return;

            GameState.CurrentState.ResourceMap[model.Reward].Value += Quantity;
            // The earned tallies kept beside taiyaki, bells and sugar, as the other rewards do.
            if (model.Reward == Resource.TAIYAKI)
                GameState.CurrentState.ResourceMap[Resource.TAIYAKIEARNED].Value += Quantity;
            else if (model.Reward == Resource.BELL)
                GameState.CurrentState.ResourceMap[Resource.BELLSEARNED].Value += Quantity;
            else if (model.Reward == Resource.SUGARBOOST)
                GameState.CurrentState.ResourceMap[Resource.BOOSTEARNED].Value += Quantity;
            GameState.CurrentState.ResourceMap[Resource.COMPLETEDCATIVITY].Value += 1;

            claimedDay = day;
            foreach (short id in Kitties)
            {
                Remove(id);
                ReturnTab(id);
            }
            StoreState();
            GameState.CurrentState.QueueSave();

            Transform popup = GameState.CurrentState.transform.Find("Popups/Item Added");
            popup.Find("Icon Surround/Item").GetComponent<Image>().sprite = Utilities.SpriteFromResource(model.Reward);
            popup.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", Quantity, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(model.Reward).Value.SingularOrPluralToken(Quantity)));
            popup.gameObject.SetActive(true);
        }

        public void AttachPrefab(short kittyId, CativityDraggable tab)
        {
            tabs[kittyId] = tab;
            if (kitties.Contains(kittyId))
                tab.UpdateTab(true);
        }

        public void UpdateSlots()
        {
            Kitties kittyPanel = Utilities.GetGameStateComponent<Kitties>("Kitty Panel");
            for (int i = 0; i < slots.Length; ++i)
            {
                Image image = slots[i].Find("Kitty").GetComponent<Image>();
                KittyData kitty = null;
                bool filled = i < kitties.Count && kittyPanel.AllKitties.TryGetValue(kitties[i], out kitty);
                image.gameObject.SetActive(filled);
                if (filled)
                {
                    kitty.OnIconLoad(sprite =>
                    {
                        if (image != null)
                            image.sprite = sprite;
                    });
                    kitty.LoadIcon();
                }
            }
            UpdateTexts();
        }

        public void CativityUpdate(int seconds)
        {
            if (Claimed || Completed)
                return;
            Points = Math.Min(Target, Points + (long)seconds * Rate);
            UpdateTexts();
        }

        public void LoadState()
        {
            kitties.Clear();
            claimedDay = PlayerPrefs.GetInt("cdid" + model.Id + "c", 0);
            // State from an earlier day's draw, claimed or not, leaves nothing to carry over: at the
            // day's rollover every kitty goes back to its tab.
            if ((claimedDay != 0 && claimedDay != day) || PlayerPrefs.GetInt("cdid" + model.Id + "d", day) != day)
            {
                Points = 0;
                UpdateTexts();
                return;
            }
            foreach (string id in PlayerPrefs.GetString("cdid" + model.Id + "k", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                kitties.Add(short.Parse(id));
            Points = PlayerPrefs.GetLong("cdid" + model.Id + "p", 0);
            UpdateSlots();
        }

        public void StoreState()
        {
            PlayerPrefs.SetString("cdid" + model.Id + "k", string.Join(",", kitties));
            PlayerPrefs.SetLong("cdid" + model.Id + "p", Points);
            PlayerPrefs.SetInt("cdid" + model.Id + "c", claimedDay);
            PlayerPrefs.SetInt("cdid" + model.Id + "d", day);
        }

        /// <summary>
        /// Points a second: the sum of the kitties' CativityImpact by rarity.
        /// </summary>
        private int Rate
        {
            get
            {
                int rate = 0;
                Kitties kittyPanel = Utilities.GetGameStateComponent<Kitties>("Kitty Panel");
                foreach (short id in kitties)
                {
                    KittyData kitty;
                    if (!kittyPanel.AllKitties.TryGetValue(id, out kitty))
                        continue;
                    // Reward keys start at 1 while sprite indices start at 0.
                    rate += GameState.Universe.RarityRewardsByKey((short)(Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity) + 1)).Value.CativityImpact;
                }
                return rate;
            }
        }

        private void ReturnTab(short kittyId)
        {
            CativityDraggable tab;
            if (tabs.TryGetValue(kittyId, out tab) && tab != null)
                tab.ReturnToSlot();
        }

        private void UpdateTexts()
        {
            transform.Find("Points").GetComponent<TMP_Text>().text = string.Format("{0}/{1}", Points.ToString("n0"), Target.ToString("n0"));
            transform.Find("Rate").GetComponent<TMP_Text>().text = string.Format("{0}pts/s", Rate);
            transform.Find("Progress").GetComponent<Image>().fillAmount = (float)Points / Target;
            transform.Find("Claim").GetComponent<Button>().interactable = Alert;
            transform.Find("Autofill").GetComponent<Button>().interactable = !Completed && !Claimed;
            transform.Find("Alert").gameObject.SetActive(Alert);
        }
    }
}
