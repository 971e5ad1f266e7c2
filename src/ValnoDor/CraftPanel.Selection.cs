using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Selection half of the craft panel: shows one craft on the right, keeps the right side and
    /// the list items in step with the crafts, and starts or pauses the selected craft.
    /// </summary>
    public partial class CraftPanel
    {
		// The craft whose properties the right side listens to, and the list the item progress
		// bars were wired for; both are rewired when they change.
		private Craft shownCraft;
		private GameObject[] wiredPrefabs;

		/// <summary>
		/// Selecting the shown craft again only refreshes it. The previous item is dimmed again,
		/// the new one highlighted; ToggleUI comes last, as it sets the shared toggle icon.
		/// </summary>
		public void Select(GameObject prefab, Craft craft)
		{
			var previousPrefab = selectedPrefab;
			var previousCraft = selectedCraft;
			selectedPrefab = prefab;
			selectedCraft = craft;
			if (previousPrefab != null && previousPrefab != prefab)
				ToggleUI(previousPrefab, previousCraft);

			// Each list item shows the progress and seconds left of its own craft.
			if (wiredPrefabs != prefabs)
			{
				wiredPrefabs = prefabs;
				var crafts = CraftManager.GetCrafts();
				for (var i = 0; i < prefabs.Length; i++)
				{
					var index = i;
					crafts[i].PercentComplete += value => progressBars[index].Object.fillAmount = value;
					crafts[i].Countdown += seconds => progressText[index].Object.text = seconds.ToString();
				}
			}

			var resources = GameState.CurrentState.ResourceMap;
			if (shownCraft != null)
			{
				shownCraft.Countdown -= Countdown;
				shownCraft.PercentComplete -= ProgressChanged;
				shownCraft.Experience -= ExperienceChanged;
				shownCraft.Level -= LevelChanged;
				shownCraft.BoostTime -= BoostChanged;
				resources[shownCraft.Data.Resource] -= CraftCount;
				resources[shownCraft.Data.Resource].RemoveLateListener(OnCountChanged);
			}
			shownCraft = craft;

			prefab.GetComponent<Image>().color = active;
			prefab.transform.Find("Icon").GetComponent<Image>().color = active;
			craftTitle.Object.text = Localization.GetTextFromToken(craft.Data.NameToken());
			craftIcon.Object.sprite = prefab.transform.Find("Icon").GetComponent<Image>().sprite;
			craftTimeBlocks.Object.text = craft.Data.TimeBlocks.ToString();

			// Each of these runs once at once, which fills the right side.
			craft.Countdown += Countdown;
			craft.PercentComplete += ProgressChanged;
			craft.Experience += ExperienceChanged;
			craft.Level += LevelChanged;
			craft.BoostTime += BoostChanged;
			resources[craft.Data.Resource] += CraftCount;
			resources[craft.Data.Resource].AddLateListener(OnCountChanged);

			ToggleUI(prefab, craft);
		}

		private void ProgressChanged(float percent)
		{
			craftProgressFill.Object.fillAmount = percent;
		}

		private void LevelChanged(int level)
		{
			SelectUI(selectedCraft);
		}

		/// <summary>
		/// Toggle Button: starts or pauses the selected craft; a locked craft stays off.
		/// </summary>
		private void ToggleSelected()
		{
			if (selectedCraft == null || !selectedCraft.Unlocked)
				return;

			selectedCraft.Toggle();
			ToggleUI(selectedPrefab, selectedCraft);
		}
	}
}
