using System.Collections;
using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Loads one asset of a bundle as a sprite; Sprite stays null when the asset is not a sprite.
    /// </summary>
    public class AsyncSpriteAssetRequest
    {
        private readonly AssetBundle bundle;
        private readonly string assetName;

        public Sprite Sprite { get; private set; }

        public AsyncSpriteAssetRequest(AssetBundle bundle, string assetName)
        {
            this.bundle = bundle;
            this.assetName = assetName;
        }

        public IEnumerator GetSpriteAsync()
        {
            AssetBundleRequest request = bundle.LoadAssetAsync<Sprite>(assetName);
            yield return request;
            Sprite = request.asset as Sprite;
        }
    }
}
