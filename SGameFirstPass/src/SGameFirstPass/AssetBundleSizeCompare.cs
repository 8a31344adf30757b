/*
 * Sorts manifest items smallest first by sizeInKb; equal sizes compare as 0, so sorting leaves
 * their order unfixed.
 */
using System.Collections.Generic;

namespace SGameFirstPass
{
    /// <summary>
    /// Smallest bundle first.
    /// </summary>
    public class AssetBundleSizeCompare : IComparer<AssetBundleInfoItem>
    {
        public int Compare(AssetBundleInfoItem _x, AssetBundleInfoItem _y)
        {
            return _x.sizeInKb.CompareTo(_y.sizeInKb);
        }
    }
}
