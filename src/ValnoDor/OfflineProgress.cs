/*
 * Shows a summary after a batch of simulated time has been run, whether from being away, a time
 * skip or a watched ad. CalculateProgress records kash, the summed craft counts and XP, then runs
 * GameState's time step and achievement check. It fills the dialog with the differences and picks
 * its title texts by ProgressType. Only the Offline path offers the ad button, and it keeps the
 * offline duration in adSkipAmount so that a reward can rerun CalculateProgress as an AdWatch step
 * for the same number of seconds. The text fields are looked up lazily by Init on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

namespace ValnoDor
{
    public class OfflineProgress: MonoBehaviour
	{
		/// <summary>
		/// Selects the dialog's texts. Only Offline shows the footer, the ad offer and the
		/// three-day cap.
		/// </summary>
		public enum ProgressType
		{
			Offline,
			TimeSkip,
			AdWatch
		}

		private TMP_Text kashText;
		private TMP_Text xpText;

		private TMP_Text cativitiesText;
		private TMP_Text craftsText;
		private TMP_Text datesText;
		private TMP_Text timeText;
		/// <summary>
		/// Static, and zeroed by CalculateProgress just before the time step. The dates count shown
		/// is whatever it holds after that step and the achievement check.
		/// </summary>
		public static int DatesCompleted;

		/// <summary>
		/// Set by the Offline branch. OnDisable checks it to take AdAvailable off the
		/// rewarded-video availability event and clear it.
		/// </summary>
		private bool subcribedToAd;
		/// <summary>
		/// Seconds granted again when the ad reward fires. The Offline path sets it and the other
		/// two paths zero it.
		/// </summary>
		private float adSkipAmount;

        public void CalculateProgress(float seconds, ProgressType type)
        {
			// timeText is the last field Init assigns, so a null here means Init hasn't run yet.
			if (timeText == null)
			{
				Init();
			}

			// All three starting values must be read before ProcessTimeStep; reading them
			// afterwards would always show zero gain.
			var previousKash = GameState.CurrentState.ResourceMap[Resource.KASH].Value;
			var crafts = 0.0;
			foreach (var craft in CraftManager.GetCrafts())
            {
				crafts += craft.Count.Value;
            }
			DatesCompleted = 0;
			var previousXp = (int) GameState.CurrentState.ResourceMap[Resource.XP].Value;

			GameState.CurrentState.ProcessTimeStep(seconds);
			GameState.CurrentState.transform.Find("Popups/Achievements").GetComponent<Achievements>().CheckAchievements(RequirementType.All, true);
			
			var kash = GameState.CurrentState.ResourceMap[Resource.KASH].Value - previousKash;
			var finalCrafts = 0.0;
			foreach (var craft in CraftManager.GetCrafts())
			{
				finalCrafts += craft.Count.Value;
			}
			var finalXp = (int)GameState.CurrentState.ResourceMap[Resource.XP].Value;
			
			// The (int) cast drops fractional seconds. For 200000 seconds the span is 2 days, 7
			// hours and 33 minutes, formatted as "2", "07", "33".
			var duration = new TimeSpan(0, 0, (int)seconds);

			kashText.text = $"¢ {(kash > 0 ? Utilities.ToPrefixedNumber(kash, false) : "0")}";
			// No gain is shown as "0".
			craftsText.text = finalCrafts > crafts ? (finalCrafts - crafts).ToString("N0") : "0";
			datesText.text = DatesCompleted.ToString();
			xpText.text = finalXp > previousXp ? (finalXp - previousXp).ToString() : "0";

			transform.Find("Dialog/Footer").gameObject.SetActive(type == ProgressType.Offline);
			if (type == ProgressType.Offline)
            {
				transform.Find("Dialog/Title Container/Title/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Offline_Title_Title");
				transform.Find("Dialog/Title Container/Title/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Offline_Title_Text");
				transform.Find("Dialog/Progress Container/Progress/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Offline_Progress_Text");
				// Three days or more shows the fixed maximum text instead of the exact span.
				if (duration.Days < 3)
				{
					timeText.text = 
						string.Format(Localization.GetTextFromToken("Offline_Progress_Time"), duration.Days.ToString(), duration.Hours.ToString("D2"), duration.Minutes.ToString("D2"));
				} else
                {
					timeText.text = Localization.GetTextFromToken("Offline_Progress_Max");
				}
				// Offline is the only path that enables the watch-ad button, so an ad reward
				// cannot chain into another ad offer.
				AdAvailable(true);
				subcribedToAd = true;
				adSkipAmount = seconds;
			}
			else if(type == ProgressType.AdWatch)
			{
				transform.Find("Dialog/Title Container/Title/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Adwatch_Title_Title");
				transform.Find("Dialog/Title Container/Title/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Adwatch_Title_Text");
				transform.Find("Dialog/Progress Container/Progress/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Adwatch_Progress_Text");
				timeText.text = string.Format(Localization.GetTextFromToken("Adwatch_Progress_Time"), duration.Days.ToString(), duration.Hours.ToString("D2"), duration.Minutes.ToString("D2"));
				AdAvailable(false);
				adSkipAmount = 0;
			}
			else
			{
				transform.Find("Dialog/Title Container/Title/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("TimeSkip_Title_Title");
				transform.Find("Dialog/Title Container/Title/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("TimeSkip_Title_Text");
				transform.Find("Dialog/Progress Container/Progress/Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("TimeSkip_Progress_Text");
				timeText.text = string.Format(Localization.GetTextFromToken("TimeSkip_Progress_Time"), duration.Days.ToString(), duration.Hours.ToString("D2"), duration.Minutes.ToString("D2"));
				AdAvailable(false);
				adSkipAmount = 0;
			}
			
			// Don't Display if No Progress Made
			var show = kash > 0 || finalCrafts > crafts || DatesCompleted > 0 || finalXp > previousXp || type != ProgressType.Offline;
			gameObject.SetActive(show);
			if(show)
            {
				// The sound plays only when the dialog is actually shown.
				GameState.GetAudioComponent().PlayOnce(Audio.BuiltInSounds.OfflineProgress);
            }
        }

		private void OnDisable()
		{
			if (subcribedToAd)
			{
				IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= AdAvailable;
				subcribedToAd = false;
			}
		}

		private void Init()
		{
			kashText = transform.Find("Dialog/Progress Container/Progress/Kash/Amount").GetComponent<TMP_Text>();
			xpText = transform.Find("Dialog/Progress Container/Progress/Achievements/Amount").GetComponent<TMP_Text>();
			cativitiesText = transform.Find("Dialog/Progress Container/Progress/Cativities/Amount").GetComponent<TMP_Text>();
			craftsText = transform.Find("Dialog/Progress Container/Progress/Crafts/Amount").GetComponent<TMP_Text>();
			datesText = transform.Find("Dialog/Progress Container/Progress/Dates/Amount").GetComponent<TMP_Text>();
			timeText = transform.Find("Dialog/Progress Container/Progress/Time/Text").GetComponent<TMP_Text>();

			// Listeners are removed before adding, so a repeated Init doesn't attach the hide
			// handler twice.
			transform.Find("Dialog/Buttons/Continue").GetComponent<Button>().onClick.RemoveAllListeners();
			transform.Find("Dialog/Buttons/Continue").GetComponent<Button>().onClick.AddListener(() =>
			{
				this.gameObject.SetActive(false);
			});
		}

		private void AdAvailable(bool available)
        {
			// The button is rewired each time it is enabled. RemoveAllListeners leaves one click
			// handler however often the offline dialog opens.
			var adButton = transform.Find("Dialog/Buttons/Watch Ad").GetComponent<Button>();
			if (available)
			{
				adButton.transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Offline_Watch_Ad");
				adButton.interactable = true;
				adButton.onClick.RemoveAllListeners();
				adButton.onClick.AddListener(() =>
				{
					// Disabling on click keeps a second tap from starting another ad.
					adButton.interactable = false;
					var kongregate = KongregateAPI.GetAPI();
					// The ad_start event is sent only when the Kongregate API exists and is ready.
					// It is sent whether or not an ad network is up.
					if (kongregate != null && kongregate.IsReady())
					{
						Dictionary<string, object> parameters = new Dictionary<string, object>();
						parameters.Add("ad_type", "Rewarded Video");
						parameters.Add("context_of_offer", "Offline Progress Dialog");
						parameters.Add("placement_name", "Return_Ads");
						kongregate.Analytics.AddEvent("ad_start", parameters);
					}
					// Check that an Ad Network is Available
					if (Adwatch.AdNetworkAvailable)
					{
						IronSourceEvents.ClearOnRewardedVideoAdRewardedEvent();
						// The handler reads the adSkipAmount field when the reward fires, not when
						// the handler is added.
						IronSourceEvents.onRewardedVideoAdRewardedEvent += (IronSourcePlacement placement) =>
						{
							Utilities.Popups.CalculateProgress(adSkipAmount, ProgressType.AdWatch);
						};
						IronSource.Agent.showRewardedVideo("Return_Ads");
						this.gameObject.SetActive(false);
					}
					else
					{
						// With no network, the fallback popup opens and the same AdWatch progress
						// is still granted at once.
						GameState.CurrentState.transform.Find("Popups/No Ad Available").gameObject.SetActive(true);
						Utilities.Popups.CalculateProgress(adSkipAmount, ProgressType.AdWatch);
					}
				});
			}
			else
			{
				adButton.transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Offline_No_Ad");
				adButton.interactable = false;
			}
		}
	}
}
