/*
 * Fills one news card with three localized paragraphs, three header images with their heights, and
 * an optional call-to-action button that reports its action back to the gallery.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor {
	public class NewsItemPresenter : MonoBehaviour {

		[SerializeField] Image header1;
		[SerializeField] TMP_Text text1;
		[SerializeField] Image header2;
		[SerializeField] TMP_Text text2;
		[SerializeField] Image header3;
		[SerializeField] TMP_Text text3;
		[SerializeField] Button callToAction;
		[SerializeField] TMP_Text callToActionText;

		public void Init(NewsModel news, Action<News.CallToAction> onClick) {

			// Tokens are built from the news id, so id 12 reads News_12_Text_1 through
			// News_12_Text_3.
			text1.text = Localization.GetTextFromToken("News_{0}_Text_1", news.Id);
			text2.text = Localization.GetTextFromToken("News_{0}_Text_2", news.Id);
			text3.text = Localization.GetTextFromToken("News_{0}_Text_3", news.Id);

			header1.sprite = news.Header1;
			header2.sprite = news.Header2;
			header3.sprite = news.Header3;

			// Each header's preferred height comes from the model, which lets the layout size the
			// card.
			header1.GetComponent<LayoutElement>().preferredHeight = news.Header1Height;
			header2.GetComponent<LayoutElement>().preferredHeight = news.Header2Height;
			header3.GetComponent<LayoutElement>().preferredHeight = news.Header3Height;

			if (news.CallToAction == News.CallToAction.None) {
				callToAction.gameObject.SetActive(false);
			}
			else {
				callToAction.gameObject.SetActive(true);
				callToAction.onClick.AddListener(() => {
					onClick(news.CallToAction);
				});

				// The label token uses the enum name, so CloseWindow reads
				// CallToAction_CloseWindow.
				callToActionText.text = Localization.GetTextFromToken("CallToAction_{0}", news.CallToAction.ToString());
			}
		}
	}
}
