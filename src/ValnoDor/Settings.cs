/*
 * Holds the player's particle, volume and language preferences as static values stored in
 * PlayerPrefs, and runs the dialog that edits them. Start loads the saved values into the sliders
 * and checkbox, hooks the music slider for live playback volume and shows a build label. OnOK
 * copies the controls back into the statics, loads a newly chosen locale, saves, applies the
 * volumes and closes; OnCancel restores only the music volume. It also offers a full reset, a
 * high-priority save for logged-in players, and Google Play linking or unlinking through
 * BlayFapClient.
 */
using UnityEngine;
using UnityEngine.UI;
using BlayFap;
using TMPro;
using System;
using UnityEngine.SceneManagement;
using BlayFapShared;
using System.Collections.Generic;

namespace ValnoDor
{
    public class Settings : MonoBehaviour
    {
			private Slider sfxSlider;
			private Slider musicSlider;
            private Slider voicesSlider;
			private CheckBox particleCheckbox;
			private TMP_Text buildVersion;
			private Button linkButton;
			private SwitchAccountWarning switchAccountWarning;
        /// <summary>
        /// Locale picked in the dialog; it only takes effect and is saved through OnOK.
        /// </summary>
        public static Localization.Locale NextLanguage;

        /// <summary>
        /// Missing keys fall back to particles on, sfx 0.5, music 0.1 and voices 0.5. The language
        /// key is not read here; NextLanguage starts as the current locale.
        /// </summary>
        public static void LoadState()
        {
            ParticlesDisabled = PlayerPrefs.GetInt("SettingsParticlesOff", 0) == 1;
            SfxVolume = PlayerPrefs.GetFloat("SettingsSfx", 0.5f);
            MusicVolume = PlayerPrefs.GetFloat("SettingsMusic", 0.1f);
            VoicesVolume = PlayerPrefs.GetFloat("SettingsVoices", 0.5f);

            NextLanguage = Localization.CurrentLocale;
        }

        /// <summary>
        /// The language is stored as the Locale's int value.
        /// </summary>
        public static void SaveState()
        {
            PlayerPrefs.SetInt("SettingsParticlesOff", ParticlesDisabled == false ? 0 : 1);
            PlayerPrefs.SetFloat("SettingsSfx", Settings.SfxVolume);
            PlayerPrefs.SetFloat("SettingsMusic", Settings.MusicVolume);
            PlayerPrefs.SetFloat("SettingsVoices", Settings.VoicesVolume);
            PlayerPrefs.SetInt("SettingsLanguage", (int)NextLanguage);
        }

		/// <summary>
		/// Private setters mean only LoadState and OnOK change these values.
		/// </summary>
		public static bool ParticlesDisabled { get; private set; }
        public static float MusicVolume { get; private set; }
        public static float SfxVolume { get; private set; }
        public static float VoicesVolume { get; private set; }

