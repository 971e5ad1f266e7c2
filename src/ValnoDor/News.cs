/*
 * Holds the list of news entries, loaded as one asset from the news bundle.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;

namespace ValnoDor {
	public class News : ScriptableObject {

		public enum CallToAction {
			None,
			CloseWindow
		}

		public List<NewsModel> NewsList;
	}
}
