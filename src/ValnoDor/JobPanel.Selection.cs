using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Selection half of the job panel: shows one job on the right, keeps it in step with the
    /// job, orders the list items, and starts or pauses the selected job.
    /// </summary>
    public partial class JobPanel
    {
        // The job whose properties the right side listens to. InitJobPrefabs sets selectedJob
        // before calling Select, so the listened job is kept apart from it.
        Job shownJob;

        /// <summary>
        /// Selecting the shown job again only refreshes it. The previous item is dimmed again, the
        /// new one highlighted; ToggleUI comes last, as it sets the shared toggle icon.
        /// </summary>
        void Select(GameObject prefab, Job job)
        {
            GameObject previousPrefab = selectedPrefab;
            Job previousJob = selectedJob;
            selectedPrefab = prefab;
            selectedJob = job;
            if (previousPrefab != null && previousPrefab != prefab)
                ToggleUI(previousPrefab, previousJob);

            if (shownJob != null)
            {
                shownJob.Countdown -= Countdown;
                shownJob.PercentComplete -= ProgressChanged;
                shownJob.Level -= LevelChanged;
                shownJob.BoostTime -= BoostChanged;
            }
            shownJob = job;

            prefab.GetComponent<Image>().color = active;
            prefab.transform.Find("Icon").GetComponent<Image>().color = active;
            jobTitle.Object.text = Localization.GetTextFromToken(job.Data.NameToken());
            jobTimeBlocks.Object.text = job.Data.TimeBlocks.ToString();
            jobAnimation1.Object.sprite = job.Sprite1;
            jobAnimation2.Object.sprite = job.Sprite2;

            // Each of these runs once at once; LevelChanged fills the rest of the right side.
            job.Countdown += Countdown;
            job.PercentComplete += ProgressChanged;
            job.Level += LevelChanged;
            job.BoostTime += BoostChanged;

            ToggleUI(prefab, job);
        }

        /// <summary>
        /// Order is one-based, as the list keeps its inactive template as child 0.
        /// </summary>
        void SetOrder(GameObject prefab, int order)
        {
            prefab.transform.SetSiblingIndex(order);
        }

        void ProgressChanged(float percent)
        {
            jobProgressFill.Object.fillAmount = percent;
        }

        /// <summary>
        /// Toggle Button: starts or pauses the selected job; a locked job stays off.
        /// </summary>
        void ToggleSelected()
        {
            if (selectedJob == null || !selectedJob.Unlocked)
                return;

            selectedJob.Toggle();
            ToggleUI(selectedPrefab, selectedJob);
        }
    }
}
