/*
 * Fills the rarity reward table from universe data when the dialog starts. While the dialog is
 * enabled, it hides the arrows on the gacha duplicate reward popup. On disable it shows them
 * again, but only if they were visible beforehand.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
	public class KittyUpgrade : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
        {
            var rarities = transform.Find("Dialog/Rarities");

            // Rarity keys 1 through 5 are looked up in turn. A key with no reward data is skipped,
            // so that row keeps whatever text it already had.
            for(short i = 1; i <= 5; i++)
            {
                var rarityReward = GameState.Universe.RarityRewardsByKey(i);
                if (!rarityReward.HasValue) continue;
                Transform rarityItems = rarities.transform.Find("Rarity " + i + "/Items");
                rarityItems.transform.Find("Text 1").GetComponent<TMP_Text>().text = string.Format("+{0}", rarityReward.Value.TaiyakiReward.ToString());
                rarityItems.transform.Find("Text 2").GetComponent<TMP_Text>().text = string.Format("+{0}%", rarityReward.Value.SugarReward.ToString());
                rarityItems.transform.Find("Text 3").GetComponent<TMP_Text>().text = string.Format("x{0}", rarityReward.Value.CativityImpact.ToString());
            }
        }
        private bool arrowsWereActive;
        private void OnEnable()
        {
            // The arrows' visibility is remembered before they are hidden. This lets OnDisable
            // restore them only when they were showing, and arrows that were already hidden stay
            // hidden.
            arrowsWereActive = GameState.CurrentState.transform.Find("Popups/Gacha/Duplicate/Gacha Reward/Arrows").gameObject.activeSelf;
            GameState.CurrentState.transform.Find("Popups/Gacha/Duplicate/Gacha Reward/Arrows").gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (arrowsWereActive)
            {
                GameState.CurrentState.transform.Find("Popups/Gacha/Duplicate/Gacha Reward/Arrows").gameObject.SetActive(arrowsWereActive);
            }
        }
    }
}
