// Stand-in for the AssetBundleManager of Unity's AssetBundle demo scripts (namespace AssetBundles),
// written for this project; it is not Unity's code. There are no asset bundles here: an asset is
// loaded through Resources, at "bundle/asset" or else at "asset", and the operation is done at once.
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>An asset load that a coroutine can wait on (here it is finished from the start).</summary>
    public class AssetBundleLoadAssetOperation : IEnumerator
    {
        readonly UnityEngine.Object asset;

        internal AssetBundleLoadAssetOperation(UnityEngine.Object asset) { this.asset = asset; }

        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public bool IsDone() { return true; }

        /// <summary>The loaded asset, or null when none was found or it is not a T.</summary>
        public T GetAsset<T>() where T : UnityEngine.Object { return asset as T; }
    }

    public static class AssetBundleManager
    {
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            UnityEngine.Object asset = null;
            if (!string.IsNullOrEmpty(assetBundleName)) asset = Resources.Load(assetBundleName + "/" + assetName, type);
            if (asset == null) asset = Resources.Load(assetName, type);
            return new AssetBundleLoadAssetOperation(asset);
        }
    }
}
