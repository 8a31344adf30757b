/*
 * Shows a fallback loading image and, in plus-load mode, downloads one picture per assigned
 * RawImage and then rotates through them. Show turns the fallback on; for plus load it starts one
 * download coroutine per RawImage plus MoveTexture, which polls IsDone each frame while adding
 * frame time to _requestTime. IsDone is true outside plus load, after TimeOut seconds, or once
 * every download has finished, failed ones included. After that, each entry is shown in turn for
 * TimeOut seconds, and failed or unfinished entries show the fallback instead. OnDisable disposes
 * the requests and empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TexturesUI: MonoBehaviour
{
    /// <summary>
    /// Seconds, used both as the wait limit for downloads and as how long each picture stays on
    /// screen.
    /// </summary>
    private const float TimeOut = 5;

    private List<string> textureUrls =
        new List<string>()
        {
            "https://cdn.loading.example/image/LoadingPic/1.jpg",
            "https://cdn.loading.example/image/LoadingPic/2.jpg",
            "https://cdn.loading.example/image/LoadingPic/3.jpg",
            "https://cdn.loading.example/image/LoadingPic/4.jpg",
        };

    public List<RawImage> WwwTextures = new List<RawImage>();
    public RawImage PatchTexture;

    private List<DownLoadTexture> _loadTextures = new List<DownLoadTexture>();

    private bool _isPlusload = false;

    private int _currentIdx = 0;
    private float _requestTime;

    /// <summary>
    /// 下载图片
    /// </summary>
    public class DownLoadTexture
    {
        private string _url;
        private RawImage _image;
        private RawImage _mainimage;
        private WWW _www;

        private bool _isDone;
        private bool _isError;

        public bool IsDone
        {
            get { return _isDone; }
        }

        public DownLoadTexture(string url, RawImage image, RawImage mainImage)
        {
            _url = url;
            _image = image;
            _mainimage = mainImage;
            _isDone = false;
        }

        /// <summary>
        /// The request is created only once per instance, and the done flag is set after success
        /// and failure alike, so IsDone does not keep waiting on an errored download.
        /// </summary>
        public IEnumerator StartLoad()
        {
            if (_www == null)
            {
                _www = new WWW(_url);
            }

            yield return _www;
            if (_www.error == null)
            {
                _image.texture = _www.texture;
                _isError = false;
            }
            else
            {
                _isError = true;
            }
            // The texture was assigned to the RawImage before this point, so the request is
            // released as soon as it completes.
            _www.Dispose();
            _isDone = true;
        }

        public void clear()
        {
            if (_www != null)
            {
                _www.Dispose();
            }

            _www = null;

            _image = null;
        }

        public void Show()
        {
            if (_isError || !_isDone)
            {
                // The main image is shared by all downloads and stands in for whichever one
                // failed or is still loading.
                _mainimage.gameObject.SetActive(true);
                _image.gameObject.SetActive(false);
            }
            else
            {
                _mainimage.gameObject.SetActive(false);
                _image.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            _image.gameObject.SetActive(false);
        }
    }

    public void Show(bool isPlusLoad)
    {
        _isPlusload = isPlusLoad;
        PatchTexture.gameObject.SetActive(true);
        if (isPlusLoad)
        {
            StartLoadTextures();    
        }
    }

    private void StartLoadTextures()
    {
        _requestTime = 0.0f;
        for (int i = 0; i < WwwTextures.Count; i++)
        {
            WwwTextures[i].gameObject.SetActive(false);
            // RawImages beyond the URL list reuse the first URL: with six RawImages and four URLs,
            // the last two both load the first one.
            string url = textureUrls[0];
            if (i < textureUrls.Count)
            {
                url = textureUrls[i];
            }

            var dt = new DownLoadTexture(url, WwwTextures[i], PatchTexture);
            _loadTextures.Add(dt);
            StartCoroutine(dt.StartLoad());
        }

        StartCoroutine(MoveTexture());
    }

    public bool IsDone()
    {
        if (!_isPlusload)
        {
            return true;
        }

        // The timeout ends the wait even while some downloads are still running; those entries
        // then show the fallback when their turn comes.
        if (_requestTime > TimeOut)
        {
            return true;
        }
        for (int i = 0; i < _loadTextures.Count; i++)
        {
            if (!_loadTextures[i].IsDone)
            {
                return false;
            }
        }

        return true;
    }

    void OnDisable()
    {
        for (int i = 0; i < _loadTextures.Count; i++)
        {
            _loadTextures[i].clear();
        }
        _loadTextures.Clear();
    }

    private IEnumerator MoveTexture()
    {
        while (!IsDone())
        {
            yield return null;
            // Time is added after each yielded frame, so _requestTime counts only frames actually
            // waited.
            _requestTime += Time.deltaTime;
        }
        // The fallback is hidden here, and a failed or unfinished entry reactivates it on its turn.
        PatchTexture.gameObject.SetActive(false);
        _currentIdx = 0;
        while (true)
        {

            for (int i = 0; i < _loadTextures.Count; i++)
            {
                if (i == _currentIdx)
                {
                    _loadTextures[i].Show();
                }
                else
                {
                    _loadTextures[i].Hide();
                }
            }
            yield return new WaitForSeconds(TimeOut);
            _currentIdx++;
            // Wraps round the list: with four entries, index 3 goes back to 0.
            _currentIdx = _currentIdx % _loadTextures.Count;
        }
    } 
}
