namespace SGameFirstPass
{
    /// <summary>
    /// A bundle waiting in the download queue.
    /// </summary>
    public class DownloadItem
    {
        public string url_;
        public string path_;
        public float size_in_KB_;
        public string md5_;

        public DownloadItem(string _url, string _path, float _size_in_KB, string _md5)
        {
            url_ = _url;
            path_ = _path;
            size_in_KB_ = _size_in_KB;
            md5_ = _md5;
        }
    }
}
