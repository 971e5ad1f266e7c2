// Stand-in for the outside asset-bundle download library (namespace AssetBundles: AssetBundleManager).
// Nothing is downloaded: the base address given to SetBaseUri is kept but not contacted. Bundles are
// served from a local folder, bundles/<bundle name>/ (a name may hold '/' and an extension, each maps
// to the sub-folder as named), opened with the engine's AssetBundle.LoadFromFile(folder).
// The folder is the environment variable VALNODOR_BUNDLES, else the first "bundles" folder found
// walking up from the current directory, then from AppContext.BaseDirectory.
// A bundle with no folder is handed as null, as the library does when a download fails.
// Bundles are shared and counted: UnloadBundle unloads one when its last user lets it go.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleManager : IDisposable
    {
        public enum PrioritizationStrategy { BlockingAll }
        public enum DownloadSettings { FROM_CACHE }

        class Loaded { public AssetBundle Bundle; public int Users; }

        // Loaded bundles by folder, one table for the instance and the static members.
        static readonly Dictionary<string, Loaded> loaded = new Dictionary<string, Loaded>();

        PrioritizationStrategy strategy;
        string baseUri;

        public void SetPrioritizationStrategy(PrioritizationStrategy strategy)
        {
            this.strategy = strategy;
        }

        public void SetBaseUri(string uri)
        {
            baseUri = uri;
        }

        public void Initialize(Action<bool> onComplete)
        {
            string root = Root();
            if (root == null)
            {
                Debug.LogError("AssetBundles: no bundles folder (set VALNODOR_BUNDLES); " + baseUri + " is not contacted");
            }
            else
            {
                Debug.Log("AssetBundles: serving " + baseUri + " from " + root);
            }
            if (onComplete != null) onComplete(root != null);
        }

        public void GetBundle(string bundleName, Action<AssetBundle> onComplete)
        {
            // A download calls back later, never inside the request: here on the next frame.
            AssetBundle bundle = Acquire(bundleName);
            if (onComplete != null) Host.NextFrame(() => onComplete(bundle));
        }

        public void GetBundle(string bundleName, Action<AssetBundle> onComplete, DownloadSettings settings)
        {
            // Every bundle is on disk, so cached and downloaded are the same here.
            GetBundle(bundleName, onComplete);
        }

        public AssetBundleAsync GetBundleAsync(string bundleName)
        {
            return new AssetBundleAsync(Acquire(bundleName));
        }

        public void UnloadBundle(AssetBundle bundle)
        {
            if (bundle == null) return;
            foreach (var entry in loaded)
            {
                if (entry.Value.Bundle != bundle) continue;
                if (--entry.Value.Users <= 0)
                {
                    bundle.Unload(false);
                    loaded.Remove(entry.Key);
                }
                return;
            }
        }

        /// <summary>Unloads every bundle; the manager stays usable and loads them again on demand.</summary>
        public void Dispose()
        {
            foreach (var entry in loaded.Values)
            {
                if (entry.Bundle != null) entry.Bundle.Unload(false);
            }
            loaded.Clear();
        }

        public static AssetBundleAsync LoadAssetBundleAsync(string bundleName)
        {
            return new AssetBundleAsync(Acquire(bundleName));
        }

        /// <summary>Loads the bundle; for a Sprite asset AllAssets holds the sprite and its sub-assets.</summary>
        public static AssetBundleAsync LoadAssetAsync(string bundleName, string assetName, Type type)
        {
            var request = new AssetBundleAsync(Acquire(bundleName));
            if (request.AssetBundle != null && type == typeof(Sprite))
            {
                request.AllAssets = request.AssetBundle.LoadAssetWithSubAssets<Sprite>(assetName);
            }
            return request;
        }

        /// <summary>The bundle already loaded under this name, or null.</summary>
        public static AssetBundle GetAssetBundle(string bundleName)
        {
            Loaded entry;
            string folder = Folder(bundleName);
            return folder != null && loaded.TryGetValue(folder, out entry) ? entry.Bundle : null;
        }

        static AssetBundle Acquire(string bundleName)
        {
            string folder = Folder(bundleName);
            Loaded entry;
            if (folder != null && loaded.TryGetValue(folder, out entry))
            {
                entry.Users++;
                return entry.Bundle;
            }
            AssetBundle bundle = folder != null && Directory.Exists(folder) ? AssetBundle.LoadFromFile(folder) : null;
            if (bundle == null)
            {
                Debug.LogError("AssetBundles: no folder for bundle '" + bundleName + "' under " + (Root() ?? "(no bundles folder)"));
                return null;
            }
            loaded[folder] = new Loaded { Bundle = bundle, Users = 1 };
            return bundle;
        }

        static string Folder(string bundleName)
        {
            string root = Root();
            return root == null ? null : Path.GetFullPath(Path.Combine(root, bundleName.Replace('/', Path.DirectorySeparatorChar)));
        }

        static string Root()
        {
            string fromEnv = Environment.GetEnvironmentVariable("VALNODOR_BUNDLES");
            if (!string.IsNullOrEmpty(fromEnv)) return fromEnv;
            return FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
        }

        static string FindUp(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "bundles");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }
    }
}
