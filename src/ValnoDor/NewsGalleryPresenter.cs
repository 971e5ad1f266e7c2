/*
 * Builds the news window once the universe is ready. It loads the news bundle from cache, adds
 * that locale's news text to Localization, and creates one item for each entry whose date window
 * contains the current UTC time. A notification badge shows while any listed entry has an id above
 * the one stored under LastSeenNews. Opening the window stores the highest shown id, clears the
 * badge and queues a save.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

namespace ValnoDor {
	/// <summary>
	/// Displays news items
	/// </summary>
	public class NewsGalleryPresenter : MonoBehaviour {
		const string PLAYERPREFS_ID = "LastSeenNews";

		public Button Button;
		public Transform MainView;
		public Transform ItemContainer;
		public NewsItemPresenter NewsPrefab;

		private int highestVisibleNewsId;

		private GameObject notification;

		private ReactiveProperty<bool> NewNews = new ReactiveProperty<bool>();

		void Start() {

			notification = transform.Find("Notification").gameObject;
			
			MainView.gameObject.SetActive(false);
            NewNews += OnNewNews;

			// The button stays hidden until OnBundleReady has built the items.
			Button.gameObject.SetActive(false);
			Button.onClick.AddListener(OnButtonClicked);
			ItemContainer.DestroyChildren();

			GameState.UniverseReady += OnUniverseReady;
		}

		void OnNewNews(bool newNewsAvailable) {

            notification.SetActive(newNewsAvailable);
        }

		void OnDestroy() {
			GameState.UniverseReady -= OnUniverseReady;
			Button.onClick.RemoveListener(OnButtonClicked);
		}

		void OnUniverseReady(bool isReady) {
			if(!isReady) {
				return;
			}

			// Unsubscribing here means the bundle loads only once, on the first ready signal.
			GameState.UniverseReady -= OnUniverseReady;

			GameState.AssetManager.GetBundle("news", OnBundleReady, AssetBundleManager.DownloadSettings.FROM_CACHE);
		}

		void OnBundleReady(AssetBundle assetBundle) {

			Localization.ParseText(assetBundle.LoadAsset<TextAsset>("News-" + Localization.AssetBundleFromLocale()).text);

			var news = assetBundle.LoadAsset<News>("News").NewsList;
			var lastHighestNewsId = PlayerPrefs.GetLong(PLAYERPREFS_ID, 0);
			var now = DateTime.UtcNow.Ticks;

			for(int i = 0; i < news.Count; i++) {
				var model = news[i];

				// StartDate and EndDate are compared with UtcNow in ticks, so an entry is shown
				// only when StartDate <= now <= EndDate.
				if(model.StartDate > now || model.EndDate < now) {
					continue;
				}

				var view = Instantiate(NewsPrefab, ItemContainer);
				view.Init(model, OnCallToAction);

				// For example, with 5 stored and a visible entry of id 7, the badge turns on, and
				// a later click stores 7.
				if (model.Id > lastHighestNewsId) {
					NewNews.Value = true;
				}

				highestVisibleNewsId = Mathf.Max(news[i].Id, highestVisibleNewsId);
			}

			GameState.AssetManager.UnloadBundle(assetBundle);

			Button.gameObject.SetActive(true);
		}

		void OnButtonClicked() {
			PlayerPrefs.SetLong(PLAYERPREFS_ID, highestVisibleNewsId);

            NewNews.Value = false;

            GameState.CurrentState.QueueSave();
			MainView.gameObject.SetActive(true);
		}

		void OnCallToAction(News.CallToAction action) {

			switch(action) {
				case News.CallToAction.CloseWindow:
					MainView.gameObject.SetActive(false);
					break;
			}
		}
	}
}
