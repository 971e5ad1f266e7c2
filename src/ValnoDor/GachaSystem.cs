/*
 * Rolls gacha rewards from a GachaModel and picks kitties by rarity. Pull may first raise the
 * basket tier, then fills three slots from that tier's rank tables using weighted picks. GetReward
 * turns one rolled slot into a value through the model. KittyFromRarity checks the kitty panel's
 * kitties against a cached set of starting kitty ids, and moves to the next rarity when nothing
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValnoDor {
	public class GachaSystem {
		public struct RankedReward {
			public GachaReward Reward;
			public byte Level;
			public float Probability;

			public RankedReward(GachaReward reward, byte level, float probability) {
				this.Reward = reward;
				this.Level = level;
				this.Probability = probability;
			}
		}

		public struct RolledReward {
			public GachaBasket BasketType;
			public GachaRankRewardModel Reward;
			public bool Guaranteed;

			public RolledReward(GachaBasket basketType, GachaRankRewardModel reward, bool guaranteed) {
				this.BasketType = basketType;
				this.Reward = reward;
				this.Guaranteed = guaranteed;
			}

			public override string ToString() {
				return string.Format("RolledReward BasketType=[{0}], Reward=[{1}]", this.BasketType, this.Reward);
			}
		}

		private GachaModel data;

		public GachaSystem(GachaModel data) {
			this.data = data;
		}

		/// <summary>
		/// Returns three slots that all share one basket tier. The guaranteed flag is only copied
		/// into each result.
		/// </summary>
		public RolledReward[] Pull(GachaBasket type, bool guaranteed = false) {
			RolledReward[] rewards = new RolledReward[3];

			GachaBasket rollType = type;
			// Each step up succeeds with the current tier's UpgradeProbability and stops at the
			// first failure or at Ultimate. For example, a Basic chance of 0.1 gives a 10% chance
			// to reach Uncommon.
			while (rollType != GachaBasket.Ultimate) {
				if (Random.value < data.UpgradeProbability((byte) rollType)) {
					rollType++;
				} else {
					break;
				}
			}

			for (int i = 0; i < 3; i++) {
				int rank;
				switch (rollType) {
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

				float roll = Random.value;
				float probability = 0;
				// The rank tables are 1-based, so the slot's rank is shifted by one before
				// indexing RankReward.
				var rewardList = data.RankReward(rank - 1).Value;
				// Adds up the item probabilities until the total reaches the roll. With 0.5, 0.3,
				// 0.2 and a roll of 0.65, the second item wins, since 0.5 < 0.65 and 0.8 >= 0.65.
				// If the total never reaches the roll, that slot keeps its default value.
				for (int j = 0; j < rewardList.ItemsLength; j++) {
					var reward = rewardList.Items(j).Value;
					probability += reward.Probability;
					if (probability >= roll) {
						rewards[i] = new RolledReward(rollType, reward, guaranteed);
						break;
					}
				}
			}

			return rewards;
		}

		public long GetReward(RolledReward reward) {
			long rawReward = data.Reward(reward.Reward.Reward, reward.Reward.Level);

			if (reward.Reward.Reward == GachaReward.KR) {
				// For KR rewards, the bits above the low eight are read as a Rarity. When they
				// equal 24, one of two fixed values is chosen using ChanceForLegendary.
				Rarity rarity = (Rarity) (rawReward >> 8);
				if ((byte) rarity == 24) {
					return Random.value < data.ChanceForLegendary ? 4096L : 2048L;
				}
			}

			return rawReward;
		}

		/// <summary>
		/// This is a static cache shared by all calls and filled on the first call to
		/// KittyFromRarity.
		/// </summary>
		private static List<short> startingKitties = new List<short>();

		public static KittyData KittyFromRarity(Rarity rarity, bool searchHigherRarities = false, bool guaranteed = false) {

			// Filled once and kept for later calls: id 1 plus each Qty below 1024 from rewards
			// with Id STARTINGKITTY.
			if (startingKitties.Count == 0) {
				startingKitties.Add(1);
				for (int i = 0; i < GameState.Universe.CatsanovaLength; i++) {
					var current = GameState.Universe.Catsanova(i);
					if (current == null) continue;

					for (int j = 0; j < current.Value.RewardLength; j++) {
						var reward = current.Value.Reward(j);
						if (reward == null) continue;

						if (reward.Value.Id == Resource.STARTINGKITTY && reward.Value.Qty < 1024) {
							startingKitties.Add(reward.Value.Qty);
						}
					}
				}
			}

			List<KittyData> validKitties = new List<KittyData>();
			Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();

			// Non-starting kitties qualify if they are still locked, or if they have a duplicate
			// available when not searching upward and not guaranteed. Starting kitties qualify
			// only when unlocked, duplicate-available and not guaranteed.
			foreach (var keyValue in kittyPanel.AllKitties) {
				if ((keyValue.Value.Data.Rarity & rarity) != 0 && !startingKitties.Contains(keyValue.Key)) {
					if(!kittyPanel.UnlockedKitties.Contains(keyValue.Value.Id) || (!searchHigherRarities && (keyValue.Value.IsDuplicateAvailable() && !guaranteed))) {
						validKitties.Add(keyValue.Value);
					}
				} else if ((keyValue.Value.Data.Rarity & rarity) != 0 && startingKitties.Contains(keyValue.Key) && kittyPanel.UnlockedKitties.Contains(keyValue.Value.Id) && keyValue.Value.IsDuplicateAvailable() && !guaranteed){
					validKitties.Add(keyValue.Value);
				}
			}

			// With no match, the rarity flag is shifted up or down one bit and the search runs
			// again, ending with null past Legendary or Common.
			if (validKitties.Count == 0 && !guaranteed) {
				if (searchHigherRarities) {
					return rarity >= Rarity.Legendary ? null : KittyFromRarity((Rarity) ((byte)rarity << 1), searchHigherRarities);
				} else {
					return rarity <= Rarity.Common ? null : KittyFromRarity((Rarity) ((byte)rarity >> 1), searchHigherRarities);
				}
			}

			return validKitties.Count == 0 ? null : validKitties[Random.Range(0, validKitties.Count)];
		}
	}
}
