using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValnoDor {
	/// <summary>
	/// One kitty's runtime state. Its date, cooldown, auto-run and requirement progress are saved
	/// in PlayerPrefs under keys "c" + Id + suffix.
	/// </summary>
	public class Kitty : MonoBehaviour, IUpdateable {

		public enum KittyPose {
			Date = 0,
			Default = 1,
			Gift = 2,
			Mad = 3,
			Pet = 4,
			Sleep = 5,
			Talk = 6
		}

		public enum KittySound {
			Date = 0,
			GiftBad = 1,
			GiftBest = 2,
			GiftGood = 3,
			GiftGreat = 4,
			GreetBest = 5,
			GreetGreat = 6,
			GreetMad = 7,
			Pet = 8,
			TalkBest = 9,
			TalkGreat = 10,
			TalkMad = 11
		}

		public ReactiveProperty<float> TalkCooldown;
		public ReactiveProperty<float> DateCooldown;

		//the total time that a date cooldown should last, in seconds
		public float DateCooldownLength = 60f;
	
		//owned player variables
		public double[] Requirements { get; private set; }
		public int Level {
			get {
				return Data.Level;
			}
			private set {
				Data.Level = value;
			}
		}
		public short CurrentDate { get; set; }
		public Sprite DateSprite;
		public Sprite DateBackground;

		public bool AutoRunDate { get; set; }

		public int Asleep { get; set; }

		CachedPlayerPref<double>[] prefRequirements = new CachedPlayerPref<double>[4];

		//the total length of any cooldown on talking
		public static float TalkCooldownLength = 15f;

		public static float GiftCooldownLength = 30f;

		public KittyData Data;

		private double heartCounter;

		private Craft craft;

		/// <summary>
		/// Resets all progress and saves it, then puts the kitty to sleep. The int overload of
		/// Random.Range excludes its upper bound, so Asleep becomes 2 to 8.
		/// </summary>
		public void Naptime() {

			AutoRunDate = false;
			Level = 0;
			CurrentDate = 0;
			DateCooldown.Value = 0;
			TalkCooldown.Value = 0;

			// The array only grows here. A longer array is kept and zeroed below.
			if (Requirements.Length < Data.Data.LevelRequirementLength) {
				Requirements = new double[Data.Data.LevelRequirementLength];
			}

			Array.Clear(Requirements, 0, Requirements.Length);

			StoreState();

			transform.Find("Exclamation").gameObject.SetActive(false);

			Asleep = UnityEngine.Random.Range(2, 9);
		}

		//this takes a KittyData object which represents one kitty's entry from the country data file
		public void Init(KittyData data) {

			Data = data;

			TalkCooldown = new ReactiveProperty<float>(0);
			DateCooldown = new ReactiveProperty<float>(0);

			LoadState();
		}

		public IEnumerator LoadAssets(Action<Kitty> onLoad) {

			yield return Data.LoadIconAsync(_ => { 

				if (onLoad != null) {
					onLoad(this);
				}
			});
		}

		//returns the sprite of whatever pose the player requsted (like normal, date, sleeping, etc)
		public Sprite GetSprite(KittyPose pose) {

			// Returns null until the base bundle is loaded.
			if (Data.AssetBundle == null) {
				return null;
			}

			// Later checks win. An active date overrides sleep, and sleep overrides mad. Mad
			// applies only when Default was asked for at level 0 or below.
			if (Asleep > 0) {
				pose = KittyPose.Sleep;
			}

			if (pose == KittyPose.Default && Level <= 0) {
				pose = KittyPose.Mad;
			}

			if (CurrentDate != 0) {
				pose = KittyPose.Date;
			}

			if (Data.OutfitBundle != null) {
				return Data.OutfitBundle.LoadAsset<Sprite>(pose.ToAssetName());
			}
				
			return Data.AssetBundle.LoadAsset<Sprite>(pose.ToAssetName());
		}

		//load in an outfit for this kitty
		public void LoadOutfit(int index) {
			Data.LoadOutfit(index, bundle => {
				GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().SetKitty(this);
			});
		}

		public void PlaySound(KittySound sound) {
			// Voice clips come from the kitty's own bundle, named like its pose sprites (lowercase).
			if (Data.AssetBundle != null) {
				GameState.GetAudioComponent().PlayVoice(sound, Data.AssetBundle.LoadAsset<AudioClip>(sound.ToString().ToLowerInvariant()));
			}
		}


		/// <summary>
		/// A sleeping kitty gets no cooldowns, dates or hearts. The result is always None.
		/// </summary>
		public UpdateType PerformUpdate(float dt, float multiplier) {

			if (Asleep > 0) {
				return UpdateType.None;
			}


			//now recalculate our speed we need to do work at.
			dt *= multiplier;

			// Taken before the countdown, so the manual branch fires completion only on the tick
			// the cooldown reaches zero.
			var oldDateCooldown = DateCooldown.Value;

			if (TalkCooldown.Value > 0) {
				TalkCooldown.Value = Mathf.Max(0, TalkCooldown.Value - dt);
			}

			if (AutoRunDate && CurrentDate != 0) {
					
				//automatically do the date
				var remainingTime = dt;

				// The loop ends only when remainingTime hits zero. Each restart must therefore
				// leave DateCooldown.Value above zero.
				while (remainingTime > 0) {
					if(remainingTime > DateCooldown.Value) {
						//have enough tiem to complete a date

						var date = GameState.Universe.DatesByKey(CurrentDate);

						//handle a ton of offline dates at once if it makes sense
						if (date != null) {
							// Bulk catch-up happens only when more than two completion times are
							// left. With CompletionTime 60, 300s left and 10 dates remaining,
							// min(10, 5) - 1 = 4 dates run and 240s are spent. One date is held
							// back for the cooldown handled below.
							if(remainingTime > date.Value.CompletionTime * 2) {

								//at most start X dates (1 for the Y < X cooldown dates, and X-1 for the full dates)
								var datesToRun = Mathf.Min(GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().GetRemainingDateCount(this),
								                      Mathf.FloorToInt(remainingTime / date.Value.CompletionTime)) - 1;

								if (datesToRun > 0) {
									Debug.Log(datesToRun + " dates will be run automatically.");

									remainingTime -= datesToRun * date.Value.CompletionTime;

									OfflineProgress.DatesCompleted += datesToRun;

									GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().RestartDate(this, true, false, datesToRun);
								}
							}
						}

						if (dt > DateCooldown.Value) {

							remainingTime -= DateCooldown.Value;

							if(GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().NeedsDateRestart(this)) {
								GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().RestartDate(this, true, false, 1);
								OfflineProgress.DatesCompleted++;
							}
							else {
								// No more dates to restart: finish, stop auto-run, persist and end
								// the loop.
								DateCooldown.Value = 0;

								//do UI stuffs and such
								GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().CompleteDateUI(this);

								AutoRunDate = false;

								StoreState();

								remainingTime = 0;

								if (Kitties.CurrentKitty != this) {
									transform.Find("Exclamation").gameObject.SetActive(true);
								}
							
								OfflineProgress.DatesCompleted++;
							}
						}
					}
					else {
						// Not enough time left to finish, so only progress the current cooldown.
						DateCooldown.Value -= remainingTime;
						remainingTime = 0;
					}
				}
			}
			else if (CurrentDate != 0) {

				if (DateCooldown.Value > 0) {
					DateCooldown.Value = Mathf.Max(0, DateCooldown.Value - dt);
				}

				if (oldDateCooldown > 0 && DateCooldown.Value == 0) {

					Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();

					var date = GameState.Universe.DatesByKey(CurrentDate);

					// An unknown date key skips the completion UI, but the exclamation still
					// shows.
					if (date != null) {
						kitties.CompleteDateUI(this);
					}

					// Show exclamation if we're not looking at this kitty
					if (Kitties.CurrentKitty != this) {
						transform.Find("Exclamation").gameObject.SetActive(true);
					}
				}
			}

			//if it has a favorite craft, give hearts
			if (Data.Data.FavoriteCraft != 0) {

				// The lookup is cached once found. Until then it runs on every tick.
				if (craft == null) {
					craft = CraftManager.GetCrafts().Find(c => c.Data.Id == Data.Data.FavoriteCraft);
				}

				//get the favorite craft level
				var craftLevel = craft != null ? craft.Level.Value : 0;

				// Rate per second is (L*(L-1)+1)*(0.15+0.01*L). At L=1 that is 0.16. At L=3 it is
				// 7*0.18 = 1.26. Level 0 gives nothing.
				heartCounter += craftLevel != 0 ? ((craftLevel * (craftLevel - 1) + 1) * dt * (0.15 + craftLevel * 0.01)) : 0;
				
				// The whole accumulated amount is paid once it passes 1, then reset rather than
				// reduced by 1.
				if (heartCounter > 1) {
					var kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
					kittyPanel.AddHearts(this, heartCounter, false);
					heartCounter = 0;
				}
			}

			return UpdateType.None;
		}

		/// <summary>
		/// Writes only the date fields. The keys match those read in LoadState.
		/// </summary>
		public void SaveCurrentTime() {

			PlayerPrefs.SetInt("c" + Data.Id + "d", CurrentDate);
			PlayerPrefs.SetFloat("c" + Data.Id + "t", DateCooldown.Value);
			PlayerPrefs.SetInt("c" + Data.Id + "ar", AutoRunDate ? 1 : 0);
		}

		public void StoreState() {

			// Only four slots exist, so Requirements must never be longer than four.
			if (prefRequirements[0] == null) {
				prefRequirements[0] = CachedPlayerPref<double>.GetCachedPlayerPrefDouble("c" + Data.Id + "r0");
				prefRequirements[1] = CachedPlayerPref<double>.GetCachedPlayerPrefDouble("c" + Data.Id + "r1");
				prefRequirements[2] = CachedPlayerPref<double>.GetCachedPlayerPrefDouble("c" + Data.Id + "r2");
				prefRequirements[3] = CachedPlayerPref<double>.GetCachedPlayerPrefDouble("c" + Data.Id + "r3");
			}

			for (int i = 0; i < Requirements.Length; i++) {
				prefRequirements[i].Set(Requirements[i]);
			}

			Data.StoreState();
		}

		/// <summary>
		/// Data.LoadState must run first, because Level and the requirement count come from Data.
		/// </summary>
		public void LoadState() {

			Data.LoadState();

			Requirements = new double[Data.Data.LevelRequirementLength];

			for (int i = 0; i < Requirements.Length; i++) {
				Requirements[i] = PlayerPrefs.GetDouble("c" + Data.Id + "r" + i, 0);
			}

			CurrentDate = (short)PlayerPrefs.GetInt("c" + Data.Id + "d", 0);

			DateCooldown.Value = PlayerPrefs.GetFloat("c" + Data.Id + "t", 0);

			// Auto-run is only restored while a date is active.
			AutoRunDate = PlayerPrefs.GetInt("c" + Data.Id + "ar", 0) == 1 && CurrentDate != 0;

			//if date is nonzero, update the date bundle for the UI
			if (CurrentDate != 0 && DateSprite == null) {

				// The saved date key must still exist in the universe data.
				var date = GameState.Universe.DatesByKey(CurrentDate).Value;

				// Date keys start at 1, and icon arrays start at 0.
				DateSprite = GameState.CurrentState.transform.Find("Kitty Panel/Dates").GetComponent<DateSelection>().DateIcons[CurrentDate - 1];
				DateBackground = GameState.CurrentState.transform.Find("Kitty Panel/Dates").GetComponent<DateSelection>().DateBackgrounds[CurrentDate - 1];
				DateCooldownLength = date.CompletionTime; //DateCooldown length
			}

			bool allZero = false;

			if (Data.Level == 0) {

				allZero = true;
				for (int i = 0; i < Requirements.Length; i++) {
					if (Requirements[i] != 0) {
						allZero = false;
					}
				}
			}

			//assign a decoupled requirement if needed
			Data.AssignDecoupledRequirement();

			// Shows the exclamation when saved progress already meets every requirement for the
			// next level.
			bool allComplete = true;

			for(int i = 0; i < Data.Data.LevelRequirementLength; i++) {
				var requirement = Data.LevelRequirement(i).Value;
				if(Requirements[i] < requirement.Value(Level + 1)) {
					allComplete = false;
					break;
				}
			}

			if (allComplete) {
				transform.Find("Exclamation").gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The first non-null entry with a matching rarity wins. With no match the reward is 1.
		/// </summary>
		private int TaiyakiFromRarity(Rarity rarity) {
			for (int i = 0; i < GameState.Universe.RarityRewardsLength; i++) {

				var rewardModel = GameState.Universe.RarityRewards(i);

				if (rewardModel == null) {
					continue;
				}

				if (rewardModel.Value.Rarity == rarity) {
					return rewardModel.Value.TaiyakiReward;
				}
			}

			return 1;
		}

		private int SugarBoostFromRarity(Rarity rarity) {
			for (int i = 0; i < GameState.Universe.RarityRewardsLength; i++) {

				var rewardModel = GameState.Universe.RarityRewards(i);

				if (rewardModel == null) {
					continue;
				}

				if (rewardModel.Value.Rarity == rarity) {
					return rewardModel.Value.SugarReward;
				}
			}

			return 1;
		}

		/// <summary>
		/// Level is capped at 10. At the cap this only saves.
		/// </summary>
		public void LevelUp() {

			//decouple before putting this slot
			Data.AssignDecoupledRequirement();


			if (Level < 10) {
				Level++;

				//restore our requirments and change them to match the new level
				if (Requirements.Length < Data.Data.LevelRequirementLength) {
					Requirements = new double[Data.Data.LevelRequirementLength];
				}

				Array.Clear(Requirements, 0, Requirements.Length);

				var taiyakiCount = TaiyakiFromRarity(Data.DuplicateRarity);
				var sugarCount = SugarBoostFromRarity(Data.DuplicateRarity);

				//award X taiyaki based on level up
				if (taiyakiCount > 0) {
					GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value += taiyakiCount;
					GameState.CurrentState.ResourceMap[Resource.TAIYAKIEARNED].Value += taiyakiCount;
					
					Utilities.Popups.DisplayLevelUpReward(Localization.GetTextFromToken(Data.Data.NameToken()), Level + 1, taiyakiCount, sugarCount);
				}

				if (sugarCount > 0) {
					GameState.CurrentState.ResourceMap[Resource.PENDING_SUGAR].Value += sugarCount;
				}
			}

			//save this to disk
			StoreState();
		}

		/// <summary>
		/// Removes only the requirement keys. Date keys are left in place.
		/// </summary>
		public void RemoveFromSlot() {
			for (int i = 0; i < Data.Data.LevelRequirementLength; i++) {
				PlayerPrefs.DeleteKey("c" + Data.Id + "r" + i);
			}
		}
	
		/// <summary>
		/// Returns the next-level value of the first non-date requirement that targets hearts.
		/// Returns 0 at level 10 or when there is none.
		/// </summary>
		public double HeartRequirement {
			get {

				//returns the heart requirement if we are knable to finish this level by some other means (e.x. only trying to finish Shop Title and Craftsman title on first level).
				//returns 0 if there are other requirements.
				if (Level < 10) {

					for (int i = 0; i < Data.Data.LevelRequirementLength; i++) {
						var requirement = Data.LevelRequirement(i).Value;
						if (requirement.Requirement != RequirementType.Date && Data.LevelRequirement(i).Value.Target(Level + 1) == Resource.HEART) {
							return Data.LevelRequirement(i).Value.Value(Level + 1);
						}
					}
				}

				return 0;
			}
		}
	}
}
