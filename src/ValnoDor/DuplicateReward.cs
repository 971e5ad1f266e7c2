using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Window of the gacha popup for a kitty drawn again: adds the duplicates won and shows the
    /// progress towards its next rarity.
    /// </summary>
    public class DuplicateReward : MonoBehaviour
    {
        void Awake()
        {
            transform.Find("Dialog/Close").GetComponent<Button>().onClick.AddListener(Close);
        }

        public void Init(KittyData kitty, int duplicates)
        {
            Rarity rarity = kitty.DuplicateRarity;
            kitty.Duplicates += duplicates;

            kitty.GetDuplicateData(out int min, out int max);
            bool supreme = kitty.DuplicateRarity == Rarity.Supreme;
            transform.Find("Dialog/Progress Bar/Fill").GetComponent<Image>().fillAmount = supreme ? 1.0f : (float)(kitty.Duplicates - min) / (max - min);
            transform.Find("Dialog/Progress Bar/Text").GetComponent<TMP_Text>().text = supreme ? "Max LVL" : string.Format("{0}/{1}", kitty.Duplicates - min, max - min);
            // The arrows show that the duplicates raised the kitty's rarity.
            transform.Find("Gacha Reward/Arrows").gameObject.SetActive(kitty.DuplicateRarity != rarity);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            transform.parent.gameObject.SetActive(false);
        }
    }
}
