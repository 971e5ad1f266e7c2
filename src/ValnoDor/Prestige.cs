/*
 * Runs the naptime panel. Start caches label references, subscribes SetSpeed and SetPending to two
 * entries of the game state's resource map so the labels follow those values, and builds one row
 * per unlocked kitty; OnDestroy removes the same two handlers. Each OnEnable decides the start
 * button's state and text from pending sugar, the current boost and whether any active kitty is
 * asleep, then clears a raised alert, hides "More Info" and rebuilds the kitty list. SetAlert and
 * OnEnable share the Alert and visitedWithAlert flags, so the bottom-bar alert can be raised at
 * most once for this component's lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    /// <summary>
    /// Naptime panel. Label text follows the PENDING_SUGAR and SUGARBOOST resources. The nap button is
    /// re-evaluated each time the panel is enabled.
    /// </summary>
    public class Prestige : MonoBehaviour
    {
        /// <summary>
        /// Prefab cloned once per unlocked kitty; it needs children named "Cat" (Image), "Name" and
        /// "Level" (TMP_Text).
        /// </summary>
        public GameObject PrestigeKitty;
        public Sprite[] JarSprites;

        /// <summary>
        /// Set only in Start; OnEnable treats null here as "Start has not run yet".
        /// </summary>
        private Kitties kittyPanel;
        private TMP_Text taiyakiText;
        private TMP_Text boosterText;
        private TMP_Text currentBoostText;
        private TMP_Text currentSpeedText;
        private Image jarImage;

        void Start()
        {
            boosterText = transform.Find("Taiyaki Count/Interior/Pending Sugar/Count").GetComponent<TMP_Text>();
            currentBoostText = transform.Find("Boosters/Interior/Dialog 2/Title").GetComponent<TMP_Text>();
            jarImage = transform.Find("Taiyaki Count/Interior/Jar Container/Jar").GetComponent<Image>();
            currentSpeedText = transform.Find("Boosters/Interior/Dialog 3/Title").GetComponent<TMP_Text>();

            // OnDestroy removes these exact handlers, so any handler added here needs a matching
            // removal there.
            GameState.CurrentState.ResourceMap[Resource.SUGARBOOST] += SetSpeed;
            GameState.CurrentState.ResourceMap[Resource.PENDING_SUGAR] += SetPending;

            kittyPanel = Utilities.GetGameStateComponent<Kitties>("Kitty Panel");
            PopulateKittyList();
        }

        /// <summary>
        /// Becomes true once the panel is opened while an alert is up; after that SetAlert never
        /// raises the alert again.
        /// </summary>
        private bool visitedWithAlert = false;
        public bool Alert = false;
        /// <summary>
        /// Does nothing if an alert is already up or was already seen; otherwise turns on the alert
        /// marker on the bottom bar's prestige button.
        /// </summary>
        public void SetAlert() {
            if(visitedWithAlert || Alert)
                return;

            Alert = true;
            GameState.CurrentState.transform.Find("UI/Bottom Bar/Prestige Button/Alert").gameObject.SetActive(true);
        }

        private void PopulateKittyList()
        {
            var scrollContent = transform.Find("Kitties/Scroll Rect/Content");
            // Old rows are removed immediately, so a rebuild does not leave them next to the new
            // rows.
            Utilities.DestroyChildrenImmediate(scrollContent);
            foreach(var kittyIndex in kittyPanel.UnlockedKitties) {
                var kitty = kittyPanel.AllKitties[kittyIndex];
                var prestigeKitty = Instantiate(PrestigeKitty, scrollContent);
                prestigeKitty.transform.localScale = Vector3.one;

                // The icon may arrive after this row has been destroyed by a later rebuild;
                // Unity's null check on a destroyed object is true, so such late callbacks are
                // ignored.
                kitty.OnIconLoad(sprite => {
                    if(sprite != null && prestigeKitty != null && prestigeKitty.transform.Find("Cat") != null)
                        prestigeKitty.transform.Find("Cat").GetComponent<Image>().sprite = sprite;
                });
                kitty.LoadIcon();

                prestigeKitty.transform.Find("Name").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(kitty.Data.NameToken());
                // Level is zero-based, so a kitty at Level 0 shows "Lvl 1".
                prestigeKitty.transform.Find("Level").GetComponent<TMP_Text>().text = string.Format("Lvl {0}", (kitty.Level + 1).ToString());
            }
        }

        void OnDestroy()
        {
            GameState.CurrentState.ResourceMap[Resource.SUGARBOOST] -= SetSpeed;
            GameState.CurrentState.ResourceMap[Resource.PENDING_SUGAR] -= SetPending;
        }

        /// <summary>
        /// count is a percentage boost: for 250 the boost label shows 250 and the multiplier is 1 +
        /// 250/100 = 3.50. The boost label truncates, so 12.9 shows as 12.
        /// </summary>
        void SetSpeed(double count)
        {
            currentBoostText.text = string.Format(Localization.GetTextFromToken("NaptimePanel_CurrentBoost"), ((int)count).ToString("n0"));
            currentSpeedText.text = string.Format(Localization.GetTextFromToken("NaptimePanel_SpeedMultiplier"), (1.0 + (count / 100.0)).ToString("0.00"));
        }

        void SetPending(double count)
        {
            // Truncated and grouped, e.g. 1234.7 becomes "+1,234" in a culture that groups with
            // commas.
            boosterText.text = string.Format("+{0}", ((int)count).ToString("n0"));
        }

        void OnEnable()
        {
            // Napping needs at least 100 pending sugar, or any boost already above zero.
            bool enoughSugar = GameState.CurrentState.ResourceMap[Resource.PENDING_SUGAR].Value >= 100 || GameState.CurrentState.ResourceMap[Resource.SUGARBOOST].Value > 0;
            if (enoughSugar)
            {
                // A button that is already interactable is left unchanged; only a disabled one is
                // re-checked against the kitties.
                if (transform.Find("Information/Interior/Start Container/Start").GetComponent<Button>().interactable == false)
                {
                    bool noneAsleep = true;
                    // This local hides the field and is looked up fresh, because on the first
                    // enable the field is still null.
                    var kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                    // Null slots are skipped. With no active kitties, noneAsleep stays true and the
                    // button is enabled.
                    foreach (var kitty in kittyPanel.ActiveKitties)
                    {
                        if (kitty == null)
                            continue;
                        if(kitty.Asleep > 0)
                            noneAsleep = false;
                    }
                    if (noneAsleep)
                    {
                        transform.Find("Information/Interior/Start Container/Start").GetComponent<Button>().interactable = true;
                        transform.Find("Information/Interior/Start Container/Start/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("NaptimePanel_NapButton");
                    }
                    else
                    {
                        // At least one active kitty is still asleep, so the button stays off and
                        // asks the player to come back.
                        transform.Find("Information/Interior/Start Container/Start").GetComponent<Button>().interactable = false;
                        transform.Find("Information/Interior/Start Container/Start/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Prestige_ComeBack");
                    }
                }
            }
            else
            {
                // Without enough sugar the button is disabled with the wait text, whatever its
                // earlier state.
                transform.Find("Information/Interior/Start Container/Start").GetComponent<Button>().interactable = false;
                transform.Find("Information/Interior/Start Container/Start/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("NaptimePanel_NapButtonWait");
            }

            // Opening the panel clears a raised alert and records the visit, which blocks later
            // SetAlert calls.
            if(!visitedWithAlert && Alert)
            {
                visitedWithAlert = true;
                Alert = false;
                
                GameState.CurrentState.transform.Find("UI/Bottom Bar/Prestige Button/Alert").gameObject.SetActive(false);
            }
            
            transform.Find("More Info").gameObject.SetActive(false);

            // The first OnEnable runs before Start has found the kitty panel; Start fills the list then.
            if (this.kittyPanel != null)
                PopulateKittyList();
        }
    }
}