        void Start() {
            // Runs before the controls are filled, so they show the saved values.
            LoadState();

            sfxSlider = transform.Find("Dialog/Sfx Slider/Slider Handle").GetComponent<Slider>();
            musicSlider = transform.Find("Dialog/Music Slider/Slider Handle").GetComponent<Slider>();
            voicesSlider = transform.Find("Dialog/Voices Slider/Slider Handle").GetComponent<Slider>();
            particleCheckbox = transform.Find("Dialog/Particle Checkbox").GetComponent<CheckBox>();
            linkButton = transform.Find("Dialog/Button Grid/Link Account").GetComponent<Button>();
            switchAccountWarning = transform.Find("/Canvas/Popups/Switch Account Warning").GetComponent<SwitchAccountWarning>();

            sfxSlider.Value.Value = SfxVolume;
            musicSlider.Value.Value = MusicVolume;
            voicesSlider.Value.Value = VoicesVolume;
            particleCheckbox.Checked = !ParticlesDisabled;
            // Added after the initial assignments, so loading the saved values does not go through
            // this handler. The playback volume follows the slider at once, but MusicVolume
            // changes only in OnOK, which lets OnCancel restore it.
            musicSlider.Value += (musicVolume) => GameState.CurrentState.GetComponent<Audio>().SetMusicVolume(musicVolume);

            const string gitHash = "cdd191ac8ed643b7312ecee99067b1612da228f8";
            buildVersion = transform.Find("Dialog/Build Version").GetComponent<TMP_Text>();
            // For version "1.2" this gives "v1.2-" plus the hash's first six characters; a hash
            // shorter than six characters would leave just "v1.2".
            buildVersion.text = "v" + Application.version + (gitHash.Length < 6 ? string.Empty : "-" + gitHash.Substring(0, 6));

            linkButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-enables the save button that OnSave disables, then shows the panel.
        /// </summary>
        public void Init()
        {
            transform.Find("Dialog/Button Grid/Save Game").GetComponent<Button>().interactable = true;

            gameObject.SetActive(true);
        }

        // Scene-wired from the language choice (Locale as int); OnOK applies it.
        public void SetLanguage(int language)
        {
            NextLanguage = (Localization.Locale)language;
        }

        public void OnOK()
        {
            // The checkbox means "particles on", so its value is stored inverted.
            ParticlesDisabled = particleCheckbox.Checked == false;
            SfxVolume = sfxSlider.Value.Value;
            MusicVolume = musicSlider.Value.Value;
            VoicesVolume = voicesSlider.Value.Value;

            if (Localization.CurrentLocale != Settings.NextLanguage)
            {
                // Settings.SaveState only saves out the locale that's been selected...we need to reload
                // the current remote data in the new language
                Localization.LoadLocale(NextLanguage, null);
            }

            Settings.SaveState();
            
            // Runs after the statics are updated, so the audio picks up the new volumes.
            GameState.CurrentState.GetComponent<Audio>().SetVolume();
            GameState.CurrentState.QueueSave();
            
            gameObject.SetActive(false);
        }

        public void OnCancel()
        {
            // Only music is previewed live, so only music needs restoring; the other controls are
            // not reset here.
            GameState.CurrentState.GetComponent<Audio>().SetMusicVolume(MusicVolume);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Sends a reset analytics event when the API is ready, marks the game unloaded, deletes
        /// every PlayerPrefs key including these settings, disposes the asset manager and clears
        /// the static so it no longer refers to the disposed instance, then loads scene 0.
        /// </summary>
        public void ResetAll()
        {
            KongregateAPI kongregate = KongregateAPI.GetAPI();
            if (kongregate != null && kongregate.IsReady())
            {
                var analytics = new Dictionary<string, object>();
                analytics.Add("new_level", 1);
                analytics.Add("full_reset", true);
                kongregate.Analytics.AddEvent("player_level_ups", analytics);
            }

            GameState.CurrentState.GameLoaded.Value = false;
            PlayerPrefs.DeleteAll();
            GameState.AssetManager.Dispose();
            GameState.AssetManager = null;
            SceneManager.LoadScene(0);
        }

        public void OnSave()
        {
            // Does nothing when not logged in. The save button then stays disabled until Init runs
            // again.
            if (BlayFapClient.LoggedIn)
            {
                GameState.CurrentState.QueueHighPrioritySave();
                transform.Find("Dialog/Button Grid/Save Game").GetComponent<Button>().interactable = false;
            }
        }

        public void OnLink()
        {
            if (!BlayFapClient.LoggedIn) return;

            // Disabled while the request is in flight; each callback below re-enables it.
            linkButton.interactable = false;
            if (BlayFapClient.Instance.LinkedToGooglePlay())
            {
                UnlinkAccount();
            }
            else
            {
                LinkAccount();
            }
        }

        void UnlinkAccount()
        {
            linkButton.GetComponentInChildren<TMP_Text>().text = "Unlinking...";
            BlayFapClient.Instance.UnlinkGooglePlay((success) =>
            {
                linkButton.interactable = true;
                // Success means the account is now unlinked, so the button offers "Link"; on
                // failure it is still linked.
                linkButton.GetComponentInChildren<TMP_Text>().text = success ? "Link" : "Unlink";
            });
        }

        void LinkAccount()
        {
            linkButton.GetComponentInChildren<TMP_Text>().text = "Linking...";
            BlayFapClient.Instance.LinkGooglePlay(false,
            () =>
            {
                linkButton.interactable = true;
                linkButton.GetComponentInChildren<TMP_Text>().text = "Unlink";
            },
            (error, playerId) =>
            {
                linkButton.interactable = true;
                linkButton.GetComponentInChildren<TMP_Text>().text = "Link";
                // The Google Play account already belongs to another player, so the switch-account
                // popup opens with that player's id.
                if (error == BlayFapResponseError.BlayFapError.LinkedAccountAlreadyClaimed)
                {
                    switchAccountWarning.gameObject.SetActive(true);
                    switchAccountWarning.SetPlayerId(playerId);
                }
            });
        }
    }
}
