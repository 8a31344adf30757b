using System.Collections.Generic;
using System.IO;

namespace SGameFirstPass
{
    /// <summary>
    /// A downloaded bundle kept in memory until it is flushed to disk. The callers hold the lock
    /// on the download cache queue, since the writer thread flushes too.
    /// </summary>
    public class DownloadCache
    {
        private byte[] bytes_;
        private string path_;
        private string md5_;

        public DownloadCache(byte[] _bytes, string _path, string _md5)
        {
            bytes_ = _bytes;
            path_ = _path;
            md5_ = _md5;
        }

        public void flush(Dictionary<string, string> _md5s)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path_));
            File.WriteAllBytes(path_, bytes_);
            _md5s[path_] = md5_;
        }
    }
}
