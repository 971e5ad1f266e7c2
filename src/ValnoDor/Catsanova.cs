/*
 * Runs the level-up panel. For the level after the current one, it builds requirement objects from
 * universe data and restores which are done from a PlayerPrefs bitmask. It keeps each
 * requirement's rows refreshed through property-change subscriptions and shows a claim button once
 * every requirement passes. Init fills the banner and next-level reward icons, then calls
 * InitRequirements before CheckLevel, since CheckLevel rebuilds requirements only when none exist.
 * Claiming raises LEVEL, clears the bitmask, runs Init again and passes the new level's rewards to
 * AwardLevel, which sorts them into master, adept and artisan slots for the gacha popup before a
 * tutorial step is chosen.
 */
using System.Collections.Generic;
using static ValnoDor.Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor {

	public class Catsanova : MonoBehaviour {
		public GameObject RewardIcon;
		/// <summary>
		/// LEVEL is stored as a double and truncated here; it counts from zero, so the UI always
		/// shows it plus one.
		/// </summary>
		public int CurrentLevel { get { return (int) GameState.CurrentState.ResourceMap [Resource.LEVEL].Value; } }
		public int CurrentExperience { get; set; }
		public Sprite KittyQuestion;
		public Sprite[] Baskets;

		/// <summary>
		/// Null until InitRequirements runs; an empty array once no further level exists.
		/// </summary>
		private Achievement[] requirements;

		/// <summary>
		/// Returns untouched until the universe is ready. Otherwise it counts passing requirements
		/// and writes that count to LEVELREQUIREMENT. A requirement that passes for the first time
		/// is marked complete and its bit is saved.
		/// </summary>
		public void CheckLevel () {
			if (!GameState.UniverseReady.Value) {
				return;
			}
			if (requirements == null) {
				InitRequirements ();
			}
			// Starting from Length > 0 means an empty list, at the last level, never shows the
			// claim button.
			var meetsRequirements = requirements.Length > 0;
			var cachedKittyPanel = GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties> ();

			int count = 0;

			for (int i = 0; i < requirements.Length; i++) {
				var requirement = requirements [i];
				if (requirement.CheckAchievement (cachedKittyPanel)) {
					count++;

					if (!requirement.Completed) {
						requirement.Completed = true;
						// Bit i stands for requirement i, so requirements 0 and 2 done give a mask
						// of 5; InitRequirements reads it back.
						PlayerPrefs.SetInt ("CompletedCatsanovaReqs", PlayerPrefs.GetInt ("CompletedCatsanovaReqs", 0) | (1 << i));
						GameState.CurrentState.QueueSave ();
					}
				} else {
					meetsRequirements = false;
				}
			}

			GameState.CurrentState.ResourceMap [Resource.LEVELREQUIREMENT].Value = count;

			transform.Find ("Dialog/Claim").gameObject.SetActive (meetsRequirements);
			if (meetsRequirements) {
				var button = transform.Find ("Dialog/Claim/Claim Button").GetComponent<Button> ();
				button.transform.Find ("Text").GetComponent<TMP_Text> ().text = Localization.GetTextFromToken ("Catsanova_CollectReward");
				// CheckLevel runs repeatedly, so old listeners are removed to keep one click from
				// awarding a level more than once.
				button.onClick.RemoveAllListeners ();

				button.onClick.AddListener (() => {
					transform.Find ("Dialog/Claim").gameObject.SetActive (false);

					// LEVEL is raised and the mask cleared before Init, so Init builds the
					// following level's requirements and restores no stale bits into them.
					GameState.CurrentState.ResourceMap [Resource.LEVEL].Value = CurrentLevel + 1;
					PlayerPrefs.SetInt ("CompletedCatsanovaReqs", 0);
					GameState.CurrentState.QueueSave ();
					Init ();

					// CurrentLevel is now the level just reached, whose rewards Init showed as the
					// next-level rewards before the claim.
					AwardLevel (CurrentLevel, () => {
						if (Tutorial.TutorialState == 25) {
							GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().Next ();
						}

						// Reloaded from prefs after the tutorial may have advanced.
						Tutorial.TutorialState = PlayerPrefs.GetInt ("TutorialState", 0);
						bool speedBoostShown = false;
						// These are the new level's requirements, rebuilt by Init. Each unmet
						// craft-level requirement selects its craft and opens the speed-boost
						// tutorial while bit 0x10000 is clear. It passes 1 and hides this panel
						// when the craft panel is active.
						foreach (var requirement in requirements) {
							if (requirement.Requirement == RequirementType.CraftLevel && requirement.Craft.Level.Value < requirement.Value && (Tutorial.TutorialState & 0x10000) == 0) {
								speedBoostShown = true;
								GameState.CurrentState.transform.Find ("Craft Panel").GetComponent<CraftPanel> ().Select (requirement.Craft.Data.Id);

								if (GameState.CurrentState.transform.Find ("Craft Panel").gameObject.activeSelf) {
									gameObject.SetActive (false);
									GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().ShowSpeedBoostTutorial (1);
								} else {
									GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().ShowSpeedBoostTutorial (0);
								}
							}
						}

						// Only the first matching branch shows: at level 5 with bit 128 clear, the
						// gacha tutorial is shown, not the naptime one.
						if (!speedBoostShown) {
							if (CurrentLevel >= 3 && (Tutorial.TutorialState & 128) == 0) {
								GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().ShowGachaTutorial (0);
							} else if (CurrentLevel >= 4 && (Tutorial.TutorialState & 262144) == 0) {
								GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().AdWatchTutorial (0);
							} else if (CurrentLevel >= 5 && (Tutorial.TutorialState & 32768) == 0) {
								GameState.CurrentState.transform.Find ("Popups/Tutorial").GetComponent<Tutorial> ().ShowNaptimeUnlockTutorial (1);
							}
						}
					});
				});
			}
		}

		public Achievement[] Requirements { get { return requirements; } }

		/// <summary>
		/// Subscriptions made by the last InitRequirements call, disposed at the start of the next
		/// so replaced requirements stop updating rows.
		/// </summary>
		private List<System.IDisposable> disposablePropertyChanged = new List<System.IDisposable> ();

		public Sprite UnknownKitty;

		/// <summary>
		/// Init the requirements of the next catsanova level
		/// </summary>
		public void InitRequirements () {
			foreach (var disposable in disposablePropertyChanged) {
				disposable.Dispose ();
			}
			disposablePropertyChanged.Clear ();

			// Requirements exist only while a next level exists; otherwise the list is empty and
			// the right pane hidden.
			if (CurrentLevel + 1 < GameState.Universe.CatsanovaLength) {
				var bundle = GameState.Universe.Catsanova (CurrentLevel + 1).Value;

				var cachedKittyPanel = GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties> ();

				requirements = new Achievement[bundle.RequirementLength];

				var completed = PlayerPrefs.GetInt ("CompletedCatsanovaReqs", 0);

				for (int i = 0; i < bundle.RequirementLength; i++) {
					RequirementBundle requirementBundle = bundle.Requirement (i).Value;

					var requirement = new Achievement (requirementBundle);
					requirements [i] = requirement;
					// Restores completion saved by CheckLevel for this same level.
					if ((completed & (1 << i)) != 0) {
						requirement.Completed = true;
					}
					// Row names count from one: requirement 0 uses "Catsanova Requirement 1" and
					// "Task 1".
					var prefab = transform.Find ("Dialog/Right/Catsanova Requirement " + (i + 1));
					requirement.UpdatePrefab (prefab, null, UnknownKitty, cachedKittyPanel);
					var taskSurface = GameState.CurrentState.transform.Find ("Kitty Panel/UI/Tasks/Contents/Task " + (i + 1));
					requirement.UpdateTask (taskSurface, null, UnknownKitty, cachedKittyPanel);

					// Only soft-currency, job-level and craft-level requirements watch a value and
					// redraw both rows when it changes; other types are drawn once here.
					if (requirement.Requirement == RequirementType.SoftCurrency) {
						var propertyChanged = new AchievementPropertyChanged<double> (requirement, GameState.CurrentState.ResourceMap [requirement.Target]);

						propertyChanged.RegisterPropertyChanged (value => {
							requirement.UpdatePrefab (prefab, null, UnknownKitty, cachedKittyPanel);
							requirement.UpdateTask (taskSurface, null, UnknownKitty, cachedKittyPanel);
						});

						disposablePropertyChanged.Add (propertyChanged);
					} else if (requirement.Requirement == RequirementType.JobLevel) {
						var propertyChanged = new AchievementPropertyChanged<int> (requirement, requirement.Job.Level);

						propertyChanged.RegisterPropertyChanged (value => {
							requirement.UpdatePrefab (prefab, null, UnknownKitty, cachedKittyPanel);
							requirement.UpdateTask (taskSurface, null, UnknownKitty, cachedKittyPanel);
						});

						disposablePropertyChanged.Add (propertyChanged);
					} else if (requirement.Requirement == RequirementType.CraftLevel) {
						var propertyChanged = new AchievementPropertyChanged<int> (requirement, requirement.Craft.Level);

						propertyChanged.RegisterPropertyChanged (value => {
							requirement.UpdatePrefab (prefab, null, UnknownKitty, cachedKittyPanel);
							requirement.UpdateTask (taskSurface, null, UnknownKitty, cachedKittyPanel);
						});

						disposablePropertyChanged.Add (propertyChanged);

						// A locked craft named by a requirement is unlocked with experience 1 and
						// stored, so it can be levelled toward the target.
						if (!requirement.Craft.Unlocked) {
							requirement.Craft.Unlocked = true;
							requirement.Craft.Experience.Value = 1;
							requirement.Craft.StoreState ();
						}
					}
				}
				transform.Find ("Dialog/Right").gameObject.SetActive (true);
			} else {
				requirements = new Achievement[0];
				transform.Find ("Dialog/Right").gameObject.SetActive (false);
			}
		}

		public void Init () {
			// Does nothing before tutorial state 25.
			if (Tutorial.TutorialState < 25) {
				return;
			}
			GameState.CurrentState.transform.Find ("UI/Top Bar/Catsanova").GetComponent<CatsanovaIcon> ().Disable ();
			var catsanovaBundle = GameState.Universe.Catsanova (CurrentLevel);
			// With no data for the current level, the panel is not shown and requirements are not
			// rebuilt.
			if (catsanovaBundle == null) {
				return;
			}
			transform.Find ("Dialog/Left/Banner/Rank").GetComponent<TMP_Text> ().text = "Level " + (CurrentLevel + 1);
			transform.Find ("Dialog/Left/Banner/Title").GetComponent<TMP_Text> ().text = Localization.GetTextFromToken (catsanovaBundle.Value.NameToken ());
			transform.Find ("Top UI/Catsanova/Level").GetComponent<TMP_Text> ().text = (CurrentLevel + 1).ToString ();

			if (CurrentLevel + 1 < GameState.Universe.CatsanovaLength) {
				var nextBundle = GameState.Universe.Catsanova (CurrentLevel + 1);

				var parent = transform.Find ("Dialog/Left/Rewards");
				// Old icons are removed first so repeated calls don't stack rewards.
				Utilities.DestroyChildrenImmediate (parent);
				for (int i = 0; i < nextBundle.Value.RewardLength; i += 1) {
					var bundle = nextBundle.Value.Reward (i);
					var icon = Instantiate (RewardIcon, parent);
					// STARTINGKITTY quantities below 1024 name one kitty and show the question
					// sprite. 1024, 2048 and 4096 map to baskets 0 to 2, and 8192 and 16384 both
					// map to basket 3; any other value keeps the prefab's sprite. The label is
					// always "+1".
					if (bundle.Value.Id == Resource.STARTINGKITTY) {
						if (bundle.Value.Qty < 1024) {
							icon.GetComponent<Image> ().sprite = KittyQuestion;
						} else if (bundle.Value.Qty == 1024) {
							icon.GetComponent<Image> ().sprite = Baskets [0];
						} else if (bundle.Value.Qty == 2048) {
							icon.GetComponent<Image> ().sprite = Baskets [1];
						} else if (bundle.Value.Qty == 4096) {
							icon.GetComponent<Image> ().sprite = Baskets [2];
						} else if (bundle.Value.Qty == 8192 || bundle.Value.Qty == 16384) {
							icon.GetComponent<Image> ().sprite = Baskets [3];
						}
					} else {
						icon.GetComponent<Image> ().sprite = Utilities.SpriteFromResource (bundle.Value.Id);
					}
					var resource = GameState.Universe.ResourcesByKey (bundle.Value.Id);

					if (bundle.Value.Id == Resource.STARTINGKITTY) {
						icon.transform.Find ("Quantity").GetComponent<TMP_Text> ().text = "+1";
					} else {
						icon.transform.Find ("Quantity").GetComponent<TMP_Text> ().text = "+" + bundle.Value.Qty;
					}
				}
			} else {
				transform.Find ("Dialog/Separator 1/Text").GetComponent<TMP_Text> ().text = Localization.GetTextFromToken ("Catsanova_MaxLevel");
			}

			// InitRequirements must run first so CheckLevel tests the fresh list and not the
			// previous level's.
			InitRequirements ();
			CheckLevel ();

			gameObject.SetActive (true);
			transform.Find ("Stats").gameObject.SetActive (false);
		}

		/// <summary>
		/// Slots fill in reward order: the first ordinary reward takes master, then adept, then
		/// artisan, and later ones are dropped. Only the last kitty reward's key is kept.
		/// </summary>
		private void AwardLevel (int level, UnityEngine.Events.UnityAction onComplete) {
			var catsanovaBundle = GameState.Universe.Catsanova (level);

			short masterKey = 0;
			short artisanKey = 0;
			short adeptKey = 0;

			int masterQty = 0;
			int artisanQty = 0;
			int adeptQty = 0;
			short guaranteedKittyKey = 0;

			for (int i = 0; i < catsanovaBundle.Value.RewardLength; i += 1) {
				var bundle = catsanovaBundle.Value.Reward (i);
				// Yarn ball rewards always take the adept slot and push the previous adept into
				// artisan. Rewards [X, YARN_BALL, YARN_BALL] give master X, adept and artisan
				// YARN_BALL.
				if (bundle.Value.Id == Resource.YARN_BALL) {
					if (adeptKey != 0) {
						artisanKey = adeptKey;
						artisanQty = adeptQty;
					}
					adeptKey = bundle.Value.Id;
					adeptQty = bundle.Value.Qty;

					continue;
				}
				if (bundle.Value.Id == Resource.STARTINGKITTY) {
					// Below 1024 the quantity is itself the kitty key.
					if (bundle.Value.Qty < 1024) {
						guaranteedKittyKey = bundle.Value.Qty;
					} else {
						// Above that, the quantity over 1024 is a rarity: 4096 >> 10 gives 4.
						var rarity = (Rarity) (bundle.Value.Qty >> 10);
						var guaranteedKitty = GachaSystem.KittyFromRarity (rarity, true, false);

						// If no kitty of that rarity is available, the master slot gets one
						// bell. This replaces any master already chosen.
						if (guaranteedKitty == null) {
							masterKey = Resource.BELL;
							masterQty = 1;
						} else {
							guaranteedKittyKey = guaranteedKitty.Id;
						}
					}
				} else if (masterKey == 0) {
					masterKey = bundle.Value.Id;
					masterQty = bundle.Value.Qty;
				} else if (adeptKey == 0) {
					adeptKey = bundle.Value.Id;
					adeptQty = bundle.Value.Qty;
				} else if (artisanKey == 0) {
					artisanKey = bundle.Value.Id;
					artisanQty = bundle.Value.Qty;
				}
			}

			var popup = Utilities.GetGameStateComponent<GachaResults> ("Popups/Gacha");
			// The popup receives every slot, with zero keys for empty ones, and runs onComplete
			// afterwards.
			popup.PullCatsanova (masterKey, masterQty, adeptKey, adeptQty, artisanKey, artisanQty, guaranteedKittyKey, onComplete);
		}

		public void Close () {
			gameObject.SetActive (false);
		}
	}
}
