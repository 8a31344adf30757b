using System.Collections.Generic;
using UnityEngine;

namespace SGameFirstPass
{
    /// <summary>
    /// A bundle manifest (0.unity3d): each asset path is kept once, and the items refer to it.
    /// </summary>
    public class AssetBundleInfoRuntime : ScriptableObject
    {
        public List<string> assetpaths = new List<string>();
        public List<AssetBundleInfoItem> info = new List<AssetBundleInfoItem>();

        public string get_assetpath(int _assetpath)
        {
            return assetpaths[_assetpath];
        }

        /// <summary>
        /// Files the items under their asset path string, so that another manifest's item finds
        /// the same asset here.
        /// </summary>
        public Dictionary<string, AssetBundleInfoItem> to_dictionary()
        {
            var map = new Dictionary<string, AssetBundleInfoItem>();
            foreach (AssetBundleInfoItem item in info)
            {
                map[get_assetpath(item.assetpath)] = item;
            }
            return map;
        }
    }
}
