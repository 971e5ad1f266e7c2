/*
 * Plays a timed day-to-night transition and, when it finishes, performs the nap reset. Pending
 * sugar is moved into the boost totals, crafts and jobs are reset, kash and the play timers are
 * zeroed, the craft and job panels are rebuilt, and a save is queued. Init must be called first,
 * because it zeroes the timer and activates the object. Update then drives both the visual blend
 * and the one-time reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace ValnoDor
{
    public class Naptime : MonoBehaviour
    {
        /// <summary>
        /// Seconds since the last Init. It drives both the blend curve and the 5-second end of the
        /// transition.
        /// </summary>
        float currentTime = 0;

        public void Init()
        {
			currentTime = 0;
			gameObject.SetActive (true);
			GameState.GetAudioComponent ().PlayOnce (Audio.BuiltInSounds.PrestigeTransition);
        }

		Image animationImage;
		Image colorImage;

		public Color DayColor;
		public Color NightColor;

		void Start()
		{
			animationImage = gameObject.transform.Find ("Night Animation").GetComponent<Image> ();
			animationImage.material.SetFloat ("_Lerp", 0);
			colorImage = GetComponent<Image> ();
		}

        // Update is called once per frame
        void Update()
        {
            currentTime += Time.deltaTime;
			// The blend value stays at 0 for the first second, rises linearly over the next 2.5
			// seconds, then holds at 1. For example, at 2.25 s the value is (2.25 − 1) / 2.5 =
			// 0.5, and at 4 s it is min(3, 2.5) / 2.5 = 1.
			float lerpValue = System.Math.Max(0, Mathf.Min(currentTime - 1, 2.5f)) / 2.5f;
			animationImage.material.SetFloat("_Lerp", lerpValue);
			colorImage.color = Color.Lerp (DayColor, NightColor, lerpValue);

			// Deactivating the object stops later Update calls, so the reset below runs once per
			// Init even though the rest of this frame still completes.
			if (currentTime > 5) {
				gameObject.SetActive (false);

				Achievements achievementsPanel = Utilities.GetGameStateComponent<Achievements> ("Popups/Achievements");
				achievementsPanel.StoreState ();

				// The reward is read before pending sugar is zeroed. The same amount is then added
				// to both the boost and the boost-earned totals.
				double reward = GameState.CurrentState.ResourceMap [Resource.PENDING_SUGAR].Value;
				GameState.CurrentState.ResourceMap [Resource.PENDING_SUGAR].Value = 0;
				GameState.CurrentState.ResourceMap [Resource.SUGARBOOST].Value += reward;
				GameState.CurrentState.ResourceMap [Resource.BOOSTEARNED].Value += reward;
                GameState.CurrentState.ResourceMap[Resource.PRESTIGECOUNT].Value += 1;
                Utilities.Popups.DisplayNapTimeReward (reward);

				Kitties kittyPanel = GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties> ();
				kittyPanel.NapTime ();
				foreach (var craft in CraftManager.GetCrafts()) {
					craft.Reset ();
				}

				foreach (var job in JobManager.GetJobs()) {
					job.Reset ();
				}

				GameState.CurrentState.ResourceMap [Resource.KASH].Value = 0;
				GameState.CurrentState.JobTime.Value = 0;
				GameState.CurrentState.CraftTime.Value = 0;
				GameState.CurrentState.PlayTime.Value = 0;

				// The rebuilds run as coroutines on the game state object, because this object has
				// just been deactivated.
				CraftPanel craftPanel = Utilities.GetGameStateComponent <CraftPanel> ("Craft Panel");
				GameState.CurrentState.StartCoroutine (craftPanel.InitCraftPrefabs ());
				JobPanel jobPanel = Utilities.GetGameStateComponent <JobPanel> ("Job Panel");
				GameState.CurrentState.StartCoroutine (jobPanel.InitJobPrefabs ());

				Utilities.GetGameStateComponent<Button> ("Prestige Panel/Information/Interior/Start Container/Start").interactable = false;
				Utilities.GetGameStateComponent<TMP_Text> ("Prestige Panel/Information/Interior/Start Container/Start/Text").text = Localization.GetTextFromToken("Prestige_ComeBack");

				KongregateAPI kongregateAPI = KongregateAPI.GetAPI ();
				// The analytics event is sent only when the API object exists and reports ready;
				// otherwise the event is silently skipped.
				if (kongregateAPI != null && kongregateAPI.IsReady ()) {
					var eventInfo = new Dictionary<string, object> ();
					eventInfo.Add ("soft_currency_2_change", reward);
					eventInfo.Add ("soft_currency_3_change", 0);
					eventInfo.Add ("type", "naptime");
					kongregateAPI.Analytics.AddEvent ("play_prestige", eventInfo);
				}

				GameState.CurrentState.QueueSave ();
			}
        }
    }
}
