/*
 * Runs a first-run walkthrough and several later one-off feature walkthroughs. Each one shows a
 * dialog with localized text and a cat portrait, points arrows at the controls the player must
 * use, and attaches temporary click or resource listeners that advance the walkthrough when the
 * player acts. The main walkthrough keeps its step in the low seven bits of the static
 * TutorialState, and each later walkthrough owns one higher bit that marks it finished. The value
 * is stored in PlayerPrefs under "TutorialState", followed by a queued game save. A typical step
 * arms a listener; that listener removes itself and its arrow, then calls Next or its
 * walkthrough's Show method with the following state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace ValnoDor
{
	/// <summary>
	/// Expects the children Dialog/Text, Dialog/Next Button, Dialog/Cat, Gift Basket, Full Image
	/// and Dark Background. It reaches the rest of the UI through fixed paths under
	/// GameState.CurrentState, so renaming any of those objects makes the matching Find return null
	/// and the following GetComponent call throw.
	/// </summary>
	public class Tutorial : MonoBehaviour
	{
		/// <summary>
		/// Bit field shared by every instance. Bits 0-6 hold the main step, and ShowTutorial sets
		/// 0x40 when that walkthrough ends. Bit 7 is gacha, 8 store, 14 wake-up, 15 naptime, 16
		/// speed boost, 17 time skip, 18 ad watch, 19 achievements and 20 cativities. The side
		/// walkthroughs reload the value from PlayerPrefs before checking their bit.
		/// </summary>
		public static int TutorialState;
		/// <summary>
		/// Set by CommonInit. Every Show method treats a null value here as the sign that
		/// initialization has not run yet.
		/// </summary>
		TMP_Text text;
		Button nextButton;
		Button talkButton;
		Button craftButton;
		Button dateButton;
		Button treatButton;
		Button catsanovaButton;
		/// <summary>
		/// Fill images that ShowTutorial tints white or the disabled color, to match whether their
		/// buttons are enabled.
		/// </summary>
		Image talkFill;
		Image craftFill;
		Image dateFill;
		Image treatFill;
		/// <summary>
		/// Bottom bar buttons in child order, filled by Init. Index 0 is paired with KittyTabArrow,
		/// 1 with CraftsTabArrow and 2 with JobsTabArrow.
		/// </summary>
		Button[] navButtons = new Button[6];

		/// <summary>
		/// Scene arrows that a step switches on to point at the control it needs. Each is switched
		/// off again by the handler that consumes the tap.
		/// </summary>
		public TutorialArrow BasketArrow;

		public TutorialArrow KittyTabArrow;
		public TutorialArrow TalkButtonArrow;

		public TutorialArrow CraftsTabArrow;
		public TutorialArrow JobsTabArrow;

		public TutorialArrow CraftPlayArrow;
		public TutorialArrow JobPlayArrow;

		public TutorialArrow CraftSpeedBoostArrow;
		public TutorialArrow Craft15xBoostArrow;

		public TutorialArrow GiftButtonArrow;
		public TutorialArrow BreadRollArrow1;

		public TutorialArrow CraftButtonArrow;
		public TutorialArrow CollectCatsanovaRewardArrow;

		public TutorialArrow DateButtonArrow;
		public TutorialArrow KittyArrow;
		public TutorialArrow TimeArrow;
		public TutorialArrow CatsanovaArrow;

		public TutorialArrow NapTabArrow;
		public TutorialArrow DateGoArrow;
		public TutorialArrow OrigamiArrow;
		public TutorialArrow GiveCraftArrow;
		public TutorialArrow LevelUpArrow;
		public TutorialArrow LevelThanksArrow;
		public TutorialArrow GiveTreatArrow;

		public TutorialArrow TimeSkipArrow;
		public TutorialArrow GachaTabArrow;
		public TutorialArrow AdWatchArrow;
		public TutorialArrow CativitiesArrow;

		/// <summary>
		/// Swapped into the "Full Image" child during steps 1 to 4.
		/// </summary>
		public Sprite Intro1;
		public Sprite Intro2;
		Image giftBasket;
		/// <summary>
		/// Seconds fed to the basket pulse sine. Step 6 resets it to 0, so the scale starts at
		/// exactly 1.
		/// </summary>
		float currentTime;
		/// <summary>
		/// Taps that PetKittyTutorial still needs. It is only ever decremented, never reset.
		/// </summary>
		int petCount = 5;

		/// <summary>
		/// Dialog portrait. GetTutorialCat picks its sprite, and Update wobbles it while it is
		/// visible.
		/// </summary>
		Image tutorialCat;
		public Sprite CatOh;
		public Sprite CatSmile;
		public Sprite CatTalk;
		public Sprite CatTeeth;
		/// <summary>
		/// Phase of the portrait wobble, kept between 0 and 1.2 seconds.
		/// </summary>
		float iconTime;
		/// <summary>
		/// Records the tilt already applied, so the rotation is written only when the phase crosses
		/// 0.6.
		/// </summary>
		bool tutorialCatRotated;

		/// <summary>
		/// Must run before UpdateTutorialText or any next-button wiring, and the Show methods call
		/// it lazily while text is still null. It then calls Init, so navButtons and the kitty
		/// panel buttons are also found before any step uses them.
		/// </summary>
		void CommonInit()
		{
			text = transform.Find("Dialog/Text").GetComponent<TMP_Text>();
			nextButton = transform.Find("Dialog/Next Button").GetComponent<Button>();
			tutorialCat = transform.Find("Dialog/Cat").GetComponent<Image>();

			Init();
		}

		/// <summary>
		/// Walkthrough for the ad watch button, finished by bit 18 (0x40000). State 0's button
		/// points the player at the button, either right away or after a kitty tab tap. State 1
		/// hides the arrow, and its button sets the bit. States above 2 hide the dialog and set the
		/// bit directly. The token is FTUE_State46 plus the state, so state 1 shows FTUE_State47.
		/// </summary>
		public void AdWatchTutorial(int state = 0)
		{
			// Re-read from PlayerPrefs so a bit set by another walkthrough or a load is seen. The
			// method returns at once if this walkthrough is already done.
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 18) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			// The dialog is visible only for states 0 to 2.
			gameObject.SetActive(state <= 2);

			UpdateTutorialText("FTUE_State" + (46 + state));

			// State 3 or higher finishes without showing a page: it sets the bit, persists it and
			// queues a save.
			if (state > 2 && ((TutorialState >> 18) & 1) != 1)
			{
				TutorialState |= 0x40000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}

			// Cleared so that listeners from earlier pages or other walkthroughs never stack on
			// the shared next button.
			nextButton.onClick.RemoveAllListeners();

			if (state == 0)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
					// If the kitty panel is already open, the ad button is enabled and pointed at
					// now. Otherwise the kitty tab gets the arrow and AdWatchCatPanel does the
					// same work when that tab is tapped.
					if (kitties.gameObject.activeSelf)
					{
						GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Ad Watch Button").GetComponent<Button>().interactable = true;
						AdWatchArrow.gameObject.SetActive(true);
					}
					else
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(AdWatchCatPanel);
					}
				});
			}
			else if (state == 1)
			{
				AdWatchArrow.gameObject.SetActive(false);
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					TutorialState |= 0x40000;
					PlayerPrefs.SetInt("TutorialState", TutorialState);
					GameState.CurrentState.QueueSave();
				});
			}
		}

		/// <summary>
		/// One-shot handler on the kitty tab. It removes itself first so later tab taps do nothing
		/// extra, then enables the ad button and moves the arrow onto it.
		/// </summary>
		void AdWatchCatPanel()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(AdWatchCatPanel);
			GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Ad Watch Button").GetComponent<Button>().interactable = true;
			AdWatchArrow.gameObject.SetActive(true);
		}

		/// <summary>
		/// Same shape as AdWatchTutorial, but for the Timejumpers button under bit 17 (0x20000).
		/// The token is FTUE_State34 plus the state, so state 1 shows FTUE_State35.
		/// </summary>
		public void ShowTimeSkipTutorial(int state = 0)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 17) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 2);

			// State 0 shows FTUE_State34, and any state above 2 marks the walkthrough finished
			// without a page.
			UpdateTutorialText("FTUE_State" + (34 + state));

			if (state > 2 && ((TutorialState >> 17) & 1) != 1)
			{
				TutorialState |= 0x20000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}

			nextButton.onClick.RemoveAllListeners();

			if (state == 0)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
					// The kitty panel check decides whether the Timejumpers button can be enabled
					// now or only after the kitty tab tap handled by TimeSkipCatPanel.
					if (kitties.gameObject.activeSelf)
					{
						GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Timejumpers").GetComponent<Button>().interactable = true;
						TimeSkipArrow.gameObject.SetActive(true);
					}
					else
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(TimeSkipCatPanel);
					}
				});
			}
			else if (state == 1)
			{
				TimeSkipArrow.gameObject.SetActive(false);
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					TutorialState |= 0x20000;
					PlayerPrefs.SetInt("TutorialState", TutorialState);
					GameState.CurrentState.QueueSave();
				});
			}
		}

		/// <summary>
		/// One-shot kitty tab handler. It unhooks itself, enables Timejumpers and moves the arrow
		/// there.
		/// </summary>
		void TimeSkipCatPanel()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(TimeSkipCatPanel);
			GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Timejumpers").GetComponent<Button>().interactable = true;
			TimeSkipArrow.gameObject.SetActive(true);
		}

		/// <summary>
		/// Four-page walkthrough, states 0 to 3, finished by bit 20 (0x100000). The token is
		/// FTUE_State36 plus the state, so state 2 shows FTUE_State38. Any state above 3 hides the
		/// dialog and sets the bit.
		/// </summary>
		public void ShowCativitiesTutorial(int state = 0)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 20) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 3);

			UpdateTutorialText("FTUE_State" + (36 + state));

			if (state > 3 && ((TutorialState >> 20) & 1) != 1)
			{
				TutorialState |= 0x100000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}

			nextButton.onClick.RemoveAllListeners();

			if (state == 0)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
					if (kitties.gameObject.activeSelf)
					{
						GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Cativities").GetComponent<Button>().interactable = true;
						CativitiesArrow.gameObject.SetActive(true);
					}
					else
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(CativitiesCatPanel);
					}
				});
			}
			else if (state == 1 || state == 2)
			{
				// The lambda captures this call's state, so page 1's button opens page 2 and page
				// 2's opens page 3.
				nextButton.onClick.AddListener(() =>
				{
					ShowCativitiesTutorial(state + 1);
				});
			}
			else if (state == 3)
			{
				// On the last page the Cativities arrow goes away, and the button only closes and
				// marks the walkthrough done.
				CativitiesArrow.gameObject.SetActive(false);
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					TutorialState |= 0x100000;
					PlayerPrefs.SetInt("TutorialState", TutorialState);
					GameState.CurrentState.QueueSave();
				});
			}
		}

		/// <summary>
		/// One-shot kitty tab handler that enables the Cativities button and points at it.
		/// </summary>
		void CativitiesCatPanel()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(CativitiesCatPanel);
			GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Cativities").GetComponent<Button>().interactable = true;
			CativitiesArrow.gameObject.SetActive(true);
		}

		/// <summary>
		/// Speed boost walkthrough under bit 16 (0x10000); its default state is 1, not 0. State 0
		/// first sends the player to the crafts tab, where SpeedBoostCraft picks the craft and
		/// reopens at state 1. State 1 points at the boost button, and state 2 finishes and may
		/// start another walkthrough. The token is FTUE_State28 plus the state, so the default
		/// shows FTUE_State29.
		/// </summary>
		public void ShowSpeedBoostTutorial(int state = 1)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 16) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			// The dialog is visible for states up to 2; state 3 or above only sets the bit.
			gameObject.SetActive(state <= 2);

			UpdateTutorialText("FTUE_State" + (28 + state));

			if (state > 2 && ((TutorialState >> 16) & 1) != 1)
			{
				TutorialState |= 0x10000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}

			nextButton.onClick.RemoveAllListeners();

			if (state == 0)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					CraftsTabArrow.gameObject.SetActive(true);
					// The crafts tab tap is handled once by SpeedBoostCraft, which removes itself.
					navButtons[1].onClick.AddListener(SpeedBoostCraft);
				});
			}
			else if (state == 1)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
					CraftSpeedBoostArrow.gameObject.SetActive(true);
					// Attaches a one-shot handler to the craft panel's boost button.
					// SpeedBoostClickBoost removes it again.
					GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Boost Button").GetComponent<Button>().onClick.AddListener(SpeedBoostClickBoost);
				});
			}
			else if (state == 2)
			{
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);

					// The bit is saved before any chaining, so a chained walkthrough that reloads
					// from PlayerPrefs sees this one as finished.
					TutorialState |= 0x10000;
					PlayerPrefs.SetInt("TutorialState", TutorialState);
					GameState.CurrentState.QueueSave();

					// Chains into the first follow-up walkthrough, by Catsanova level, that is not
					// finished yet.
					if (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value >= 3 && (TutorialState & 0x80) == 0)
					{
						// Example: at level 4, with the gacha bit 0x80 already set and the ad bit
						// 0x40000 clear, the first branch is skipped and AdWatchTutorial(0)
						// starts. At most one follow-up starts per tap.
						GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowGachaTutorial(0);
					}
					else if (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value >= 4 && (TutorialState & 0x40000) == 0)
					{
						GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().AdWatchTutorial(0);
					}
					else if (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value >= 5 && (TutorialState & 0x8000) == 0)
					{
						GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowNaptimeUnlockTutorial();
					}
				});
			}
		}

		/// <summary>
		/// Calls Select on the craft panel for each craft named by a Catsanova requirement of type
		/// CraftLevel, then removes itself from the crafts tab and shows page 1. With no such
		/// requirement, nothing is selected.
		/// </summary>
		void SpeedBoostCraft()
		{
			Achievements.Achievement[] requirements = GameState.CurrentState.transform.Find("Popups/Catsanova").GetComponent<Catsanova>().Requirements;
			foreach (Achievements.Achievement achievement in requirements)
			{
				if (achievement.Requirement == RequirementType.CraftLevel)
				{
					GameState.CurrentState.transform.Find("Craft Panel").GetComponent<CraftPanel>().Select(achievement.Craft.Data.Id);
				}
			}
			CraftsTabArrow.gameObject.SetActive(false);
			navButtons[1].onClick.RemoveListener(SpeedBoostCraft);

			ShowSpeedBoostTutorial(1);
		}

		/// <summary>
		/// Moves the arrow onto the first offer of the Taiyaki Boosts popup and disables its close
		/// button. It relabels that offer "Free" and swaps its listeners for the tutorial boost, so
		/// that purchase is the only way out of the popup.
		/// </summary>
		void SpeedBoostClickBoost()
		{
			CraftSpeedBoostArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Boost Button").GetComponent<Button>().onClick.RemoveListener(SpeedBoostClickBoost);
			Craft15xBoostArrow.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts/Dialog/Close").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts/Dialog/Purchase 1/Buy Button/Cost").GetComponent<TMP_Text>().text = "Free";
			// RemoveAllListeners drops only listeners added at runtime; listeners set in the
			// inspector stay.
			GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts/Dialog/Purchase 1/Buy Button").GetComponent<Button>().onClick.RemoveAllListeners();
			GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts/Dialog/Purchase 1/Buy Button").GetComponent<Button>().onClick.AddListener(() =>
			{
				// The tap grants the boost through CraftPanel.TutorialBoost, closes the popup,
				// then re-enables its close button through SpeedBoostEnableBoost.
				GameState.CurrentState.transform.Find("Craft Panel").GetComponent<CraftPanel>().TutorialBoost();
				GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts").gameObject.SetActive(false);

				SpeedBoostEnableBoost();
			});
		}

		/// <summary>
		/// Undoes the close lock from SpeedBoostClickBoost and opens the final page, state 2.
		/// </summary>
		void SpeedBoostEnableBoost()
		{
			GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts/Dialog/Close").GetComponent<Button>().interactable = true;
			Craft15xBoostArrow.gameObject.SetActive(false);
			ShowSpeedBoostTutorial(2);
		}

		/// <summary>
		/// Naptime walkthrough under bit 15 (0x8000), using Tutorial_NaptimeUnlock tokens. State 3
		/// hides the dialog and waits for the prestige button; states 4 to 9 are pages again; state
		/// 10 or above hides the dialog and sets the bit.
		/// </summary>
		public void ShowNaptimeUnlockTutorial(int state = 1)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 15) & 1) == 1)
			{
				// Unlike the other walkthroughs, an already finished one also hides the dialog.
				gameObject.SetActive(false);
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			// Example: state 2 shows the dialog, state 3 hides it for the prestige tap, and state
			// 10 hides it and takes the finish branch below.
			gameObject.SetActive(state != 3 && state < 10);

			NapTabArrow.gameObject.SetActive(state == 3);

			UpdateTutorialText("Tutorial_NaptimeUnlock" + state);

			if (state == 3)
			{
				Button prestigeButton = GameState.CurrentState.transform.Find("UI/Bottom Bar/Prestige Button").GetComponent<Button>();
				// NapTimeUnlockTutorial removes this listener on the first tap and jumps to state
				// 4.
				prestigeButton.onClick.AddListener(NapTimeUnlockTutorial);
			}
			else if (state > 9 && ((TutorialState >> 15) & 1) != 1)
			{
				TutorialState |= 0x8000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}

			nextButton.onClick.RemoveAllListeners();
			// Every state gets a button that opens the next state, including the hidden ones. The
			// prestige tap reaches state 4 through NapTimeUnlockTutorial instead.
			nextButton.onClick.AddListener(() =>
			{
				ShowNaptimeUnlockTutorial(state + 1);
			});
		}

		/// <summary>
		/// Wake-up walkthrough under bit 14 (0x4000), always showing Tutorial_WakeKitty1. State 1
		/// is the only visible page. State 2 hides it and points KittyArrow at the kitty, and state
		/// 3, reached through WakeKittyTutorial, marks it done.
		/// </summary>
		public void ShowWakeUpTutorial(int state = 1)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 14) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 1);

			KittyArrow.gameObject.SetActive(state == 2);
			if (state == 2)
			{
				// Tapping the kitty keeps calling WakeKittyTutorial until the current kitty is
				// awake.
				GameState.CurrentState.transform.Find("Kitty Panel/Kitty Interaction").GetComponent<Button>().onClick.AddListener(WakeKittyTutorial);
			}

			UpdateTutorialText("Tutorial_WakeKitty1");
			// At state 3 the next button keeps its old listener, but the dialog is already hidden.
			if (state > 2 && ((TutorialState >> 14) & 1) != 1)
			{
				TutorialState |= 0x4000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}
			else
			{
				nextButton.onClick.RemoveAllListeners();
				nextButton.onClick.AddListener(() =>
				{
					ShowWakeUpTutorial(state + 1);
				});
			}
		}

		/// <summary>
		/// One-shot prestige button handler. It removes itself and the nap tab arrow, then resumes
		/// the naptime pages at state 4.
		/// </summary>
		void NapTimeUnlockTutorial()
		{
			Button prestigeButton = GameState.CurrentState.transform.Find("UI/Bottom Bar/Prestige Button").GetComponent<Button>();
			NapTabArrow.gameObject.SetActive(false);
			prestigeButton.onClick.RemoveListener(NapTimeUnlockTutorial);
			ShowNaptimeUnlockTutorial(4);
		}

		/// <summary>
		/// Gacha walkthrough under bit 7 (0x80). State 0 points at the gacha tab, and its button
		/// only hides the dialog, so the walkthrough waits for the next call with state 1. States 1
		/// to 3 chain page to page, and state 4 or above sets the bit. The token is FTUE_State40
		/// plus the state.
		/// </summary>
		public void ShowGachaTutorial(int state = 0)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 7) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 3);

			// The tab arrow shows only on the first page and is switched off by any later call.
			GachaTabArrow.gameObject.SetActive(state == 0);

			UpdateTutorialText("FTUE_State" + (40 + state));

			if (state == 0)
			{
				nextButton.onClick.RemoveAllListeners();
				nextButton.onClick.AddListener(() =>
				{
					gameObject.SetActive(false);
				});
			}
			else if (state <= 3)
			{
				nextButton.onClick.RemoveAllListeners();
				nextButton.onClick.AddListener(() =>
				{
					ShowGachaTutorial(state + 1);
				});
			}
			else if (((TutorialState >> 7) & 1) != 1)
			{
				TutorialState |= 0x80;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}
		}

		/// <summary>
		/// Store walkthrough under bit 8 (0x100): pages 0 and 1 show FTUE_State32 and FTUE_State33.
		/// State 2 hides the dialog and sets the bit, though it still attaches one more listener to
		/// the hidden button.
		/// </summary>
		public void ShowStoreTutorial(int state = 0)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 8) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 1);

			UpdateTutorialText("FTUE_State" + (32 + state));

			if (state > 1 && ((TutorialState >> 8) & 1) != 1)
			{
				TutorialState |= 0x100;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}
			nextButton.onClick.RemoveAllListeners();
			nextButton.onClick.AddListener(() =>
			{
				ShowStoreTutorial(state + 1);
			});
		}

		/// <summary>
		/// Single-page achievements walkthrough under bit 19 (0x80000). State 0 shows FTUE_State45,
		/// and its button calls state 1, which hides the dialog and sets the bit.
		/// </summary>
		public void AchievementTutorial(int state = 0)
		{
			TutorialState = PlayerPrefs.GetInt("TutorialState", 0);
			if (((TutorialState >> 19) & 1) == 1)
			{
				return;
			}

			if (text == null)
			{
				CommonInit();
			}

			gameObject.SetActive(state <= 0);

			UpdateTutorialText("FTUE_State" + (45 + state));

			if (state > 0 && ((TutorialState >> 19) & 1) != 1)
			{
				TutorialState |= 0x80000;
				PlayerPrefs.SetInt("TutorialState", TutorialState);
				GameState.CurrentState.QueueSave();
			}
			nextButton.onClick.RemoveAllListeners();
			nextButton.onClick.AddListener(() =>
			{
				AchievementTutorial(state + 1);
			});
		}

		/// <summary>
		/// Caches the gift basket, the bottom bar buttons and the kitty panel action buttons with
		/// their Fill images. CommonInit must have run first only in the sense that both belong to
		/// the same lazy setup.
		/// </summary>
		void Init()
		{
			giftBasket = transform.Find("Gift Basket").GetComponent<Image>();

			Transform buttonParent = GameState.CurrentState.transform.Find("UI/Bottom Bar");
			// The bottom bar may hold at most six children, the array's size; a seventh would
			// throw, and fewer leave trailing slots null.
			for (int i = 0; i < buttonParent.childCount; i++)
			{
				navButtons[i] = buttonParent.GetChild(i).GetComponent<Button>();
			}
			talkButton = GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Talk Button").GetComponent<Button>();
			treatButton = GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Treat Button").GetComponent<Button>();
			craftButton = GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Craft Button").GetComponent<Button>();
			dateButton = GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Date Button").GetComponent<Button>();
			catsanovaButton = GameState.CurrentState.transform.Find("UI/Top Bar/Catsanova").GetComponent<Button>();
			talkFill = talkButton.transform.Find("Fill").GetComponent<Image>();
			treatFill = treatButton.transform.Find("Fill").GetComponent<Image>();
			craftFill = craftButton.transform.Find("Fill").GetComponent<Image>();
			dateFill = dateButton.transform.Find("Fill").GetComponent<Image>();
		}

		/// <summary>
		/// Moves the main walkthrough to a step. It writes the low bits, decides which buttons the
		/// player may use, logs analytics, shows the step's text and arms that step's listener.
		/// Step 0 is treated as 1. Step 27 and any step without a case end the walkthrough.
		/// </summary>
		public void ShowTutorial(int tutorialState)
		{
			if (tutorialState == 0)
			{
				tutorialState = 1;
			}

			if (text == null)
			{
				CommonInit();
			}

			// Clears the step bits and ORs in the new step, leaving higher flags untouched.
			// Example: 0x80 | 4 moving to step 5 becomes 0x85.
			TutorialState = (TutorialState & ~0x7F) | tutorialState;

			// By default the button calls Next. Cases below replace it where the step needs the
			// player to act elsewhere first.
			nextButton.onClick.RemoveAllListeners();
			nextButton.onClick.AddListener(Next);
			// At step 6 the player must tap the gift basket, so the button is hidden.
			nextButton.gameObject.SetActive(TutorialState != 6);

			// Before step 8 the kitty panel is kept closed.
			if (TutorialState < 8)
			{
				GameState.CurrentState.transform.Find("Kitty Panel").gameObject.SetActive(false);
			}
			// Each tab is enabled only on the step that asks for it, and all three are open from
			// step 27. Example: at step 11, nav 0 is enabled but nav 1 and nav 2 are not.
			navButtons[0].interactable = tutorialState == 7 || tutorialState == 11 || tutorialState == 19 || tutorialState >= 27;
			navButtons[1].interactable = tutorialState == 8 || tutorialState >= 27;
			navButtons[2].interactable = tutorialState == 15 || tutorialState >= 27;
			// These two buttons depend only on the player's level, not on the step.
			navButtons[3].interactable = (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value >= 3);
			navButtons[4].interactable = (GameState.CurrentState.ResourceMap[Resource.LEVEL].Value >= 5);
			navButtons[5].interactable = tutorialState >= 27;

			// Kitty actions unlock one at a time. Talk stays enabled from step 20 on; treat, craft
			// and date are enabled only on their own step and from 27.
			talkButton.interactable = tutorialState >= 20;
			treatButton.interactable = tutorialState == 19 || tutorialState >= 27;
			craftButton.interactable = tutorialState == 11 || tutorialState >= 27;
			dateButton.interactable = tutorialState == 22 || tutorialState >= 27;
			catsanovaButton.interactable = tutorialState >= 25;
			// Fills follow their buttons' state, and every disabled fill uses the talk button's
			// disabled color.
			talkFill.color = talkButton.interactable ? Color.white : talkButton.colors.disabledColor;
			treatFill.color = treatButton.interactable ? Color.white : talkButton.colors.disabledColor;
			craftFill.color = craftButton.interactable ? Color.white : talkButton.colors.disabledColor;
			dateFill.color = dateButton.interactable ? Color.white : talkButton.colors.disabledColor;

			gameObject.SetActive(true);

			//Analytics
			KongregateAPI api = KongregateAPI.GetAPI();
			// Sent only when the Kongregate API exists and reports ready. step_number is the whole
			// state times ten, so step 5 with no flags sends "50"; is_final becomes "True" once
			// the value reaches 64.
			if (api != null && api.IsReady())
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("tutorial_type", "tutorial");
				parameters.Add("description", string.Empty);
				parameters.Add("step_number", (TutorialState * 10).ToString());
				parameters.Add("is_final", (TutorialState >= 64).ToString());

				api.Analytics.AddEvent("tutorial_step_ends", parameters);
			}

			// Built from the full TutorialState, so step 5 with no higher flags shows FTUE_State5.
			UpdateTutorialText("FTUE_State" + TutorialState);

			// Switches on the requested step rather than the stored value, so set flags do not
			// change which case runs.
			switch (tutorialState)
			{
				// Steps 1 to 5 swap the intro imagery: Intro1 full screen, then a dark background,
				// then Intro2, then nothing.
				case 1:
					transform.Find("Full Image").GetComponent<Image>().sprite = Intro1;
					transform.Find("Full Image").gameObject.SetActive(true);
					break;
				case 2:
					transform.Find("Full Image").GetComponent<Image>().sprite = Intro1;
					transform.Find("Full Image").gameObject.SetActive(false);
					transform.Find("Dark Background").gameObject.SetActive(true);
					break;
				case 3:
				case 4:
					transform.Find("Full Image").GetComponent<Image>().sprite = Intro2;
					transform.Find("Full Image").gameObject.SetActive(true);
					transform.Find("Dark Background").gameObject.SetActive(false);
					break;
				case 5:
					transform.Find("Full Image").gameObject.SetActive(false);
					break;
				// The gift basket appears with its arrow, and RollTutorial becomes its only
				// runtime listener. Update starts pulsing the basket from scale 1.
				case 6:
					giftBasket.gameObject.SetActive(true);
					giftBasket.GetComponent<Button>().onClick.RemoveAllListeners();
					giftBasket.GetComponent<Button>().onClick.AddListener(RollTutorial);
					BasketArrow.gameObject.SetActive(true);
					currentTime = 0;
					break;
				// The button sends the player to the kitty tab; KittyPanelTutorial advances on
				// that tap.
				case 7:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(KittyPanelTutorial);
						gameObject.SetActive(false);
					});
					break;
				// Points at the crafts tab; CraftsPanelTutorial advances on the tap.
				case 8:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						CraftsTabArrow.gameObject.SetActive(true);
						navButtons[1].onClick.AddListener(CraftsPanelTutorial);
						gameObject.SetActive(false);
					});
					break;
				// Steps 9, 13, 14, 16 and 18 keep the default Next button set above.
				case 9:
					break;
				// Points at the craft toggle. CraftTutorial locks it until the first crane exists,
				// then advances.
				case 10:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						CraftPlayArrow.gameObject.SetActive(true);
						GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().onClick.AddListener(CraftTutorial);
						gameObject.SetActive(false);
					});
					break;
				// Starts the give-a-craft chain: kitty tab, craft button, first gift, then
				// confirm. OnConfirmCraftTutorial is the step that calls Next.
				case 11:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(KittyPanelTutorial2);
						gameObject.SetActive(false);
					});
					break;
				// Level-up chain: level-up button, then the Thanks button, whose handler
				// LevelThanksTutorial calls Next. Step 21 reuses it.
				case 12:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						LevelUpArrow.gameObject.SetActive(true);
						GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Level Up/Level Up").GetComponent<Button>().onClick.AddListener(LevelUpTutorial);
						gameObject.SetActive(false);
					});
					break;
				// From here the currency displays and their buttons in the top bar are shown.
				case 13:
					GameState.CurrentState.transform.Find("UI/Top Bar/Currency/Bells").gameObject.SetActive(true);
					GameState.CurrentState.transform.Find("UI/Top Bar/Currency/Taiyaki").gameObject.SetActive(true);
					GameState.CurrentState.transform.Find("UI/Top Bar/Currency/Button Taiyaki").gameObject.SetActive(true);
					GameState.CurrentState.transform.Find("UI/Top Bar/Currency/Button Catbells").gameObject.SetActive(true);
					break;
				case 14:
					break;
				// Points at the jobs tab; JobsPanelTutorial advances on the tap.
				case 15:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						JobsTabArrow.gameObject.SetActive(true);
						navButtons[2].onClick.AddListener(JobsPanelTutorial);
						gameObject.SetActive(false);
					});
					break;
				case 16:
					break;
				// Points at the job toggle; JobTutorial advances on the tap.
				case 17:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						JobPlayArrow.gameObject.SetActive(true);
						GameState.CurrentState.transform.Find("Job Panel/Right/Information/Toggle Button").GetComponent<Button>().onClick.AddListener(JobTutorial);
						gameObject.SetActive(false);
					});
					break;
				case 18:
					break;
				// Starts the treat chain: kitty tab, treat button, first shop item, then buy.
				// OnConfirmTreatTutorial is the step that calls Next.
				case 19:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						KittyTabArrow.gameObject.SetActive(true);
						navButtons[0].onClick.AddListener(KittyPanelTutorial3);
						gameObject.SetActive(false);
					});
					break;
				// Shows arrows at the talk button and the kitty. This case attaches no handler to
				// either of them.
				case 20:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{ 
						TalkButtonArrow.gameObject.SetActive(true);
						KittyArrow.gameObject.SetActive(true);
						gameObject.SetActive(false);
					});
					break;
				// Clears the step 20 arrows, then reuses the level-up chain.
				case 21:
					TalkButtonArrow.gameObject.SetActive(false);
					KittyArrow.gameObject.SetActive(false);
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						LevelUpArrow.gameObject.SetActive(true);
						GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Level Up/Level Up").GetComponent<Button>().onClick.AddListener(LevelUpTutorial);
						gameObject.SetActive(false);
					});
					break;
				case 22:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						DateButtonArrow.gameObject.SetActive(true);
						dateButton.onClick.AddListener(DateTutorial);
						gameObject.SetActive(false);
					});
					break;
				// The Dates close button stays disabled until Go is pressed, so the player cannot
				// leave the dates view without starting date 1.
				case 23:
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						DateGoArrow.gameObject.SetActive(true);
						GameState.CurrentState.transform.Find("Kitty Panel/Dates/Close").GetComponent<Button>().interactable = false;
						GameState.CurrentState.transform.Find("Kitty Panel/Dates/Group/Date 1/Go").GetComponent<Button>().onClick.AddListener(DateTutorialGo);
						gameObject.SetActive(false);
					});
					break;
				// The button only hides the dialog and the time arrow; it does not advance the
				// step.
				case 24:
					TimeArrow.gameObject.SetActive(true);
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						TimeArrow.gameObject.SetActive(false);
						gameObject.SetActive(false);
					});
					break;
				// Points at Catsanova and its reward, and the button only hides the dialog. Step
				// 26 removes these arrows.
				case 25:
					CatsanovaArrow.gameObject.SetActive(true);
					CollectCatsanovaRewardArrow.gameObject.SetActive(true);
					nextButton.onClick.RemoveAllListeners();
					nextButton.onClick.AddListener(() =>
					{
						gameObject.SetActive(false);
					});
					break;
				case 26:
					CatsanovaArrow.gameObject.SetActive(false);
					CollectCatsanovaRewardArrow.gameObject.SetActive(false);
					break;
				// Completion: sets tutorialState to 64 so the block below runs, and sets 0x40 on
				// the stored value.
				case 27:
					tutorialState = 64;
					TutorialState |= 0x40;
					break;
				// Any step above 27, or a negative one, also ends the walkthrough and writes a log
				// line.
				default:
					tutorialState = 64;
					TutorialState |= 0x40;
					Debug.Log("Ended tutorial unexpectedly");
					break;
			}

			// Unlocks both work panels, the side bar buttons and the collection button, and hides
			// the dialog that was shown earlier in this call.
			if (tutorialState >= 64)
			{
				GameState.CurrentState.transform.Find("Craft Panel").GetComponent<CraftPanel>().EnablePanel();
				GameState.CurrentState.transform.Find("Job Panel").GetComponent<JobPanel>().EnablePanel();
				gameObject.SetActive(false);
				GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Achievements").GetComponent<Button>().interactable = true;
				GameState.CurrentState.transform.Find("Kitty Panel/Side Bar/Cativities").GetComponent<Button>().interactable = true;
				GameState.CurrentState.transform.Find("Kitty Panel/Collection Button").GetComponent<Button>().interactable = true;
			}
		}

		/// <summary>
		/// The basket pulse runs only when TutorialState is exactly 6, the gift basket step, so
		/// any set feature flag stops it.
		/// </summary>
		void Update()
		{
			if (TutorialState == 6)
			{
				currentTime += Time.deltaTime;
				giftBasket.rectTransform.localScale = (1.0f + 0.05f * Mathf.Sin(currentTime)) * Vector3.one;
			}

			// Wobbles the portrait while it is visible. It stays upright for the first 0.6 s of
			// each 1.2 s cycle and tilts 6 degrees for the second. Example: at 0.7 s it tilts; at
			// 1.3 s iconTime wraps to 0.1 and it straightens.
			if (tutorialCat != null && tutorialCat.gameObject.activeInHierarchy)
			{
				iconTime += Time.deltaTime;
				// A loop rather than one subtraction, so even a frame longer than 1.2 s leaves the
				// phase inside the cycle.
				while (iconTime > 1.2f)
				{
					iconTime -= 1.2f;
				}

				if (iconTime > 0.6f && !tutorialCatRotated)
				{
					tutorialCatRotated = true;
					tutorialCat.rectTransform.localEulerAngles = new Vector3(0, 0, 6);
				}
				else if (iconTime <= 0.6f && tutorialCatRotated)
				{
					tutorialCatRotated = false;
					tutorialCat.rectTransform.localEulerAngles = Vector3.zero;
				}
			}
		}

		/// <summary>
		/// Advances by passing the stored value plus one to ShowTutorial, then persists.
		/// ShowTutorial runs before the save, so the saved value already carries any 0x40 it set.
		/// </summary>
		public void Next()
		{
			ShowTutorial(TutorialState + 1);
			PlayerPrefs.SetInt("TutorialState", TutorialState);
			GameState.CurrentState.QueueSave();
		}

		/// <summary>
		/// One-shot basket handler. It hides the basket and its arrow, then runs the gacha tutorial
		/// pull. In the pull's callback it advances the step, adds 1 to UnlockedKitties and
		/// refreshes the kitty slots.
		/// </summary>
		void RollTutorial()
		{
			giftBasket.GetComponent<Button>().onClick.RemoveListener(RollTutorial);
			giftBasket.gameObject.SetActive(false);
			BasketArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().PullTutorial(() =>
			{
				Next();
				Kitties kitties = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
				kitties.UnlockedKitties.Add(1);
				kitties.UpdateKittySlots();
			});
		}

		/// <summary>
		/// One-shot kitty tab handler for step 7. It removes itself and its arrow, then advances.
		/// </summary>
		void KittyPanelTutorial()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(KittyPanelTutorial);
			Next();
		}

		/// <summary>
		/// Kitty tab handler for step 11. Instead of advancing, it points at the craft button and
		/// hands over to GiveCraftTutorial.
		/// </summary>
		void KittyPanelTutorial2()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(KittyPanelTutorial2);
			CraftButtonArrow.gameObject.SetActive(true);
			craftButton.onClick.AddListener(GiveCraftTutorial);
		}

		/// <summary>
		/// Grants 200 Kash so the player can afford the treat this step requires.
		/// </summary>
		void KittyPanelTutorial3()
		{
			KittyTabArrow.gameObject.SetActive(false);
			navButtons[0].onClick.RemoveListener(KittyPanelTutorial3);
			GiftButtonArrow.gameObject.SetActive(true);
			GameState.CurrentState.ResourceMap[Resource.KASH].Value += 200;
			// The treat chain continues through GiveTreatTutorial and ends in
			// OnConfirmTreatTutorial, which advances.
			treatButton.onClick.AddListener(GiveTreatTutorial);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Each call uses one tap from petCount. With the starting value of 5, the fifth call
		/// removes the arrow and this listener and advances; earlier calls only count.
		/// </summary>
		void PetKittyTutorial()
		{
			petCount--;
			if (petCount <= 0)
			{
				KittyArrow.gameObject.SetActive(false);
				GameState.CurrentState.transform.Find("Kitty Panel/Kitty Interaction").GetComponent<Button>().onClick.RemoveListener(PetKittyTutorial);
				Next();
			}
		}

		/// <summary>
		/// Proceeds only when a current kitty exists and its Asleep value is 0. Otherwise the
		/// listener stays attached for the next tap. On success it finishes the wake-up walkthrough
		/// through state 3.
		/// </summary>
		void WakeKittyTutorial()
		{
			if (Kitties.CurrentKitty != null && Kitties.CurrentKitty.Asleep == 0)
			{
				KittyArrow.gameObject.SetActive(false);
				GameState.CurrentState.transform.Find("Kitty Panel/Kitty Interaction").GetComponent<Button>().onClick.RemoveListener(WakeKittyTutorial);

				ShowWakeUpTutorial(3);
			}
		}

		/// <summary>
		/// One-shot talk button handler. It removes itself and its arrow, then advances.
		/// </summary>
		void TalkKittyTutorial()
		{
			TalkButtonArrow.gameObject.SetActive(false);
			talkButton.onClick.RemoveListener(TalkKittyTutorial);
			Next();
		}

		/// <summary>
		/// The crafts tab is disabled right after the tap so the player stays on the crafts panel;
		/// ShowTutorial then keeps it disabled until a later step enables it.
		/// </summary>
		void CraftsPanelTutorial()
		{
			navButtons[1].onClick.RemoveListener(CraftsPanelTutorial);
			navButtons[1].interactable = false;
			CraftsTabArrow.gameObject.SetActive(false);
			Next();
		}

		/// <summary>
		/// The same pattern as CraftsPanelTutorial, for the jobs tab.
		/// </summary>
		void JobsPanelTutorial()
		{
			navButtons[2].onClick.RemoveListener(JobsPanelTutorial);
			navButtons[2].interactable = false;
			JobsTabArrow.gameObject.SetActive(false);
			Next();
		}

		/// <summary>
		/// Locks the toggle while the first craft is produced. CraftCreatedTutorial unlocks it and
		/// advances when the crane count reaches 1.
		/// </summary>
		void CraftTutorial()
		{
			CraftPlayArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().onClick.RemoveListener(CraftTutorial);
			GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().interactable = false;
			CraftPlayArrow.gameObject.SetActive(false);
			// Subscribes through ResourceMap's += operator, so changes to the crane resource reach
			// CraftCreatedTutorial.
			GameState.CurrentState.ResourceMap[Resource.CRANE] += CraftCreatedTutorial;
		}

		/// <summary>
		/// Ignores values below 1. At 1 or more it unlocks the toggle and unsubscribes, so it acts
		/// only once, then advances.
		/// </summary>
		void CraftCreatedTutorial(double value)
		{
			if (value >= 1)
			{
				GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().interactable = true;
				GameState.CurrentState.ResourceMap[Resource.CRANE] -= CraftCreatedTutorial;

				Next();
			}
		}

		/// <summary>
		/// One-shot job toggle handler. It removes itself and the arrow, then advances.
		/// </summary>
		void JobTutorial()
		{
			JobPlayArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Job Panel/Right/Information/Toggle Button").GetComponent<Button>().onClick.RemoveListener(JobTutorial);
			Next();
		}

		/// <summary>
		/// If a crane already exists it advances at once. Otherwise it locks the craft toggle and
		/// waits for CraftFinalTutorialWait.
		/// </summary>
		void CraftFinalTutorial()
		{
			CraftsTabArrow.gameObject.SetActive(false);
			navButtons[1].onClick.RemoveListener(CraftFinalTutorial);

			if (GameState.CurrentState.ResourceMap[Resource.CRANE].Value >= 1)
			{
				Next();
			}
			else
			{
				GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().interactable = false;
				GameState.CurrentState.ResourceMap[Resource.CRANE] += CraftFinalTutorialWait;
			}
		}

		/// <summary>
		/// Unsubscribes before advancing, so later crane changes cannot call Next again, then
		/// unlocks the toggle.
		/// </summary>
		void CraftFinalTutorialWait(double value)
		{
			if (value >= 1)
			{
				GameState.CurrentState.ResourceMap[Resource.CRANE] -= CraftFinalTutorialWait;
				Next();
				GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().interactable = true;
			}
		}

		/// <summary>
		/// One-shot craft toggle handler that removes itself and the play arrow, then advances.
		/// </summary>
		void CraftPauseTutorial()
		{
			CraftPlayArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Craft Panel/Right/Information/Toggle Button").GetComponent<Button>().onClick.RemoveListener(CraftPauseTutorial);
			Next();
		}

		/// <summary>
		/// Moves the arrow to the first child of the gift list and attaches a one-shot listener
		/// there.
		/// </summary>
		void GiveCraftTutorial()
		{
			CraftButtonArrow.gameObject.SetActive(false);
			craftButton.onClick.RemoveListener(GiveCraftTutorial);
			OrigamiArrow.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Kitty Panel/Gifts Scroll Rect/Scroll View/Content").GetChild(0).GetComponent<Button>().onClick.AddListener(OpenConfirmCraftTutorial);
		}

		/// <summary>
		/// Locks the Confirm Craft popup so only Buy works: close, slider handle, plus and minus
		/// are all disabled. OnConfirmCraftTutorial undoes every one of these locks.
		/// </summary>
		void OpenConfirmCraftTutorial()
		{
			OrigamiArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Kitty Panel/Gifts Scroll Rect/Scroll View/Content").GetChild(0).GetComponent<Button>().onClick.RemoveListener(OpenConfirmCraftTutorial);
			GiveCraftArrow.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Close").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Slider Handle").GetComponent<Slider>().enabled = false;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Plus").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Minus").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Buttons/Buy").GetComponent<Button>().onClick.AddListener(OnConfirmCraftTutorial);
		}

		/// <summary>
		/// Unhooks itself, closes the gift list and advances, then restores every control that
		/// OpenConfirmCraftTutorial disabled.
		/// </summary>
		void OnConfirmCraftTutorial()
		{
			GiveCraftArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Buttons/Buy").GetComponent<Button>().onClick.RemoveListener(OnConfirmCraftTutorial);
			GameState.CurrentState.transform.Find("Kitty Panel/Gifts Scroll Rect").gameObject.SetActive(false);
			Next();
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Close").GetComponent<Button>().interactable = true;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Slider Handle").GetComponent<Slider>().enabled = true;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Plus").GetComponent<Button>().interactable = true;
			GameState.CurrentState.transform.Find("Popups/Confirm Craft/Dialog/Slider/Minus").GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// Moves the arrow to the first treat in the shop list and attaches a one-shot listener
		/// there.
		/// </summary>
		void GiveTreatTutorial()
		{
			GiftButtonArrow.gameObject.SetActive(false);
			treatButton.onClick.RemoveListener(GiveTreatTutorial);
			BreadRollArrow1.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content").GetChild(0).GetComponent<Button>().onClick.AddListener(OpenConfirmTreatTutorial);
		}

		/// <summary>
		/// Locks the treat purchase dialog so only Buy works. OnConfirmTreatTutorial restores each
		/// of these controls.
		/// </summary>
		void OpenConfirmTreatTutorial()
		{
			BreadRollArrow1.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content").GetChild(0).GetComponent<Button>().onClick.RemoveListener(OpenConfirmTreatTutorial);
			GiveTreatArrow.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Close").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().enabled = false;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Plus").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Minus").GetComponent<Button>().interactable = false;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Buttons/Buy").GetComponent<Button>().onClick.AddListener(OnConfirmTreatTutorial);
		}

		/// <summary>
		/// Unhooks itself, closes the treat shop and advances, then unlocks the purchase dialog
		/// again.
		/// </summary>
		void OnConfirmTreatTutorial()
		{
			GiveTreatArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Buttons/Buy").GetComponent<Button>().onClick.RemoveListener(OnConfirmTreatTutorial);
			GameState.CurrentState.transform.Find("Popups/Treat Shop").gameObject.SetActive(false);
			Next();
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Close").GetComponent<Button>().interactable = true;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().enabled = true;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Plus").GetComponent<Button>().interactable = true;
			GameState.CurrentState.transform.Find("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Minus").GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// Resource listener on bread rolls. It ignores values below 1; at 1 or more it removes the
		/// arrow, unsubscribes and advances.
		/// </summary>
		void BreadRollTutorial(double value)
		{
			if (value >= 1)
			{
				BreadRollArrow1.gameObject.SetActive(false);
				GameState.CurrentState.ResourceMap[Resource.BREADROLL] -= BreadRollTutorial;
				Next();
			}
		}

		/// <summary>
		/// One-shot date button handler that removes itself and its arrow, then advances.
		/// </summary>
		void DateTutorial()
		{
			DateButtonArrow.gameObject.SetActive(false);
			dateButton.onClick.RemoveListener(DateTutorial);
			Next();
		}

		/// <summary>
		/// One-shot handler on Go for date 1. It re-enables the Dates close button that step 23
		/// locked, then advances.
		/// </summary>
		void DateTutorialGo()
		{
			DateGoArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Kitty Panel/Dates/Group/Date 1/Go").GetComponent<Button>().onClick.RemoveListener(DateTutorialGo);
			GameState.CurrentState.transform.Find("Kitty Panel/Dates/Close").GetComponent<Button>().interactable = true;
			Next();
		}

		/// <summary>
		/// After the level-up tap it moves the arrow to the Level Earnings Thanks button, whose
		/// handler advances.
		/// </summary>
		void LevelUpTutorial()
		{
			LevelUpArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Kitty Panel/UI/Bottom Dialog/Level Up/Level Up").GetComponent<Button>().onClick.RemoveListener(LevelUpTutorial);
			LevelThanksArrow.gameObject.SetActive(true);
			GameState.CurrentState.transform.Find("Kitty Panel/Level Earnings/Dialog/Thanks").GetComponent<Button>().onClick.AddListener(LevelThanksTutorial);
		}

		/// <summary>
		/// One-shot Thanks handler. It removes itself and its arrow, then advances.
		/// </summary>
		void LevelThanksTutorial()
		{
			LevelThanksArrow.gameObject.SetActive(false);
			GameState.CurrentState.transform.Find("Kitty Panel/Level Earnings/Dialog/Thanks").GetComponent<Button>().onClick.RemoveListener(LevelThanksTutorial);
			Next();
		}

		/// <summary>
		/// Needs CommonInit to have run, since text and tutorialCat come from it. The portrait is
		/// chosen from the same token as the text.
		/// </summary>
		void UpdateTutorialText(string tutorialToken)
		{
			text.text = Localization.GetTextFromToken(tutorialToken);
			tutorialCat.sprite = GetTutorialCat(tutorialToken);
		}

		/// <summary>
		/// Exact-match lookup from token to portrait sprite. Any token not listed, such as the
		/// Tutorial_NaptimeUnlock tokens or FTUE_State49 and above, falls back to CatSmile.
		/// </summary>
		Sprite GetTutorialCat(string tutorialToken)
		{
			switch (tutorialToken)
			{
				case "Tutorial_State1": return CatTalk;
				case "Tutorial_State2": return CatTeeth;
				case "Tutorial_State3": return CatSmile;
				case "Tutorial_State4": return CatTeeth;
				case "Tutorial_State5": return CatSmile;
				case "Tutorial_State6": return CatTeeth;
				case "Tutorial_State7": return CatTalk;
				case "Tutorial_State10": return CatSmile;
				case "Tutorial_State13": return CatOh;
				case "Tutorial_State15": return CatTeeth;
				case "Tutorial_State18": return CatSmile;
				case "Tutorial_State20": return CatTalk;
				case "Tutorial_State23": return CatSmile;
				case "Tutorial_State25": return CatTalk;
				case "Tutorial_State26": return CatOh;
				case "Tutorial_State27": return CatSmile;
				case "Tutorial_State30": return CatTalk;
				case "Tutorial_State31": return CatSmile;
				case "Tutorial_State35": return CatTeeth;
				case "Tutorial_State37": return CatOh;
				case "Tutorial_State39": return CatSmile;
				case "Tutorial_State40": return CatTalk;
				case "Tutorial_State42": return CatTeeth;
				case "Tutorial_State44": return CatTalk;
				case "Tutorial_State48": return CatOh;
				case "Tutorial_State51": return CatTeeth;
				case "Tutorial_State53": return CatTalk;
				case "Tutorial_State55": return CatSmile;
				case "Tutorial_State57": return CatTalk;
				case "Tutorial_State59": return CatSmile;
				case "Tutorial_State60": return CatTeeth;
				case "Tutorial_KittySlots1": return CatOh;
				case "Tutorial_KittySlots2": return CatTalk;
				case "Tutorial_Naptime1": return CatSmile;
				case "Tutorial_Naptime3": return CatTalk;
				case "Tutorial_Naptime4": return CatOh;
				case "Tutorial_Naptime5": return CatSmile;
				case "Tutorial_Naptime6": return CatTalk;
				case "Tutorial_Naptime7": return CatTeeth;
				case "Tutorial_Gacha1": return CatTalk;
				case "Tutorial_Gacha2": return CatSmile;
				case "Tutorial_Gacha3": return CatTalk;
				case "Tutorial_Gacha4": return CatOh;
				case "Tutorial_Gacha5": return CatTalk;
				case "Tutorial_Gacha6": return CatSmile;
				case "Tutorial_Catsanova1": return CatOh;
				case "Tutorial_Catsanova3": return CatTalk;
				case "Tutorial_Catsanova4": return CatTeeth;
				case "Tutorial_Catsanova5": return CatSmile;
				case "Tutorial_Catsanova7": return CatTeeth;
				case "Tutorial_Store1": return CatTalk;
				case "Tutorial_Store2": return CatOh;
				case "Tutorial_Store3": return CatSmile;
				case "Tutorial_Slot1": return CatOh;
				case "Tutorial_Slot2": return CatSmile;
				case "Tutorial_Slot3": return CatTalk;
				case "Tutorial_Slot4": return CatOh;
				case "Tutorial_Slot5": return CatTeeth;
				case "Tutorial_WakeKitty1": return CatSmile;
				case "FTUE_State1": return CatOh;
				case "FTUE_State2": return CatTalk;
				case "FTUE_State3": return CatSmile;
				case "FTUE_State4": return CatTeeth;
				case "FTUE_State5": return CatSmile;
				case "FTUE_State6": return CatTalk;
				case "FTUE_State7": return CatTeeth;
				case "FTUE_State8": return CatSmile;
				case "FTUE_State9": return CatTalk;
				case "FTUE_State10": return CatSmile;
				case "FTUE_State11": return CatTeeth;
				case "FTUE_State12": return CatTalk;
				case "FTUE_State13": return CatSmile;
				case "FTUE_State14": return CatOh;
				case "FTUE_State15": return CatTalk;
				case "FTUE_State16": return CatSmile;
				case "FTUE_State17": return CatTeeth;
				case "FTUE_State18": return CatOh;
				case "FTUE_State19": return CatTalk;
				case "FTUE_State20": return CatSmile;
				case "FTUE_State21": return CatTeeth;
				case "FTUE_State22": return CatTalk;
				case "FTUE_State23": return CatSmile;
				case "FTUE_State24": return CatTeeth;
				case "FTUE_State25": return CatOh;
				case "FTUE_State26": return CatTalk;
				case "FTUE_State27": return CatSmile;
				case "FTUE_State28": return CatTeeth;
				case "FTUE_State29": return CatTalk;
				case "FTUE_State30": return CatSmile;
				case "FTUE_State31": return CatTeeth;
				case "FTUE_State32": return CatOh;
				case "FTUE_State33": return CatTalk;
				case "FTUE_State34": return CatSmile;
				case "FTUE_State35": return CatTeeth;
				case "FTUE_State36": return CatTalk;
				case "FTUE_State37": return CatSmile;
				case "FTUE_State38": return CatTeeth;
				case "FTUE_State39": return CatOh;
				case "FTUE_State40": return CatTalk;
				case "FTUE_State41": return CatSmile;
				case "FTUE_State42": return CatOh;
				case "FTUE_State43": return CatTalk;
				case "FTUE_State44": return CatSmile;
				case "FTUE_State45": return CatTeeth;
				case "FTUE_State46": return CatTalk;
				case "FTUE_State47": return CatSmile;
				case "FTUE_State48": return CatTeeth;
			}

			return CatSmile;
		}
	}
}
