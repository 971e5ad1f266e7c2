/*
 * Animates one gacha present. After a click, the present shrinks and then the reward and kitty
 * images grow; once every item reaches the one-second mark, the shared Claim object appears.
 * OnEnable resets the animation, so re-enabling the object replays it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
	public class GachaItem : MonoBehaviour
	{
		/// <summary>
		/// Shared by all instances and decremented once per item as its animation passes one
		/// second; Claim is shown when it reaches zero.
		/// </summary>
		public static int Items = 3;
		
		private bool lerping = false;
		private float currentTime = 0.5f;
		private Image present;
		private Image reward;
		private Image kitty;
		
		private void OnEnable()
		{
			if (present == null)
			{
				present = transform.Find("Present").GetComponent<Image>();
				reward = transform.Find("Reward").GetComponent<Image>();
				kitty = transform.Find("Kitty").GetComponent<Image>();
			}
			
			lerping = false;
			currentTime = 0f;
			transform.parent.Find("Claim").gameObject.SetActive(false);
			present.transform.localScale = Vector3.one;
			reward.transform.localScale = new Vector3(0, 0, 1);
			kitty.transform.localScale = new Vector3(0, 0, 1);
		}
		
		public void ClickPresent()
		{
			lerping = true;
			GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.GachaItem);
		}
		
		private void Update()
		{
			if (lerping)
			{
				// Fires only on the frame that crosses 1.0, for example 0.98 plus a 0.03 delta; on
				// the next frame the currentTime < 1 check fails.
				if (currentTime + Time.deltaTime >= 1f && currentTime < 1f)
				{
					transform.Find("Title").gameObject.SetActive(true);
					Items--;
					if (Items == 0)
						transform.parent.Find("Claim").gameObject.SetActive(true);
				}
				currentTime = Mathf.Min(1.5f, currentTime + Time.deltaTime);
				if (currentTime == 1.5f)
					lerping = false;
				// From 0 to 0.5 s the present shrinks with a cubic ease over doubled time; from
				// 0.5 to 1.5 s the reward and kitty grow with an elastic ease.
				if (currentTime < 0.5f)
				{
					float s = Utilities.Easing.CubicEaseInOut(currentTime * 2f, 0f, 1f, 1f);
					present.transform.localScale = new Vector3(1 - s, 1 - s, 1);
				}
				else if (currentTime <= 1.5f)
				{
					float s = Utilities.Easing.ElasticEaseOut(currentTime - 0.5f, 0f, 1f, 1f);
					present.transform.localScale = new Vector3(0, 0, 1);
					reward.transform.localScale = new Vector3(s, s, 1);
					kitty.transform.localScale = new Vector3(s, s, 1);
				}
			}
		}
	}
}
