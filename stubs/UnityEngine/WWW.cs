// Stand-in for the Unity engine: WWW over file:// and http(s)://, and the stand-in asset bundle
// format (a bundle file holds one asset), TextAsset and Caching.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Loads in the background; it is never done before the next frame of the player loop.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient http_ = new HttpClient();

        private readonly int start_frame_;
        private readonly CancellationTokenSource cancel_ = new CancellationTokenSource();
        private volatile bool loaded_;
        private volatile float progress_;
        private byte[] bytes_;
        private string error_;

        public WWW(string url)
        {
            start_frame_ = PlayerLoop.frameCount;
            Task.Run(() => load(url));
        }

        public bool isDone
        {
            get { return loaded_ && PlayerLoop.frameCount > start_frame_; }
        }

        public float progress
        {
            get { return isDone ? 1.0f : progress_; }
        }

        public string error
        {
            get { return isDone ? error_ : null; }
        }

        public byte[] bytes
        {
            get { return isDone && bytes_ != null ? bytes_ : new byte[0]; }
        }

        public Texture2D texture
        {
            get { return new Texture2D(); }
        }

        public AssetBundle assetBundle
        {
            get { return isDone && error_ == null && bytes_ != null ? new AssetBundle(bytes_) : null; }
        }

        public void Dispose()
        {
            cancel_.Cancel();
            bytes_ = null;
        }

        private async Task load(string url)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    bytes_ = await File.ReadAllBytesAsync(new Uri(url).LocalPath, cancel_.Token);
                }
                else
                {
                    await download(url);
                }
            }
            catch (Exception ex)
            {
                error_ = ex.Message;
            }
            loaded_ = true;
        }

        private async Task download(string url)
        {
            using (HttpResponseMessage response = await http_.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel_.Token))
            {
                if ((int)response.StatusCode >= 400)
                {
                    error_ = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                    return;
                }
                long length = response.Content.Headers.ContentLength ?? 0;
                MemoryStream received = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync(cancel_.Token))
                {
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel_.Token)) > 0)
                    {
                        received.Write(buffer, 0, read);
                        if (length > 0)
                        {
                            progress_ = (float)received.Length / length;
                        }
                    }
                }
                bytes_ = received.ToArray();
            }
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public class AssetBundleRequest
    {
        public Object asset { get; internal set; }

        public bool isDone
        {
            get { return true; }
        }
    }

    public class AssetBundle : Object
    {
        private byte[] bytes_;

        internal AssetBundle(byte[] bytes)
        {
            bytes_ = bytes;
        }

        /// <summary>
        /// The asset is a TextAsset of the whole file, or the file read by XmlSerializer of the
        /// asked type (null when it is not such a file).
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            if (type == typeof(TextAsset))
            {
                request.asset = new TextAsset { bytes = bytes_, name = name };
                return request;
            }
            try
            {
                request.asset = new XmlSerializer(type).Deserialize(new MemoryStream(bytes_)) as Object;
            }
            catch (InvalidOperationException ex)
            {
                Debug.LogError(string.Format("[AssetBundle](LoadAsync) {0} is not a {1}: {2}", name, type, ex.Message));
            }
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            bytes_ = null;
        }
    }

    /// <summary>
    /// The stand-in keeps no cache.
    /// </summary>
    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}
