/*
 * Fills a stats panel each time it is shown. Unlocked kitties, earned boosters, unlocked jobs and
 * completed cativities are written once from current state. Dates, hearts, crafts and kash earned
 * are pushed into their texts by handlers subscribed to the matching resource properties.
 * OnDisable removes the same four handlers, so each enable/disable pair leaves no extra
 * subscriptions.
 */
using TMPro;
using UnityEngine;

namespace ValnoDor
{
    public class CoolStats : MonoBehaviour
    {
        private void OnEnable()
        {
            // The kitty count comes from the Kitties component on the game state's Kitty Panel
            // child.
            Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            transform.Find("Kitties/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Kitties"), kitties.UnlockedKitties.Count.ToString("N0"));
            transform.Find("Boosters/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Boosters"), GameState.CurrentState.ResourceMap[Resource.BOOSTEARNED].Value.ToString("N0"));
            int unlockedJobs = 0;
            // Jobs have no stored total, so the unlocked ones are counted on every enable.
            foreach (Job job in JobManager.GetJobs())
            {
                if (job.Unlocked)
                {
                    unlockedJobs++;
                }
            }
            transform.Find("Jobs/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Jobs"), unlockedJobs.ToString("N0"));
            transform.Find("Cativities/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Cativities"), GameState.CurrentState.ResourceMap[Resource.COMPLETEDCATIVITY].Value.ToString("N0"));

            // These four texts are set only through the handlers, and they use ToPrefixedNumber
            // instead of the N0 format used for the counts above.
            GameState.CurrentState.ResourceMap[Resource.TOTALDATES] += UpdateDate;
            GameState.CurrentState.ResourceMap[Resource.TOTALHEARTS] += UpdateHearts;
            GameState.CurrentState.ResourceMap[Resource.TOTALCRAFTS] += UpdateCrafts;
            GameState.CurrentState.ResourceMap[Resource.KASHEARNED] += UpdateKash;
        }

        private void UpdateDate(double value)
        {
            transform.Find("Dates/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Dates"), Utilities.ToPrefixedNumber(value, true));
        }
        private void UpdateHearts(double value)
        {
            transform.Find("Hearts/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Hearts"), Utilities.ToPrefixedNumber(value, true));
        }
        private void UpdateCrafts(double value)
        {
            transform.Find("Crafts/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Crafts"), Utilities.ToPrefixedNumber(value, true));
        }
        private void UpdateKash(double value)
        {
            transform.Find("Kash/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("CoolStats_Kash"), Utilities.ToPrefixedNumber(value, true));
        }

        private void OnDisable()
        {
            // Must mirror the subscriptions in OnEnable exactly; a missing removal would keep a
            // handler writing to this panel while hidden and add a duplicate on the next enable.
            GameState.CurrentState.ResourceMap[Resource.TOTALDATES] -= UpdateDate;
            GameState.CurrentState.ResourceMap[Resource.TOTALHEARTS] -= UpdateHearts;
            GameState.CurrentState.ResourceMap[Resource.TOTALCRAFTS] -= UpdateCrafts;
            GameState.CurrentState.ResourceMap[Resource.KASHEARNED] -= UpdateKash;
        }
    }
}
