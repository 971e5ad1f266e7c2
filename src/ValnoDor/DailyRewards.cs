/*
 * Shows a seven-day reward panel, picking the offered day by comparing the server date with the
 * last claim date and claim count kept in PlayerPrefs. LoadState reads that saved pair inside the
 * server-time callback and calls SetDay. SetDay lays out every day cell and wires the offered
 * day's claim button to ClaimDay. ClaimDay grants that day's reward, records it in claimedDays,
 * redraws through SetDay, and then StoreState writes the server time and count back. Update spins
 * the burst graphic and pulses whichever button SetDay last picked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    public class DailyRewards : MonoBehaviour
    {
        /// <summary>
        /// Cell background sprites, indexed by SetDay with 0, 1 or 2, so each array needs at least
        /// three entries.
        /// </summary>
        public Sprite[] NormalSprites;
        public Sprite[] SelectedSprites;

        public Sprite NormalDay;
        public Sprite SelectedDay;

        public Color NormalColor;
        public Color SelectedColor;

        /// <summary>
        /// Days claimed in the current run, from 0 to 7; SetDay puts a checkbox on every cell whose
        /// day is at or below it.
        /// </summary>
        int claimedDays;
        /// <summary>
        /// Server time of the last stored claim; LoadState compares only its date part with the
        /// current server date.
        /// </summary>
        DateTime lastClaim;

        public Sprite BasicBasket;
        public Sprite PremiumBasket;

        /// <summary>
        /// Seconds accumulated by Update, used both as the burst's rotation in degrees and as the
        /// phase of the button pulse.
        /// </summary>
        float burstAnimation;
        /// <summary>
        /// Claim button of the offered day, set by SetDay and scaled by Update.
        /// </summary>
        Button currentButton;

        /// <summary>
        /// Decides which day, if any, to offer. It returns at once during the first session;
        /// otherwise the decision is made inside the server-time callback rather than in this call.
        /// </summary>
        public void LoadState()
        {
            if (GameState.CurrentState.FirstSession)
                return;

            // While logged out one handler waits for the login and reruns LoadState once, however
            // often this is called. The server-time check below still runs right away and is not
            // skipped.
            if (!BlayFap.BlayFapClient.LoggedIn) //If not logged in, login first to check server time!
            {
                BlayFap.BlayFapClient.Instance.OnBlayFapLogin -= OnLogin;
                BlayFap.BlayFapClient.Instance.OnBlayFapLogin += OnLogin;
            }

            Utilities.CheckCachedServerTime(
                (time, error) =>
                {
                    // Any error other than these two leaves the panel and fields untouched.
                    if (error == Utilities.DateTimeError.NoError || error == Utilities.DateTimeError.NotSignedIn) //Sign-in errors don't matter anymore in v2
                    {
                        // A missing key gives 0, which FromBinary turns into DateTime's minimum
                        // value, so a first run falls through to the reset branch and day 1 is
                        // offered.
                        lastClaim = DateTime.FromBinary(PlayerPrefs.GetLong("DailyDate", 0));
                        claimedDays = PlayerPrefs.GetInt("DailyClaim", 0);

                        // Example: last claim on the 4th with claimedDays 2 and server date the
                        // 5th offers day 3. A gap of two or more days, or a server date earlier
                        // than the claim, resets the run to day 1.
                        if (lastClaim.Date.AddDays(1) == time.Date) //Advance Day
                        {
                            // After a full week the run wraps, so the day after claiming day 7
                            // offers day 1 again.
                            if (claimedDays >= 7)
                                claimedDays = 0;

                            SetDay(claimedDays + 1);
                        }
                        else if (lastClaim.Date == time.Date) //Same Day. No Panel
                            return;
                        else
                        {
                            claimedDays = 0;
                            SetDay(1);
                        }
                    }
                });
        }

        /// <summary>
        /// The login result is not read; only the fact that the login happened matters before
        /// LoadState runs again.
        /// </summary>
        void OnLogin(BlayFapShared.LoginResponse result)
        {
            BlayFap.BlayFapClient.Instance.OnBlayFapLogin -= OnLogin;
            LoadState();
        }

        /// <summary>
        /// Saves claimedDays with the current server time as the claim date. On an error other than
        /// NoError or NotSignedIn nothing is written and lastClaim keeps its value.
        /// </summary>
        public void StoreState()
        {
            Utilities.CheckCachedServerTime((time, error) =>
            {
                if (error == Utilities.DateTimeError.NoError || error == Utilities.DateTimeError.NotSignedIn)
                {
                    lastClaim = time;
                    // ToBinary pairs with FromBinary in LoadState so the stored long round-trips
                    // the DateTime, Kind included.
                    PlayerPrefs.SetLong("DailyDate", time.ToBinary());
                    PlayerPrefs.SetInt("DailyClaim", claimedDays);
                }
            });
        }

        /// <summary>
        /// Redraws all seven cells with day as the offered one, then shows the panel. A day outside
        /// 1 to 7 changes nothing and leaves the panel as it was.
        /// </summary>
        void SetDay(int day)
        {
            if (day < 1 || day > 7)
                return;

            for (int i = 1; i < 8; i++)
            {
                // Day 7 sits at its own path, and only days 1 to 6 get their background and
                // day-label sprites swapped.
                Transform dayObject = i == 7 ? transform.Find("Dialog/Last Day") : transform.Find("Dialog/Rewards/Day " + i);

                if (i < 7)
                {
                    // The first cell uses sprite index 0, the sixth uses 2, and days 2 to 5 share
                    // index 1.
                    int index = i == 1 ? 0 : (i == 6 ? 2 : 1);

                    dayObject.GetComponent<Image>().sprite = day == i ? SelectedSprites[index] : NormalSprites[index];
                    dayObject.Find("Day").GetComponent<Image>().sprite = day == i ? SelectedDay : NormalDay;
                }

                // Cells at or below claimedDays show a checkbox; the rest show a claim button that
                // only the offered cell can press. Example: claimedDays 2 and day 3 give
                // checkboxes on 1 and 2, a live button on 3 and inactive buttons on 4 to 7.
                if (claimedDays >= i)
                {
                    dayObject.Find("Checkbox").gameObject.SetActive(true);
                    dayObject.Find("Claim").gameObject.SetActive(false);
                }
                else
                {
                    dayObject.Find("Checkbox").gameObject.SetActive(false);
                    dayObject.Find("Claim").gameObject.SetActive(true);

                    // The offered button shows its text; the others show the image instead.
                    dayObject.Find("Claim/Text").gameObject.SetActive(day == i);
                    dayObject.Find("Claim/Image").gameObject.SetActive(day != i);

                    Button button = dayObject.Find("Claim").GetComponent<Button>();
                    button.interactable = day == i;
                    button.GetComponent<Image>().color = day == i ? SelectedColor : NormalColor;

                    if (day == i)
                        currentButton = button;

                    if (day == i)
                    {
                        // Clearing the listeners first keeps repeated SetDay calls from stacking
                        // handlers, so one press claims once.
                        button.onClick.RemoveAllListeners();
                        // The lambda captures day and this iteration's dayObject, so ClaimDay
                        // receives the cell that was offered when the listener was added.
                        button.onClick.AddListener(() => { ClaimDay(day, dayObject); });
                    }
                }
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Grants the reward for day, fills the item popup's icon and text, and saves. Days 3 and 7
        /// pull from the gacha and rely on its results popup rather than the item popup.
        /// </summary>
        void ClaimDay(int day, Transform dayObject)
        {
            Transform popupCanvas = GameState.CurrentState.transform.Find("Popups/Item Added");
            Image itemImage = popupCanvas.Find("Icon Surround/Item").GetComponent<Image>();

            // Days 3 and 7 use fixed basket sprites at 75 by 75. Other days copy the cell's icon
            // at 1.5 times its size, so a 50 by 40 icon becomes 75 by 60.
            itemImage.sprite = day == 3 ? BasicBasket : (day == 7 ? PremiumBasket : dayObject.Find("Icon").GetComponent<Image>().sprite); //The basket item isn't in the item array right now
            if (day == 3 || day == 7)
                itemImage.rectTransform.sizeDelta = new Vector2(75, 75);
            else
                itemImage.rectTransform.sizeDelta = dayObject.Find("Icon").GetComponent<Image>().rectTransform.sizeDelta * 1.5f;

            switch (day)
            {
                case 1: //25 Taiyaki
                    // The TAIYAKIEARNED entry grows by the same amount as TAIYAKI.
                    GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value += 25;
                    GameState.CurrentState.ResourceMap[Resource.TAIYAKIEARNED].Value += 25;

                    popupCanvas.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", 25, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(Resource.TAIYAKI).Value.PluralToken()));
                    break;
                case 2: //4 Hourglasses
                    GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value += 4;

                    popupCanvas.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", 4, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(Resource.HOURGLASS).Value.PluralToken()));
                    break;
                case 3: //Normal Kitten Basket

                    var gacha = GameState.CurrentState.transform.Find("Gacha Panel").GetComponent<Gacha>().GachaSystem;
                    GachaSystem.RolledReward[] rolledItems = gacha.Pull(GachaBasket.Basic, false);

                    //Show popup
                    GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(rolledItems, GachaBasket.Basic);
                    break;
                case 4: //5 Bells
                    GameState.CurrentState.ResourceMap[Resource.BELL].Value += 5;
                    // BELLSEARNED receives the same amount, but the popup text names only the Bells.
                    GameState.CurrentState.ResourceMap[Resource.BELLSEARNED].Value += 5;

                    popupCanvas.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", 5, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(Resource.BELL).Value.PluralToken()));
                    break;
                case 5: //75 Taiyaki
                    GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value += 75;
                    GameState.CurrentState.ResourceMap[Resource.TAIYAKIEARNED].Value += 75;

                    popupCanvas.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", 75, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(Resource.TAIYAKI).Value.PluralToken()));
                    break;
                case 6: //1 Time Block
                    GameState.CurrentState.ResourceMap[Resource.TIMEBLOCK].Value += 1;

                    // Day 6 grants exactly one, so the singular token names the resource.
                    popupCanvas.Find("Text").GetComponent<TMP_Text>().text = string.Format("You got {0} {1}!", 1, Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(Resource.TIMEBLOCK).Value.SingularToken()));
                    break;
                case 7: //Premium Kitten Basket

                    var activeGacha = GameState.CurrentState.transform.Find("Gacha Panel").GetComponent<Gacha>().GachaSystem;
                    GachaSystem.RolledReward[] premiumItems = activeGacha.Pull(GachaBasket.Premium, false);

                    //Show popup
                    GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(premiumItems, GachaBasket.Premium);
                    break;
            }

            // claimedDays becomes the claimed day, and SetDay greys out that cell, so its button
            // claims no more.
            claimedDays = day;
            SetDay(day);
            // StoreState saves the claim with today's server date, so the next LoadState on the
            // same date returns without showing the panel.
            StoreState();
            GameState.CurrentState.QueueSave();

            //If last day or basket, the gacha results illustrate reward, otherwise show this panel
            if (day != 3 && day != 7)
                popupCanvas.gameObject.SetActive(true);
            else
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Rotates the Burst child by one degree per second of play. It also pulses the current
        /// claim button between 0.9 and 1.1 scale on x and y, with one full cycle taking about pi
        /// seconds.
        /// </summary>
        void Update()
        {
            burstAnimation += Time.deltaTime;
            transform.Find("Burst").eulerAngles = new Vector3(0, 0, burstAnimation);

            if (currentButton != null)
                currentButton.transform.localScale = new Vector3(1 + 0.1f * Mathf.Sin(burstAnimation * 2),
                    1 + 0.1f * Mathf.Sin(burstAnimation * 2),
                    1.0f);
        }
    }
}
