/*
 * Shows a four-page instructions panel with one page active at a time, using arrow buttons to step
 * between pages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
	public class GachaInstructions : MonoBehaviour
	{
		private int page;
		
		public void ShowPage(int page = 0)
		{
			this.page = page;
			transform.Find("Page 1").gameObject.SetActive(page == 0);
			transform.Find("Page 2").gameObject.SetActive(page == 1);
			transform.Find("Page 3").gameObject.SetActive(page == 2);
			transform.Find("Page 4").gameObject.SetActive(page == 3);
			// The arrows are disabled at the ends, so Next and Prev, which add or subtract one,
			// keep page within 0 to 3.
			transform.Find("Next Arrow").GetComponent<Button>().interactable = page < 3;
			transform.Find("Previous Arrow").GetComponent<Button>().interactable = page > 0;
			
			gameObject.SetActive(true);
			// The parent is activated too, because the panel stays hidden while its parent is
			// inactive.
			transform.parent.gameObject.SetActive(true);
		}
		
		public void Next()
		{
			GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.Next);
			ShowPage(page + 1);
		}
		
		public void Prev()
		{
			GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.Next);
			ShowPage(page - 1);
		}
	}
}
