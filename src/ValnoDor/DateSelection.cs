using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// List of the dates of the universe data, one row "Group/Date {id}" each. Go pays the date's
    /// Kash and starts it for the current kitty; the date also takes its time blocks while it runs.
    /// </summary>
    public class DateSelection : MonoBehaviour
    {
        /// <summary>
        /// Indexed by date id - 1.
        /// </summary>
        public Sprite[] DateIcons;
        public Sprite[] DateBackgrounds;

        void Start()
        {
            for (int i = 0; i < GameState.Universe.DatesLength; i++)
            {
                DateModel date = GameState.Universe.Dates(i).Value;
                Transform row = transform.Find("Group/Date " + date.Id);
                row.Find("Name").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(date.NameToken());
                row.Find("Cost").GetComponent<TMP_Text>().text = Utilities.ToPrefixedNumber(date.Cost, true);
                row.Find("Go").GetComponent<Button>().onClick.AddListener(() => Go(date.Id));
            }

            transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => gameObject.SetActive(false));
        }

        void Go(short dateId)
        {
            DateModel date = GameState.Universe.DatesByKey(dateId).Value;
            GameState state = GameState.CurrentState;

            if (state.FreeTime < date.TimeBlocks)
            {
                Utilities.Popups.PurchaseTimeBlocks(date.TimeBlocks - state.FreeTime, null);
                return;
            }

            if (state.ResourceMap[Resource.KASH].Value < date.Cost)
            {
                return;
            }

            state.ResourceMap[Resource.KASH].Value -= date.Cost;
            state.ResourceMap[Resource.KASHSPENT].Value += date.Cost;

            state.transform.Find("Kitty Panel").GetComponent<Kitties>().StartDate(Kitties.CurrentKitty, dateId, date.CompletionTime, DateIcons[dateId - 1], DateBackgrounds[dateId - 1], date.TimeBlocks);
            gameObject.SetActive(false);
        }
    }
}
