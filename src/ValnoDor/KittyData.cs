/*
 * Holds one kitty's player progress on top of its static KittyModel. That progress is level,
 * unlocked outfits as a bitmask, duplicates, selected and worn outfit, and a short counter.
 * LoadState reads it from PlayerPrefs and StoreState writes it back through cached prefs. The
 * level requirement is an int packing a rarity byte in bits 16–23 and a key in the low 16 bits.
 * AssignDecoupledRequirement chooses it, and LevelRequirement decodes it on first use, falling
 * back to the model's own requirements. Icon and outfit bundles arrive asynchronously through the
 * asset manager. Callbacks wait until the sprite is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ValnoDor
{
	public class KittyData
	{
		/// <summary>
		/// Each entry is how many duplicates are consumed, in order, to raise the rarity one step.
		/// For Common, totals of 2, 17, 67 and 167 give one to four steps.
		/// </summary>
		private int[] commonDuplicateTiers = new int[] { 2, 15, 50, 100 };
		private int[] uncommonDuplicateTiers = new int[] { 2, 15, 40 };
		private int[] rareDuplicateTiers = new int[] { 2, 8 };
		private int[] legendaryDuplicateTiers = new int[] { 1 };

		/// <summary>
		/// Starts at 0 and becomes 1 once StoreState runs. With a nonzero selection, this makes
		/// AssignDecoupledRequirement keep the selection it has.
		/// </summary>
		private int requirementVersion = 0;

		/// <summary>
		/// Zero means nothing is assigned. For example, rarity byte 0x02 with key 5 packs to
		/// 0x20005.
		/// </summary>
		private int requirementSelection = 0;
		/// <summary>
		/// Stays null until LevelRequirement decodes the selection, and again after a failed
		/// lookup.
		/// </summary>
		private KittyRequirement? requirements;

		public short Cativity;

		private Sprite icon;

		private int duplicates;

		/// <summary>
		/// Callbacks waiting for the sprite. The Icon setter invokes them once and then clears
		/// them.
		/// </summary>
		private Action<Sprite> onIconLoaded;

		/// <summary>
		/// Stops a second bundle request while one is in flight.
		/// </summary>
		private bool loadingIcon = false;

		public KittyData(KittyModel data)
		{
			Data = data;
		}

		public KittyModel Data { get; private set; }

		public double Difficulty
		{
			get
			{
				// LevelRequirement is called only to resolve requirements as a side effect.
				// Data.Id is the fallback when there is no requirement or its difficulty is zero.
				if (requirements == null) LevelRequirement(1);
				return requirements.HasValue && requirements.Value.Difficulty != 0 ? requirements.Value.Difficulty : Data.Id;
			}
		}

		/// <summary>
		/// Tries the cached requirement first, then decodes the stored selection. If both fail, it
		/// uses the model's own per-level requirement.
		/// </summary>
		public LevelRequirementModel? LevelRequirement(int index)
		{
			if (requirements != null && requirements.HasValue)
				return requirements.Value.LevelRequirement(index);
			else if (requirementSelection != 0)
			{
				// For example, 0x20005 gives rarity 0x02 and id 5, so the uncommon table is
				// searched for key 5.
				byte rarity = (byte)((requirementSelection >> 16) & 0xFF);
				short id = (short)(requirementSelection & 0xFFFF);

				switch (rarity)
				{
					case 0x00:
						requirements = GameState.Universe.StartingKittyRequirementsByKey(id);
						break; // Starting
					case 0x01:
						requirements = GameState.Universe.CommonRequirementsByKey(id);
						break; // Common
					case 0x02:
						requirements = GameState.Universe.UncommonRequirementsByKey(id);
						break; // Uncommon
					case 0x04:
						requirements = GameState.Universe.RareRequirementsByKey(id);
						break; // Rare
					case 0x08:
						requirements = GameState.Universe.LegendaryRequirementsByKey(id);
						break; // Legendary
					case 0x10:
						requirements = GameState.Universe.SupremeRequirementsByKey(id);
						break; // Supreme
					default: break; // Unknown
				}

				if (requirements != null && requirements.HasValue)
				{
					return requirements.Value.LevelRequirement(index);
				}
				else
				{
					// A missing key clears the selection and version and then reassigns. This call
					// still returns the model's requirement. Because requirements stays null, the
					// new selection is decoded on the next call.
					Debug.LogError(string.Format(
					   "Tried to assign requirement {0} to kitty {1}, but that requirement didn't exist!",
					   requirementSelection,
					   Data.Id));
					requirementVersion = 0;
					requirementSelection = 0;
					AssignDecoupledRequirement();
				}
			}

			return Data.LevelRequirement(index);
		}

		/// <summary>
		/// Returns early only when a selection exists and has been stored. A kitty whose id matches
		/// a starting requirement uses its own id with rarity byte 0. Otherwise it takes the next
		/// per-rarity counter from PlayerPrefs, clamped to the last index, stores it as a 1-based
		/// key and advances the counter. Example: counter 3 for Common gives key 4. Any rarity not
		/// tested explicitly falls into the Supreme branch.
		/// </summary>
		public void AssignDecoupledRequirement()
		{
			if (requirementSelection != 0 && requirementVersion > 0)
				return;

			requirementSelection = 0;

			// Assign requirement to kitty

			// Starting kitties
			for (int i = 0; i < GameState.Universe.StartingKittyRequirementsLength; i++)
			{
				if (GameState.Universe.StartingKittyRequirements(i)?.Id == Data.Id)
				{
					requirementSelection = Data.Id;
				}
			}

			// Unlockable kitties
			if (requirementSelection == 0)
			{
				if (Data.Rarity == Rarity.Common)
				{
					int currentRequirementIndex = PlayerPrefs.GetInt("CommonRequirementId", 0);
					// Clamping reuses the last key once the counter passes the table. With 10
					// entries and a counter of 12, the key is 10 and the saved counter becomes 10.
					currentRequirementIndex = Math.Min(GameState.Universe.CommonRequirementsLength - 1, currentRequirementIndex);
					requirementSelection = ((byte)Data.Rarity << 16) | (currentRequirementIndex + 1);
					PlayerPrefs.SetInt("CommonRequirementId", currentRequirementIndex + 1);
				}
				else if (Data.Rarity == Rarity.Uncommon)
				{
					int currentRequirementIndex = PlayerPrefs.GetInt("UncommonRequirementId", 0);
					currentRequirementIndex = Math.Min(GameState.Universe.UncommonRequirementsLength - 1, currentRequirementIndex);
					requirementSelection = ((byte)Data.Rarity << 16) | (currentRequirementIndex + 1);
					PlayerPrefs.SetInt("UncommonRequirementId", currentRequirementIndex + 1);
				}
				else if (Data.Rarity == Rarity.Rare)
				{
					int currentRequirementIndex = PlayerPrefs.GetInt("RareRequirementId", 0);
					currentRequirementIndex = Math.Min(GameState.Universe.RareRequirementsLength - 1, currentRequirementIndex);
					requirementSelection = ((byte)Data.Rarity << 16) | (currentRequirementIndex + 1);
					PlayerPrefs.SetInt("RareRequirementId", currentRequirementIndex + 1);
				}
				else if (Data.Rarity == Rarity.Legendary)
				{
					int currentRequirementIndex = PlayerPrefs.GetInt("LegendaryRequirementId", 0);
					currentRequirementIndex = Math.Min(GameState.Universe.LegendaryRequirementsLength - 1, currentRequirementIndex);
					requirementSelection = ((byte)Data.Rarity << 16) | (currentRequirementIndex + 1);
					PlayerPrefs.SetInt("LegendaryRequirementId", currentRequirementIndex + 1);
				}
				else
				{
					int currentRequirementIndex = PlayerPrefs.GetInt("SupremeRequirementId", 0);
					currentRequirementIndex = Math.Min(GameState.Universe.SupremeRequirementsLength - 1, currentRequirementIndex);
					requirementSelection = ((byte)Data.Rarity << 16) | (currentRequirementIndex + 1);
					PlayerPrefs.SetInt("SupremeRequirementId", currentRequirementIndex + 1);
				}
			}

			// Also sets the version to 1, pinning this selection against later reassignment.
			StoreState();
		}

		public Sprite Icon
		{
			get
			{
				return icon;
			}

			set
			{
				icon = value;

				// Clearing afterwards keeps a later set from firing the same callbacks again.
				if (onIconLoaded != null) onIconLoaded(icon);
				onIconLoaded = null;
			}
		}

		public int UnlockedOutfits { get; private set; }

		public int SelectedOutfit { get; set; }

		public int WornOutfit { get; set; }

		public int Duplicates
		{
			get
			{
				return duplicates;
			}

			set
			{
				duplicates = value;
				UpdateDuplicateRarity();
			}
		}

		/// <summary>
		/// Runs at once if the sprite exists, otherwise queues. It does not start a load itself.
		/// </summary>
		public void OnIconLoad(Action<Sprite> onLoad)
		{
			if (Icon != null)
			{
				onLoad(Icon);
			}
			else
			{
				onIconLoaded += onLoad;
			}
		}

		public Kitty Kitty
		{
			get
			{
				// Scans the "Kitty Panel" active list on every access. It returns null when no
				// state exists or the kitty is not active.
				if (GameState.CurrentState != null)
				{
					List<Kitty> activeKitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().ActiveKitties;
					foreach (Kitty kitty in activeKitties)
					{
						if (kitty != null && kitty.Data.Id == Id) return kitty;
					}
				}

				return null;
			}
		}

		public AssetBundle AssetBundle { get; private set; }
		public short Id { get { return Data.Id; } }
		public int Level { get; set; }

		private void LoadAssetBundle(Action<AssetBundle> onSuccess)
		{
			if (AssetBundle != null)
			{
				onSuccess(AssetBundle);
			}
			else
			{
				// For id 7 in wave 2, the path is "wave2/kitty_0007/kitty_0007". A null result is
				// not cached, so the next call requests it again.
				GameState.AssetManager.GetBundle(string.Format(
					"wave{1}/kitty_{0}/kitty_{0}",
					Data.Id.ToString("D4"),
					Data.Wave),
					(newBundle) =>
					{
						AssetBundle = newBundle;
						onSuccess(newBundle);
					});
			}
		}

		public void LoadIcon()
		{
			if (Icon != null || loadingIcon) return;
			loadingIcon = true;
			LoadAssetBundle((bundle) =>
			{
				// A bundle that failed to load leaves the icon missing, to be asked for again.
				if (bundle != null) Icon = bundle.LoadAsset<Sprite>("icon");
				loadingIcon = false;
			});
		}

		/// <summary>
		/// Does its work through callbacks and yields once. A caller arriving mid-load is queued
		/// and notified when the Icon setter runs.
		/// </summary>
		public IEnumerator LoadIconAsync(Action<KittyData> onLoad)
		{
			if (Icon != null)
			{
				if (onLoad != null) onLoad(this);
			}
			else if (loadingIcon)
			{
				if (onLoad != null)
					onIconLoaded += (sprite) => { onLoad(this); };
			}
			else
			{
				loadingIcon = true;
				LoadAssetBundle((bundle) =>
				{
					if (bundle != null) Icon = bundle.LoadAsset<Sprite>("icon");
					loadingIcon = false;
					if (onLoad != null) onLoad(this);
				});
			}

			yield return null;
		}

		public void AddOutfit(int id)
		{
			for (int i = 0; i < Data.OutfitLength; i++)
			{
				OutfitModel? outfit = Data.Outfit(i);
				if (outfit != null && outfit.HasValue && outfit.Value.Id == id)
				{
					// The bit is the outfit's position in Data, not its id. For example, an outfit
					// at position 2 sets 0b100. Nothing is stored when no outfit matches.
					UnlockedOutfits |= 1 << i;
					StoreState();
					break;
				}
			}
		}

		private int[] GetDuplicateData()
		{
			switch (Data.Rarity)
			{
				case Rarity.Common: return commonDuplicateTiers;
				case Rarity.Uncommon: return uncommonDuplicateTiers;
				case Rarity.Rare: return rareDuplicateTiers;
				case Rarity.Legendary: return legendaryDuplicateTiers;
				// Null covers Supreme and any other rarity, which have no duplicate progression.
				default: return null;
			}
		}

		public Rarity DuplicateRarity { get; private set; }

		/// <summary>
		/// Walks the tiers while enough duplicates remain, shifting the rarity bit left per tier.
		/// Uncommon with 20 duplicates passes 2 and 15, leaving 3, which is short of 40. That gives
		/// two steps.
		/// </summary>
		private void UpdateDuplicateRarity()
		{
			Rarity rarity = Data.Rarity;
			int[] duplicateData = GetDuplicateData();
			if (duplicateData != null)
			{
				int myDuplicates = Duplicates;
				for (int i = 0; i < duplicateData.Length; i++)
				{
					if (myDuplicates >= duplicateData[i])
					{
						rarity = (Rarity)((byte)rarity << 1);
						myDuplicates -= duplicateData[i];
					}
					else break;
				}
			}

			DuplicateRarity = rarity;
		}

		/// <summary>
		/// The cost grows with base rarity. Rarities outside the four listed cost 1.
		/// </summary>
		public int GetDuplicateCost()
		{
			switch (Data.Rarity)
			{
				case Rarity.Common: return 1;
				case Rarity.Uncommon: return 2;
				case Rarity.Rare: return 12;
				case Rarity.Legendary: return 100;
				default: return 1;
			}
		}

		/// <summary>
		/// min is the cumulative count of tiers already reached, and max is the threshold of the
		/// next tier. Common with 20 gives min 17 and max 67. With every tier passed, max equals
		/// min, and both are 0 without a tier table.
		/// </summary>
		public void GetDuplicateData(out int min, out int max)
		{
			min = max = 0;
			int[] duplicateData = GetDuplicateData();
			if (duplicateData == null) return;
			int myDuplicates = Duplicates;

			for (int i = 0; i < duplicateData.Length; i++)
			{
				if (myDuplicates - duplicateData[i] < 0)
				{
					max = min + duplicateData[i];
					return;
				}

				min = min + duplicateData[i];
				myDuplicates -= duplicateData[i];
			}

			max = min;
		}

		public bool IsDuplicateAvailable()
		{
			int[] duplicateData = GetDuplicateData();
			if (duplicateData == null) return false;
			int myDuplicates = Duplicates;

			// True while duplicates are below the sum of all tiers. Rare sums to 10, so 9 is true
			// and 10 is false.
			for (int i = 0; i < duplicateData.Length; i++) myDuplicates -= duplicateData[i];
			return myDuplicates < 0;
		}

		public bool IsOutfitAvailable()
		{
			// Compares against a mask with one bit per outfit. Three outfits give 7, so a mask of
			// 7 means nothing is left.
			return UnlockedOutfits != (1 << Data.OutfitLength) - 1;
		}

		public OutfitModel GetRandomAvailableOutfit()
		{
			// Collects the positions of unset bits and picks one uniformly.
			List<short> options = new List<short>();
			for (short i = 0; i < Data.OutfitLength; i++)
				if (((1 << i) & UnlockedOutfits) == 0)
					options.Add(i);

			return Data.Outfit(options[UnityEngine.Random.Range(0, options.Count)]).Value;
		}

		public void LoadState()
		{
			UnlockedOutfits = PlayerPrefs.GetInt("c" + Data.Id + "o", 0);
			// Level is capped at 10. Setting Duplicates through its property already updates
			// DuplicateRarity.
			Level = Mathf.Min(10, PlayerPrefs.GetInt("c" + Data.Id + "l", 0));
			SelectedOutfit = PlayerPrefs.GetInt("c" + Data.Id + "s", 0);
			Duplicates = PlayerPrefs.GetInt("c" + Data.Id + "du", 0);
			WornOutfit = PlayerPrefs.GetInt("c" + Data.Id + "wo", 0);
			UpdateDuplicateRarity();
			// Keys follow "c" + id + suffix and match those that StoreState writes.
			requirementSelection = PlayerPrefs.GetInt("c" + Data.Id + "r", 0);
			Cativity = (short)PlayerPrefs.GetInt("c" + Data.Id + "ct", 0);
			requirementVersion = PlayerPrefs.GetInt("c" + Data.Id + "rv", 0);
		}

		/// <summary>
		/// Created together on the first StoreState, so a null first field means none exist yet.
		/// </summary>
		private CachedPlayerPref<int> prefUnlockedOutfits,
			prefLevel,
			prefSelectedOutfit,
			prefRequirementSelection,
			prefDuplicates,
			prefCativity,
			prefWornOutfit,
			prefRequirementVersion;

		public void StoreState()
		{
			if (prefUnlockedOutfits == null)
			{
				prefUnlockedOutfits = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "o");
				prefLevel = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "l");
				prefSelectedOutfit = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "s");
				prefRequirementSelection = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "r");
				prefDuplicates = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "du");
				prefCativity = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "ct");
				prefWornOutfit = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "wo");
				prefRequirementVersion = CachedPlayerPref<int>.GetCachedPlayerPrefInt("c" + Data.Id + "rv");
			}

			prefUnlockedOutfits.Set(UnlockedOutfits);
			prefLevel.Set(Level);
			prefSelectedOutfit.Set(SelectedOutfit);
			prefRequirementSelection.Set(requirementSelection);
			prefDuplicates.Set(Duplicates);
			prefCativity.Set(Cativity);
			prefWornOutfit.Set(WornOutfit);
			// Version is always 1 once stored, marking the selection as assigned so later calls
			// keep it.
			requirementVersion = 1;
			prefRequirementVersion.Set(requirementVersion);
		}

		public void Naptime()
		{
			// An active kitty handles its own naptime. Otherwise the stored level is reset to 0
			// here.
			if (Kitty != null)
			{
				Kitty.Naptime();
			}
			else
			{
				Level = 0;
				StoreState();
			}
		}

		public AssetBundle OutfitBundle { get; private set; }

		public void LoadOutfit(int index, Action<AssetBundle> onSuccess)
		{
			// An index of -1 unequips the outfit. It unloads the outfit bundle and resets
			// SelectedOutfit, saving only on change. It then hands back the base bundle, which may
			// still be null.
			if (index == -1)
			{
				if (OutfitBundle != null)
				{
					GameState.AssetManager.UnloadBundle(OutfitBundle);
				}

				OutfitBundle = null;

				if (SelectedOutfit != 0)
				{
					SelectedOutfit = 0;
					StoreState();
					GameState.CurrentState.QueueSave();
				}

				if (onSuccess != null)
				{
					onSuccess(AssetBundle);
				}

				return;
			}

			OutfitModel? outfitNullable = Data.Outfit(index);
			if (outfitNullable == null || !outfitNullable.HasValue) return;
			// For kitty 7 in wave 2 with outfit id 3, the path is "wave2/kitty_0007/outfit_0003".
			string url = string.Format(
				"wave{1}/kitty_{0}/outfit_{2}",
				Data.Id.ToString("D4"),
				Data.Wave,
				outfitNullable.Value.Id.ToString("D4"));

			GameState.AssetManager.GetBundle(url, (bundle) =>
			{
				// A failed load changes nothing and skips onSuccess.
				if (bundle == null) return;
				AssetBundle old = OutfitBundle;
				OutfitBundle = bundle;

				// SelectedOutfit is 1-based so that 0 can mean no outfit.
				if (SelectedOutfit != index + 1)
				{
					SelectedOutfit = index + 1;
					StoreState();
					GameState.CurrentState.QueueSave();
				}

				// The old bundle is unloaded only after the new one has replaced it.
				if (old != null) GameState.AssetManager.UnloadBundle(old);
				if (onSuccess != null) onSuccess(OutfitBundle);
			});
		}
	}
}
