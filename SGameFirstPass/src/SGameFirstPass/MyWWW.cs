using System;
using System.Collections;
using UnityEngine;

namespace SGameFirstPass
{
    /// <summary>
    /// Loads the one object of a bundle at a URL. On failure obj_ stays null and www_.error tells
    /// why; with retry set, the message box offers to download again.
    /// </summary>
    public class MyWWW
    {
        public WWW www_;
        public UnityEngine.Object obj_;

        private bool is_retry_clicked_;

        public IEnumerator download_obj(string _url, Type _type, bool _retry, string _message)
        {
            while (true)
            {
                obj_ = null;
                www_ = new WWW(_url);
                yield return www_;
                AssetBundle asset_bundle = www_.assetBundle;
                if (asset_bundle != null)
                {
                    var request = asset_bundle.LoadAsync("1", _type);
                    yield return request;
                    obj_ = request.asset;
                    asset_bundle.Unload(false);
                }
                if (obj_ != null || !_retry)
                {
                    yield break;
                }

                Debug.Log(string.Format("[MyWWW](download_obj) url: {0} failed: {1}", _url, www_.error));
                is_retry_clicked_ = false;
                InitSceneLoader.g_init_scene_loader.message_box_ui_.Show(_message, Messages.data["CLICK_RETRY"], on_retry_click);
                while (!is_retry_clicked_)
                {
                    yield return null;
                }
            }
        }

        private void on_retry_click()
        {
            is_retry_clicked_ = true;
        }
    }
}
