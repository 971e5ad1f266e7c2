// Stand-in for the outside asset-bundle library's request object (AssetBundles.AssetBundleAsync): a
// yieldable request for a bundle. Bundles come from the local disk; as a download would, the request
// takes one frame before the yielding coroutine goes on.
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
        bool waited;
        public bool MoveNext() { if (waited) return false; waited = true; return true; }
        public void Reset() { }
    }
}
