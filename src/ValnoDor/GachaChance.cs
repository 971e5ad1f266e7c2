/*
 * Fills and shows a gacha odds dialog for one basket type. Init first sets the title from the
 * matching store item. Then, for each of three roll rows, it clears the row, picks a rank from
 * that basket's rank list, and adds one prefab entry per reward of that rank. Each entry shows the
 * reward's probability, its quantity (except for KR) and a sprite sized per reward type. The
 * reward model is copied from GameState on the first call and kept for later calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
	public class GachaChance : MonoBehaviour
	{
		public GameObject GachaChancePrefab;
		public Sprite[] BHC;
		public Sprite[] KP;
		public Sprite[] HGP;
		public Sprite[] SBP;
		public Sprite[] TR;
		public Sprite[] KR;
		public Sprite[] TG;
		public Sprite[] KSR;
		
		/// <summary>
		/// Cached reward model; its ByteBuffer is null until Init first copies it from GameState.
		/// </summary>
		private GachaModel data;
		
		public void Init(GachaBasket basketType)
		{
			if (data.ByteBuffer == null)
				data = GameState.Universe.Gachas.Value;
			
			for (int i = 0; i < GameState.Universe.GachaStoreItemsLength; i++)
			{
				GachaStoreItemModel storeItem = GameState.Universe.GetGachaStoreItem(i);
				// If several store items share the basket, the last match sets the title.
				if (storeItem.Basket == basketType)
					transform.Find("Dialog/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(storeItem.NameToken());
			}
			
			for (int i = 0; i < 3; i++)
			{
				Transform items = transform.Find("Dialog/Rolls/Roll " + (i + 1) + "/Items");
				Utilities.DestroyChildrenImmediate(items);
				
				int rank;
				// An unknown basket type logs a message and falls back to rank 1.
				switch (basketType)
				{
				case GachaBasket.Basic:
					rank = data.BasicRanks(i);
					break;
				case GachaBasket.Uncommon:
					rank = data.UncommonRanks(i);
					break;
				case GachaBasket.Premium:
					rank = data.PremiumRanks(i);
					break;
				case GachaBasket.Ultimate:
					rank = data.UltimateRanks(i);
					break;
				default:
					Debug.Log("rollType was out of range during Roll.");
					rank = 1;
					break;
				}
				
				// Ranks are one-based, so rank 1 reads RankReward(0).
				GachaRankRewardListModel rewards = data.RankReward(rank - 1).Value;
				for (int r = 0; r < rewards.ItemsLength; r++)
				{
					GachaRankRewardModel item = rewards.Items(r).Value;
					GameObject obj = Instantiate(GachaChancePrefab, items);
					// Probability is a fraction: 0.125 becomes 12.50%, with two decimals and
					// culture-specific separators.
					obj.transform.Find("Text").GetComponent<TMP_Text>().text = string.Format("{0}%", (item.Probability * 100f).ToString("N2"));
					
					if (item.Reward != GachaReward.KR)
					{
						long value = data.Reward(item.Reward, item.Level);
						
						if (item.Reward == GachaReward.KP)
							obj.transform.Find("Qty").GetComponent<TMP_Text>().text = Utilities.ToPrefixedNumber(value, true);
						else
							obj.transform.Find("Qty").GetComponent<TMP_Text>().text = (item.Reward == GachaReward.BHC ? value & 0xFFFFL : value).ToString();
						
						obj.transform.Find("Qty Background").gameObject.SetActive(true);
						obj.transform.Find("Qty").gameObject.SetActive(true);
					}
					
					Sprite sprite = null;
					switch (item.Reward)
					{
					case GachaReward.BHC:
						// Levels are one-based indexes into the sprite arrays, so level 1 uses
						// element 0. A reward type not listed leaves sprite null and the icon
						// unchanged.
						sprite = BHC[item.Level - 1];
						break;
					case GachaReward.KR:
						sprite = KR[item.Level - 1];
						break;
					case GachaReward.KP:
						sprite = KP[item.Level - 1];
						break;
					case GachaReward.HGP:
						sprite = HGP[item.Level - 1];
						break;
					case GachaReward.SBP:
						sprite = SBP[item.Level - 1];
						break;
					case GachaReward.TR:
						sprite = TR[item.Level - 1];
						break;
					case GachaReward.TG:
						sprite = TG[item.Level - 1];
						break;
					case GachaReward.KSR:
						sprite = KSR[item.Level - 1];
						break;
					}
					
					if (sprite != null)
					{
						// HGP, TR and KSR target 60, KR and TG target 80, and all others target
						// 100. For example, a 200x100 KR sprite gets denominator max(2.5, 1.25) =
						// 2.5 and is drawn at 80x40.
						float targetSize = item.Reward == GachaReward.HGP || item.Reward == GachaReward.TR || item.Reward == GachaReward.KSR ? (60f)
							: item.Reward == GachaReward.KR || item.Reward == GachaReward.TG ? (80f)
							: (100f);
						
						float denominator;
						// HGP and TR fit their shorter side to targetSize; the others fit their
						// longer side. For a 120x60 sprite with targetSize 100, the denominator is
						// 1.2, giving 100x50. For an HGP sprite of 120x60 (targetSize 60), it stays
						// 120x60.
						if (item.Reward == GachaReward.HGP || item.Reward == GachaReward.TR)
							denominator = Mathf.Min(sprite.rect.width / targetSize, sprite.rect.height / targetSize);
						else
							denominator = Mathf.Max(sprite.rect.width / targetSize, sprite.rect.height / targetSize);
						
						obj.transform.Find("Icon").GetComponent<Image>().sprite = sprite;
						obj.transform.Find("Icon").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height) / denominator;
					}
				}
			}
			
			// The dialog is activated only after every row has been filled.
			gameObject.SetActive(true);
		}
	}
}
