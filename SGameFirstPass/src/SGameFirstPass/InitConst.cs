using UnityEngine;

namespace SGameFirstPass
{
    /// <summary>
    /// Bundle folders: the persist dir holds what the patch downloads, the streaming dir what the
    /// install package ships.
    /// </summary>
    public static class InitConst
    {
        public const string PLATFORM_BUNDLE = "android";

        public static string BUNDLE_PERSIST_DATA_DIR
        {
            get { return string.Format("{0}/bundle", Application.persistentDataPath); }
        }

        public static string BUNDLE_PERSIST_DATA_DIR_URL
        {
            get { return "file://" + BUNDLE_PERSIST_DATA_DIR; }
        }

        public static string BUNDLE_STREAMING_DATA_DIR_URL
        {
            get { return string.Format("file://{0}/bundle", Application.streamingAssetsPath); }
        }
    }
}
