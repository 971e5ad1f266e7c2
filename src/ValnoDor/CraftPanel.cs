/*
 * Drives a crafting screen with a scroll list on the left (one button per craft, built from an
 * asset bundle) and an information area on the right for the selected craft. InitCraftPrefabs
 * builds the list and fills the per-craft arrays, which are indexed by position in
 * CraftManager.GetCrafts(). Selection, OnEnable and the boost handlers all rely on that order.
 * selectedCraft and selectedPrefab hold the current choice and are read by Update, the boost
 * methods and the pointer handlers. A boost goes through a confirmation popup and then restyles
 * the list item, and RemoveBoostUI puts the normal look back. Tutorial state decides what is
 * visible, clickable and boostable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ValnoDor
{
    public partial class CraftPanel : MonoBehaviour
    {
        /// <summary>
        /// hidden and visible swap the two cat animation frames. locked, icon and active tint list
        /// icons by craft state in ToggleUI, and background tints unselected list items.
        /// </summary>
        private Color hidden = new Color(1, 1, 1, 0);
		private Color visible = new Color(1, 1, 1, 1);
		private Color active = Color.white;
		private Color locked = new Color(1, 1, 1, 0.4f);
		private Color icon = new Color(1, 1, 1, 0.7f);
		private Color background = new Color(1, 1, 1, 0.5f);
		/// <summary>
		/// Counts down once per accepted pointer-down. After it reaches zero, the next accepted
		/// press hides the "Tap" hint, so with a start of 5 the sixth press hides it.
		/// </summary>
		private int hideCounter = 5;
		
		public GameObject CraftPrefab;
		
		private Craft selectedCraft;
		private GameObject selectedPrefab;

		/// <summary>
		/// These four arrays run parallel to the craft list: entry i belongs to
		/// CraftManager.GetCrafts()[i]. InitCraftPrefabs recreates them on every call.
		/// </summary>
		private CachedObject<Image>[] progressBars;
        private CachedObject<TMP_Text>[] progressText;
        private GameObject[] countBubble;
        private GameObject[] prefabs;
        
        private CachedObject<TMP_Text> craftTitle;
        private CachedObject<TMP_Text> craftDescription;
        
        private CachedObject<TMP_Text> craftTimeBlocks;
        private CachedObject<TMP_Text> craftTime;
        
        private CachedObject<TMP_Text> craftLevel;
        private CachedObject<TMP_Text> craftCount;
        
        private CachedObject<TMP_Text> craftNextLevel;
        
        private CachedObject<Button>       craftToggle;
        private CachedObject<Button>       craftBoost;
        private CachedObject<Image>        craftAnimation1;
        private CachedObject<Image>        craftAnimation2;
        
        private CachedObject<Image> craftProgressFill;
        private CachedObject<Image> craftToggleIcon;
        private CachedObject<Image> craftIcon;
        private CachedObject<Image> craftLevelFill;
        
        
        private GameObject craftScrollRect;
        private GameObject informationBox;
        
        private Audio gameAudio;

        private CachedObject<Button>                    boostButton;
        private CachedObject<TMP_Text>                  boostAmount;
        private CachedObject<Image>                     boostActive;

        private CachedObject<Button>   craftAnimation;
        private CachedObject<ParticleSystem> craftParticles;

        private static AssetBundle craftBundle;
		
		/// <summary>
		/// currentTime collects scaled seconds toward the next animation frame flip, and
		/// currentImage records which of the two frames is showing.
		/// </summary>
		private float currentTime = 0f;
		private bool currentImage = false;
		
		private Sprite[] iconSprites;
		public Sprite Play;
		public Sprite Pause;
		public Sprite Locked;
		public AudioSource TaiyakiAudioSource;
		public Sprite NormalBackground;
		public Sprite BoostedBackground;
		public Sprite NormalProgress;
		public Sprite BoostedProgress;
		public Sprite NormalProgressBackground;
		public Sprite BoostedProgressBackground;

		private int regenerateCounter = 0;

        void OnEnable()
        {
            // Init runs lazily, and a null craftTitle marks that the caches do not exist yet.
            // OnEnable and InitCraftPrefabs both make this check, so whichever runs first builds
            // them.
            if (craftTitle == null)
                Init();
            if (selectedCraft == null)
                EnablePanel();
            // This starts at 1, so the first craft stays visible at every tutorial stage. The rest
            // are shown only once the tutorial reaches state 64. It assumes prefabs has
            // been filled by InitCraftPrefabs and is as long as the craft list.
            for (var i = 1; i < CraftManager.GetCrafts().Count; i++)
            {
                prefabs[i].gameObject.SetActive(Tutorial.TutorialState >= 64);
            }
            // Before tutorial state 64 the list cannot be scrolled, which keeps the hidden crafts
            // out of reach.
            craftScrollRect.GetComponent<ScrollRect>().enabled = Tutorial.TutorialState >= 64;
        }
        
        void OnDisable()
        {
        	// Clears the held-press flag when the panel goes away, so a press that was still in
        	// progress does not stay recorded on the craft.
        	if (selectedCraft != null)
        	{
				selectedCraft.PointerDown = false;
			}
        }

        private void Init()
        {
        	// All paths are relative to this panel's GameObject, so renaming or moving a child in
        	// the hierarchy breaks the lookup.
        	craftTitle = new CachedObject<TMP_Text>(gameObject, "Right/Information/Title");
            craftDescription = new CachedObject<TMP_Text>(gameObject, "Right/Information/Description");
            
            craftTimeBlocks = new CachedObject<TMP_Text>(gameObject, "Right/Information/Requirements/Time Needed");
            
            craftTime = new CachedObject<TMP_Text>(gameObject, "Right/Information/Progress Bar/Countdown");
            
            craftLevel = new CachedObject<TMP_Text>(gameObject, "Right/Information/Level/Text");
            craftToggle = new CachedObject<Button>(gameObject, "Right/Information/Toggle Button");
            craftToggleIcon = new CachedObject<Image>(gameObject, "Right/Information/Toggle Button/Icon");
            craftBoost = new CachedObject<Button>(gameObject, "Right/Information/Boost Button");
            
            craftProgressFill = new CachedObject<Image>(gameObject, "Right/Information/Progress Bar/Progress Fill");
        
            craftNextLevel = new CachedObject<TMP_Text>(gameObject, "Right/Information/Next Level");
            
            craftCount = new CachedObject<TMP_Text>(gameObject, "Right/Information/Current Count/Text");
            craftIcon = new CachedObject<Image>(gameObject, "Right/Information/Current Count/Craft Icon");
            
            craftLevelFill = new CachedObject<Image>(gameObject, "Right/Information/Level/Fill");

            craftAnimation = new CachedObject<Button>(gameObject, "Right/Cat Animation");
            craftAnimation1 = new CachedObject<Image>(gameObject, "Right/Cat Animation/Frame 1");
            craftAnimation2 = new CachedObject<Image>(gameObject, "Right/Cat Animation/Frame 2");

            boostActive = new CachedObject<Image>(gameObject, "Right/Information/Boost Active");
            boostButton = new CachedObject<Button>(gameObject, "Right/Information/Boost Button");
            boostAmount = new CachedObject<TMP_Text>(gameObject, "Right/Information/Boost Active/Text");

            craftParticles = new CachedObject<ParticleSystem>(gameObject, "Right/Cat Animation/Particle System");
            
            gameAudio = GameState.CurrentState.GetComponent<Audio>();
            
            craftScrollRect = transform.Find("Left/Crafts Scroll Rect").gameObject;
            informationBox = transform.Find("Right/Information").gameObject;

            // Listeners are added here only, and Init runs only while craftTitle is null, so each
            // button gets one listener.
            craftToggle.Object.onClick.AddListener(ToggleSelected);
            craftBoost.Object.onClick.AddListener(Boost);
        }
        
        public IEnumerator InitCraftPrefabs()
        {
        	if (craftTitle == null)
        		Init();
        	// The coroutine waits for the bundle and then for the icon bank prefab. iconSprites
        	// must be filled before any list item is built, because InitPrefab indexes into it.
        	var bundleRequest = AssetBundles.AssetBundleManager.LoadAssetBundleAsync("craftbundle");
			yield return StartCoroutine(bundleRequest);

			var craftBundle = bundleRequest.AssetBundle;

			var iconsPath = "craft_icons.prefab";
			var iconRequest = craftBundle.LoadAssetAsync<GameObject>(iconsPath);
			yield return iconRequest;
			var iconsRoot = iconRequest.asset as GameObject;
			iconSprites = iconsRoot.GetComponent<SpriteBank>().GetAllSprites();

        	var scroll = transform.Find("Left").Find("Crafts Scroll Rect").GetComponent<ScrollRect>();
        	var contentTransform = scroll.content.transform;
        	// The buttons of an earlier call (before a nap) are removed, as JobPanel does.
        	for (var j = 0; j < contentTransform.childCount; j++)
        	{
        		// Only active children are destroyed and inactive ones are kept. Unity's Destroy
        		// takes effect at the end of the frame, so childCount and the indexes stay stable
        		// during this loop.
        		if (contentTransform.GetChild(j).gameObject.activeSelf)
        			Destroy(contentTransform.GetChild(j).gameObject);
        	}
        	
        	var crafts = CraftManager.GetCrafts();
        	prefabs = new GameObject[crafts.Count];
        	progressBars = new CachedObject<Image>[crafts.Count];
        	progressText = new CachedObject<TMP_Text>[crafts.Count];
        	countBubble = new GameObject[crafts.Count];
			for (var i = 0; i < crafts.Count; i++)
			{
				// The asset path is built from the upper-cased craft key, so a key "abc" loads
				// ".../ABC.prefab".
				var path = string.Format("Assets/Assets_Crafts/Prefabs/Banana Fish Prefabs/{0}.prefab", crafts[i].Data.Key.ToUpper());
				var prefabRequest = craftBundle.LoadAssetAsync<GameObject>(path);
				yield return prefabRequest;
				var prefab = prefabRequest.asset as GameObject;
				
				var craft = crafts[i];
				var prefabTransform = Instantiate(prefab).transform;
				prefabTransform.SetParent(contentTransform, false);
				// The clickable, restyled part is the first child of the instantiated root, and
				// that child, not the root, is what goes into prefabs.
				var foreground = prefabTransform.GetChild(0).gameObject;
				
				prefabTransform.gameObject.SetActive(true);
				InitPrefab(foreground, craft);

				prefabs[i] = foreground;
				progressBars[i] = new CachedObject<Image>(foreground.gameObject, "Progress Bar/Progress Fill");
				progressText[i] = new CachedObject<TMP_Text>(foreground.gameObject, "Text");
				countBubble[i] = foreground.transform.Find("Count Bubble").gameObject;
				
				// Sometimes unable to craft because out of resources.
				craft.Enabled = false;
				// On every state change of this craft the overlay is reset to the Pause sprite and
				// hidden. Then the completion sound plays if the craft is now disabled, otherwise
				// the start sound.
				craft.Changed += newState =>
					                 {
						                 SetPauseIcon(foreground, Pause);
					                 	 foreground.transform.Find("Pause").gameObject.SetActive(false);
										 // Awkward but accurate sounds
										     gameAudio.PlayOnce(!craft.Enabled
											                            ? Audio.BuiltInSounds.CraftJobCompletion
											                            : Audio.BuiltInSounds.StartProgress);
									 };
			}
			// A craft selected before this call (a nap) is shown again on its new list item.
			if (selectedCraft != null)
				EnablePanel();
		}

		/// <summary>
		/// id is one-based, so id 1 selects index 0. Ids outside the built list are ignored, and
		/// prefabs must already be filled.
		/// </summary>
		public void Select(short id)
		{
			var i = id - 1;
			if (i < 0 || i >= prefabs.Length) return;
			
			var crafts = CraftManager.GetCrafts();
			Select(prefabs[i], crafts[i]);
		}

		public void Update()
		{
			// Time accumulates only while the list is shown and the selected craft is running, or
			// nothing is selected. A BoostAmount above 1 scales it, so at x5 the frames flip about
			// five times a second.
			if (craftScrollRect.activeSelf && (selectedCraft == null || selectedCraft.Enabled))
				currentTime += Time.deltaTime * (selectedCraft == null || selectedCraft.BoostAmount <= 1 ? 1 : selectedCraft.BoostAmount);
			
			if (currentTime > 1f)
			{
				// Keeping the remainder stops the flip cadence from drifting. At most one flip
				// happens per frame, however large the jump.
				currentTime %= 1f;
				
				craftAnimation1.Object.color = !currentImage ? hidden : visible;
				craftAnimation2.Object.color = !currentImage ? visible : hidden;
				currentImage = !currentImage;
				
				// While the selected, running craft is held down, each frame flip also emits one
				// particle.
				if (selectedCraft != null && selectedCraft.Enabled && selectedCraft.PointerDown)
				{
					craftParticles.Object.Emit(1);
				}
			}
		}

		private void OnCountChanged(double count)
		{
			// Only plays while the panel is visible and the selected craft is unboosted, so
			// boosted crafts make no sound here.
			if (gameObject.activeInHierarchy && selectedCraft.BoostAmount == 1)
			{
				gameAudio.PlayOnce(Audio.BuiltInSounds.CraftJobCompletion);
			}
		}

		private void InitPrefab(GameObject prefab, Craft craft)
		{
			// The lambda captures this item and its craft, so a click selects exactly that pair.
			prefab.GetComponent<Button>().onClick.AddListener(() => Select(prefab, craft));
			ToggleUI(prefab, craft);

			// SpriteKey must contain a colon followed by an integer, and that integer indexes
			// iconSprites, so "x:3" uses iconSprites[3]. A missing bank or an out-of-range index
			// leaves the icon null.
			var parts = craft.Data.SpriteKey.Split(':');
			var index = int.Parse(parts[1]);
			Sprite sprite = null;
			if (iconSprites != null)
			{
				if (index >= 0 && index < iconSprites.Length)
					sprite = iconSprites[index];
			}
			prefab.transform.Find("Icon").GetComponent<Image>().sprite = sprite;
			// Registers the icon in the shared IdToSprite map under the craft's resource id. The
			// first craft to register a resource wins, even with a null sprite.
			if (!Utilities.IdToSprite.ContainsKey(craft.Data.Resource))
			{
				Utilities.IdToSprite.Add(craft.Data.Resource, sprite);
			}
		}

		private void SetPauseIcon(GameObject prefab, Sprite sprite)
		{
			var pauseImage = prefab.transform.Find("Pause").GetComponent<Image>();
			pauseImage.sprite = sprite;
			// The Pause sprite is drawn small (30x30) toward the upper left. Any other sprite,
			// such as Locked, is centered at 50x50.
			if (sprite == Pause)
			{
				pauseImage.GetComponent<RectTransform>().localPosition = new Vector3(-40, 30, 0);
				pauseImage.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 30);
			}
			else
			{
				pauseImage.GetComponent<RectTransform>().localPosition = Vector3.zero;
				pauseImage.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
			}
		}

		private void SelectUI(Craft craft)
		{
			craftLevel.Object.text = craft.Level.Value.ToString();
			
			// Level 60 is treated as the cap and shows "Max Level" with a full bar. Otherwise the
			// remaining XP is clamped at 0 and grouped: ExperienceToLevel 1500 with Experience 200
			// shows "1,300" and a fill of 200/1500 ≈ 0.13. The float cast avoids integer division.
			craftNextLevel.Object.text = craft.Level.Value != 60
				                             ? string.Format("Next Level: <#F37AFF><b>{0}</b></color>",
				                                 Math.Max(0, craft.ExperienceToLevel - craft.Experience.Value).ToString("n0"))
				                             : "Max Level";
			craftLevelFill.Object.fillAmount = craft.Level.Value != 60 ? (float)craft.Experience.Value / craft.ExperienceToLevel : 1f;
			
			// The boost button appears only for an unboosted craft (amount 1) and is clickable
			// only when that craft is unlocked. The active-boost panel appears only when the
			// amount is above 1.
			boostButton.Object.gameObject.SetActive(craft.BoostAmount == 1);
			boostButton.Object.interactable = craft.Unlocked;

			boostActive.Object.gameObject.SetActive(craft.BoostAmount > 1);
			boostAmount.Object.text = string.Format("x{0} Boost", selectedCraft.BoostAmount.ToString());
			
			// Refreshes the boost countdown and fill right away with the current remaining time.
			BoostChanged(selectedCraft.BoostTime.Value);
		}

		private void CraftCount(double count)
		{
			// The resource's singular or plural token is picked for this count and localized, then
			// shown after the count formatted with thousands separators.
			var suffix = Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(selectedCraft.Data.Resource).Value.SingularOrPluralToken(count));
			craftCount.Object.SetText("TOTAL ON HAND:\n<b>" + count.ToString("N0") + "</b> " + suffix);
		}

		private void Countdown(int seconds)
		{
			craftTime.Object.SetCountdownText(seconds);
		}
		
		private void ExperienceChanged(long experience)
		{
			SelectUI(selectedCraft);
		}

		private void ToggleUI(GameObject prefab, Craft craft)
		{
			prefab.transform.Find("Progress Bar").gameObject.SetActive(craft.Enabled);
			prefab.transform.Find("Progress Overlay").gameObject.SetActive(craft.Enabled);
			prefab.transform.Find("Text").gameObject.SetActive(craft.Enabled);
			// The overlay appears only for a stopped craft that has progress, has stock, or is
			// locked. A fresh, unlocked craft with nothing made shows no overlay.
			prefab.transform.Find("Pause").gameObject.SetActive(!craft.Enabled && (craft.CurrentTime != 0 || craft.Count.Value != 0 || !craft.Unlocked));
			
			SetPauseIcon(prefab, craft.Unlocked ? Pause : Locked);

			// Only unselected items are tinted here: locked icons at 0.4 alpha, stopped at 0.7,
			// running at full.
			if (selectedCraft == null || craft != selectedCraft)
			{
				prefab.GetComponent<Image>().color = background;
				prefab.transform.Find("Icon").GetComponent<Image>().color = !craft.Unlocked ? locked : !craft.Enabled ? icon : active;
			}
			
			// This shared right-side toggle icon follows whichever craft ToggleUI was called with,
			// not only the selected one.
			craftToggleIcon.Object.sprite = craft.Enabled ? Pause : Play;
		}

		public void EnablePanel()
        {
            // The selected craft's index is looked up again because prefabs may have been rebuilt.
            // If the craft is no longer in the list, the selection is dropped and the first craft
            // is chosen, which needs at least one craft.
            if (selectedCraft != null)
            {
                var index = CraftManager.GetCrafts().IndexOf(selectedCraft);
                if (index >= 0 && index < prefabs.Length)
                {
                    Select(prefabs[index], selectedCraft);
                }
                else
                {
                    selectedCraft = null;
                }
            }
        	if (selectedCraft == null && prefabs != null)
        	{
				Select(prefabs[0], CraftManager.GetCrafts()[0]);
			}

            for (var i = 0; prefabs != null && i < prefabs.Length; i++)
            {
                // List buttons stay non-interactive until the tutorial reaches state 42.
                prefabs[i].GetComponent<Button>().interactable = Tutorial.TutorialState >= 42;
            }
        }

		private void BoostChanged(float time)
		{
			// A time of 125.7 gives minutes 2 and seconds 5, shown as "02:05". With
			// TotalBoostedTime 30 and 12 seconds left, the fill is (30 - 12) / 30 = 0.6.
			var minutes = Mathf.FloorToInt(time / 60);
			var seconds = Mathf.FloorToInt(time - 60 * minutes);

			boostActive.Object.transform.Find("Progress Background/Countdown")
				.GetComponent<TMP_Text>().text = string.Format("{0}:{1}", minutes.ToString("D2"), seconds.ToString("D2"));

			boostActive.Object.transform.Find("Progress Background/Progress Fill")
				.GetComponent<Image>().fillAmount = (selectedCraft.TotalBoostedTime - time) /
				                                    selectedCraft.TotalBoostedTime;

			if (time <= 0)
			{
				boostButton.Object.gameObject.SetActive(true);
				boostActive.Object.gameObject.SetActive(false);
			}

			// The boost audio loop is only started or paused while the panel is visible: it plays
			// while time remains and pauses at zero.
			if (gameObject.activeInHierarchy)
			{
				if (time <= 0 && TaiyakiAudioSource.isPlaying)
				{
					TaiyakiAudioSource.Pause();
				}
				else if (time > 0 && !TaiyakiAudioSource.isPlaying)
				{
					TaiyakiAudioSource.Play();
				}
			}
		}

        public void Boost()
        {
            // Boosting is refused before tutorial state 64. The changes below happen only when the
            // popup invokes the callback with the chosen boost's Id and Time.
            if (Tutorial.TutorialState < 64)
                return;
            
            Utilities.Popups.ConfirmTaiyakiBoost(Utilities.Popups.BoostType.Craft, selectedPrefab.transform.Find("Icon").GetComponent<Image>().sprite, (boost) =>
            {
                boostButton.Object.gameObject.SetActive(false);
                boostActive.Object.gameObject.SetActive(true);
                
                selectedPrefab.GetComponent<Image>().sprite = BoostedBackground;
                selectedPrefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = BoostedProgressBackground;
                selectedPrefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = BoostedProgress;
                selectedPrefab.transform.Find("Text").GetComponent<TMP_Text>().color = new Color(0.6039216f, 0.007843138f, 0);
                selectedPrefab.transform.Find("Particle System").gameObject.SetActive(true);
				
                // TotalBoostedTime is set to the same duration passed to Boost, so BoostChanged's
                // fill starts at 0 and rises toward 1 as the time runs out.
                selectedCraft.Boost(boost.Id, boost.Time);
                selectedCraft.TotalBoostedTime = boost.Time;
                boostAmount.Object.text = string.Format("x{0} Boost", selectedCraft.BoostAmount.ToString());
                transform.Find("Right/Tap").gameObject.SetActive(true);
            });
        }

		/// <summary>
		/// Makes the same list-item and panel changes as Boost, but without the popup or the
		/// tutorial-state check, and with fixed values passed to Boost and a total of 30.
		/// </summary>
		public void TutorialBoost()
        {
                boostButton.Object.gameObject.SetActive(false);
                boostActive.Object.gameObject.SetActive(true);
                
                selectedPrefab.GetComponent<Image>().sprite = BoostedBackground;
                selectedPrefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = BoostedProgressBackground;
                selectedPrefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = BoostedProgress;
                selectedPrefab.transform.Find("Text").GetComponent<TMP_Text>().color = new Color(0.6039216f, 0.007843138f, 0);
                selectedPrefab.transform.Find("Particle System").gameObject.SetActive(true);
				
                selectedCraft.Boost(5, 30);
                selectedCraft.TotalBoostedTime = 30;
                boostAmount.Object.text = string.Format("x{0} Boost", selectedCraft.BoostAmount.ToString());
                transform.Find("Right/Tap").gameObject.SetActive(true);
        }
        
        public void RemoveBoostUI(Craft craft)
        {
        	// Puts the craft's list item back to the normal background, progress sprites, white
        	// text and no particles. The Tap hint is hidden only if this craft is the selected
        	// one, and a save is queued.
        	var index = CraftManager.GetCrafts().IndexOf(craft);
        	var prefab = prefabs[index];
        	prefab.GetComponent<Image>().sprite = NormalBackground;
            prefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = NormalProgressBackground;
            prefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = NormalProgress;
            prefab.transform.Find("Text").GetComponent<TMP_Text>().color = Color.white;
            prefab.transform.Find("Particle System").gameObject.SetActive(false);

			if (craft == selectedCraft)
			{
				transform.Find("Right/Tap").gameObject.SetActive(false);
			}
			GameState.CurrentState.QueueSave();
        }

		public void ClickCraft()
		{
			// A manual tap counts only while the selected craft is running and boosted. Adding 1
			// to currentTime makes the next Update flip the animation frame.
			if (selectedCraft != null && selectedCraft.Enabled && selectedCraft.BoostTime.Value > 0)
			{
				selectedCraft.PerformUpdate(4.5f, 1, false);
				craftParticles.Object.Emit(1);
				GameState.CurrentState.QueueSave();
				currentTime += 1;
			}
		}

		public void OnCraftPointerDown()
		{
			// A press does nothing without a selection or with no boost time left.
			if (selectedCraft == null || selectedCraft.BoostTime.Value <= 0) return;
			
			if (selectedCraft != null)
			{
				selectedCraft.PointerDown = true;
			}
			
			// Each accepted press uses one unit of hideCounter before the hint can be hidden.
			if (hideCounter > 0)
				hideCounter--;
			else
				transform.Find("Right/Tap").gameObject.SetActive(false);
		}
		
		public void OnCraftPointerUp()
		{
			// Releasing clears the held flag on the selected craft and queues a save.
			if (selectedCraft != null)
			{
				selectedCraft.PointerDown = false;
				GameState.CurrentState.QueueSave();
			}
		}
	}
}
