// Stand-in for the outside asset-bundle library's request object (AssetBundles.AssetBundleAsync): a
// yieldable request for a bundle. Bundles come from the local disk, so it is done when handed out.
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleAsync : IEnumerator
    {
        public AssetBundle AssetBundle;
        public Sprite[] AllAssets;

        public AssetBundleAsync(AssetBundle bundle)
        {
            AssetBundle = bundle;
        }

        public object Current { get { return null; } }
        public bool MoveNext() { return false; }
        public void Reset() { }
    }
}
