using System.Xml.Serialization;

namespace SGameFirstPass
{
    /// <summary>
    /// One bundle of a manifest; assetpath is the index of its path in the manifest's assetpaths.
    /// </summary>
    public class AssetBundleInfoItem
    {
        public int assetpath;
        public string bundleName;
        public string bundleFileMd5;
        public int sizeInKb;

        [XmlIgnore]
        public bool is_from_install_package_;
    }
}
