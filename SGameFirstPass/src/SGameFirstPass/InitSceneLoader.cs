/*
 * Drives the Android client's startup: it initializes the native SDK through the current Unity
 * activity, checks permission, then brings the asset bundles in the persistent data directory up
 * to the server's version before invoking the game's entry method by reflection. After permission
 * is granted, PreparePatch reads the resource version and CDN list from the activity and starts
 * StartPatch, which runs patch or no_patch as a chain of coroutines on a separate LoaderCoroutine
 * object. Each step reports failure through patch_failed, which sets is_patch_failed_, and the
 * chain stops at the next check. Patching compares version numbers, diffs the server bundle
 * manifest against the package and disk manifests, downloads changed bundles in four concurrent
 * WWW coroutines, and hands the bytes to a writer thread through a locked queue. A bundle_md5.xml
 * file maps each stored bundle path to its md5, so an interrupted update can skip files it already
 * wrote.
 */
namespace SGameFirstPass
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Versioning;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;
    using UnityEngine;

    /// <summary>
    /// A MonoBehaviour that stays alive across scene loads. StartGame publishes it as
    /// g_init_scene_loader, and the static properties below read that instance.
    /// </summary>
    public class InitSceneLoader : MonoBehaviour
    {
        public const string IS_NEED_DOWNLOAD = "is_need_download";
        /// <summary>
        /// Name of the version asset bundle, used both for the server URL and for the copies in the
        /// package and persistent directories.
        /// </summary>
        public const string VERSION_FILENAME = "version.unity3d";
        /// <summary>
        /// Name of the bundle manifest (an AssetBundleInfoRuntime) on the server, in the package
        /// and on disk.
        /// </summary>
        public const string BUNDLE_MANIFEST_FILENAME = "0.unity3d";
        public const string DISK_MD5_FILE_NAME = "bundle_md5.xml";
        /// <summary>
        /// Number of download_bundles_coroutine instances started together.
        /// download_bundles_coroutine also compares the number still running against it to decide
        /// when a slow transfer may be dropped.
        /// </summary>
        public const int DOWNLOAD_CONCURRENCY_NUM = 4;
        public const int DOWNLOAD_THREAD_NUM = 1;
        /// <summary>
        /// Static seed for download_timeout_, in seconds. Each instance copies it once, and the
        /// copy grows while downloads stall.
        /// </summary>
        public static int DOWNLOAD_BUNDLE_TIME_OUT = 12;
        /// <summary>
        /// Maximum number of caches the writer thread flushes in one pass of
        /// safe_flush_bundles_by_step.
        /// </summary>
        public const int DOWNLOAD_FLUSH_STEP = 3;
        /// <summary>
        /// Number of consecutive one-second samples in download_bundles with zero measured speed.
        /// download_bundles_coroutine treats two or more as a stall.
        /// </summary>
        private int timeout_count_;
        /// <summary>
        /// Number of consecutive one-second samples whose speed was above zero but below
        /// slow_download_threshold_.
        /// </summary>
        private int slow_count_;
        /// <summary>
        /// Event names passed to logReport at the start and end of a patch, for the second-pack
        /// pass, and for the permission outcomes.
        /// </summary>
        private readonly string DOWNLOAD_START = "EMA_OoO_DOWNLOAD_START";
        private readonly string DOWNLOAD_FINISHED = "EMA_OoO_DOWNLOAD_FINISHED";
        private readonly string DOWNLOAD_START_PACK2 = "EMA_OoO_DOWNLOADpack2_START";
        private readonly string DOWNLOAD_FINISHED_PACK2 = "EMA_OoO_DOWNLOADpack2_FINISHED";
        private readonly string EMA_SDK_AUTH_PROVE = "EMA_SDK_AUTH_PROVE";
        private readonly string EMA_SDK_AUTH_REJECT = "EMA_SDK_AUTH_REJECT";
        private readonly string EMA_SDK_AUTH_NOTNOTICE = "EMA_SDK_AUTH_NOTNOTICE";

        /// <summary>
        /// Passed to the native init call as 1 or 0 by CallInitSdk, and exposed through
        /// g_is_sdklog_test.
        /// </summary>
        public bool is_sdklog_test_;
        public PatchUI patch_ui_;
        public MessageBoxUI message_box_ui_;
        public GameObject permission_logo;

        public TexturesUI textures_ui;
        /// <summary>
        /// Set by the message box callback and polled by confirm_wifi_download_coroutine until the
        /// user confirms.
        /// </summary>
        private bool is_confirm_download_;

        /// <summary>
        /// Assigned in StartGame. The static properties dereference it, so they need StartGame to
        /// have run first.
        /// </summary>
        public static InitSceneLoader g_init_scene_loader;

        /// <summary>
        /// The bundle manifest the game uses after patching. Depending on the path taken, it is the
        /// disk manifest, the package manifest or the one downloaded from the server. clean_up
        /// therefore leaves whichever of the local manifests it refers to undestroyed.
        /// </summary>
        public static AssetBundleInfoRuntime g_server_bundle_info;
        public static string g_engine_version;
        public static int g_bundle_version;
        /// <summary>
        /// Set by patch_failed and checked after each step of patch. It is cleared only in
        /// TryConnectServer.
        /// </summary>
        private bool is_patch_failed_;
        /// <summary>
        /// Combined local version: engine number from the package, bundle number from disk when a
        /// disk copy exists.
        /// </summary>
        private Version local_version_;
        private Version server_version_;

        private AssetBundleInfoRuntime package_bundle_info_;
        private AssetBundleInfoRuntime disk_bundle_info_;

        /// <summary>
        /// Lookup tables keyed by the manifest's resolved asset path. Entries of the disk map are
        /// removed as server items are matched, so what remains afterwards lists outdated bundles.
        /// </summary>
        private Dictionary<string, AssetBundleInfoItem> package_bundle_info_map_;
        private Dictionary<string, AssetBundleInfoItem> disk_bundle_info_map_;

        /// <summary>
        /// Raw downloaded bytes of the server version and manifest bundles. patch writes them to
        /// disk only after every bundle download has finished.
        /// </summary>
        private byte[] server_version_bytes_;
        private byte[] server_bundle_info_bytes_;

        /// <summary>
        /// Sum of sizeInKb over all queued download items. It is the denominator of every progress
        /// percentage.
        /// </summary>
        private float total_KB_;
        /// <summary>
        /// Kilobytes of bundles that finished downloading and passed the md5 check. Only the main
        /// thread coroutines add to it.
        /// </summary>
        private float downloaded_KB_;
        private int downloaded_num_;

        /// <summary>
        /// Work queue shared by the download coroutines. A failed item is enqueued again, so it is
        /// retried until it succeeds.
        /// </summary>
        private Queue<DownloadItem> download_items_;
        /// <summary>
        /// Caches waiting for the writer thread. This queue is also the lock object guarding
        /// bundles_md5_dic_ and the md5 xml file between the main thread and the writer thread.
        /// </summary>
        private Queue<DownloadCache> download_cache_queue_ = new Queue<DownloadCache>();
        /// <summary>
        /// Caches produced by the download coroutines. Only main-thread coroutines touch it, so it
        /// needs no lock.
        /// </summary>
        private Queue<DownloadCache> pending_cache_queue_ = new Queue<DownloadCache>();
        private string bundleLoadUrl = string.Empty;
        private string bundleLoadVersionNum = string.Empty;
        private string bundleLoadCdnUrl = string.Empty;
        /// <summary>
        /// Index of the next CDN to use from the semicolon-separated list. InitBundleUrl advances
        /// it on every call, so each retry moves on to the next CDN.
        /// </summary>
        private int bundleLoadUrlIdx = 0;

        // for md5
        private SerializableDictionary<string, string> bundles_md5_dic_ = new SerializableDictionary<string, string>();

        /// <summary>
        /// Size of download_cache_queue_ as seen by the last writer pass. Download coroutines wait
        /// while it is 4 or more, which limits how many downloaded bundles sit in memory.
        /// </summary>
        private int download_cache_num_;
        /// <summary>
        /// Read by the writer thread's loop and by process_pending_download_cache_coroutine.
        /// Clearing it makes both of them drain their queues and stop.
        /// </summary>
        private bool is_downloading_ = false;

        //慢加速阀值，单位 KB/s
        private int slow_download_threshold_ = 40;
        /// <summary>
        /// Selects the URL layout and the extra steps for the second pack. InitBundleMode sets it,
        /// and enter_game switches MiniToPlus to PlusLoad.
        /// </summary>
        private PatchMode patchMode;

        public bool is_patch_on_;

        /// <summary>
        /// Set by mark_assembly_dll_source and passed to AssemblyLoader.init. It tells the loader
        /// whether the assembly bundle is the copy shipped in the package.
        /// </summary>
        private bool is_load_assembly_dll_from_package_ = true;

        /// <summary>
        /// Separate GameObject that hosts every coroutine of the patch flow. It is created in
        /// StartGame.
        /// </summary>
        private LoaderCoroutine _loader;

        private int download_timeout_ = DOWNLOAD_BUNDLE_TIME_OUT;

        /// <summary>
        /// Calls the activity's ClosebgView method through the Unity player class as soon as the
        /// component wakes.
        /// </summary>
        private void Awake()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("ClosebgView");
                }
            }
        }

        // Use this for initialization
        private void Start()
        {
            StartGame();
        }

        /// <summary>
        /// Sets up the reporter, the coroutine host and the global instance, keeps the object
        /// across scenes, and registers the SDK callbacks before asking the native side to
        /// initialize. The flow continues only in OnInitSuccess or OnInitFail.
        /// </summary>
        private void StartGame()
        {
            CreateReporter();
            _loader = new GameObject("LoaderCoroutine").AddComponent<LoaderCoroutine>();
            g_init_scene_loader = this;
            DontDestroyOnLoad(gameObject);

            Screen.fullScreen = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            GameObject gameEntiy = new GameObject("EmaSdkInitEntiy");
            EmaSdkInitEntiy emaSdkEntiy = gameEntiy.AddComponent<EmaSdkInitEntiy>();
            emaSdkEntiy.register_init(OnInitSuccess, OnInitFail, OnPermissionSuccess, OnPermissionFail, OnPermissionReject);

            if (patch_ui_ != null)
            {
                patch_ui_.gameObject.SetActive(true);
            }
            if (permission_logo != null)
            {
                permission_logo.SetActive(false);
            }
            // patch_ui_ is null-checked above but dereferenced here, so the scene must assign it.
            patch_ui_.init();
            CallInitSdk();
        }

        /// <summary>
        /// Public entry point for asking for permission again. It shows the permission logo and
        /// either continues to PreparePatch or triggers the native request.
        /// </summary>
        public void OnRequstePermission()
        {
            CallPermission();
        }

        /// <summary>
        /// Always selects PlusLoad. The MiniLoad and MiniToPlus branches elsewhere are reached only
        /// if patchMode is changed by other means.
        /// </summary>
        private void InitBundleMode()
        {
            patchMode = PatchMode.PlusLoad;
            Debug.Log("patchMode :" + patchMode);
        }

        static int GetFilePref()
        {
            string filePath = Path.Combine(Application.persistentDataPath, IS_NEED_DOWNLOAD);

            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, "0");
                return 0;
            }

            string content = File.ReadAllText(filePath);
            int pref = 0;
            int.TryParse(content, out pref);
            File.WriteAllText(filePath, pref.ToString());
            return pref;
        }

        /// <summary>
        /// Persists an integer as text in the is_need_download file under the persistent data path.
        /// enter_game writes 2 when the MiniToPlus pass completes.
        /// </summary>
        static void SetFilePref(int value)
        {
            string filePath = Path.Combine(Application.persistentDataPath, IS_NEED_DOWNLOAD);
            File.WriteAllText(filePath, value.ToString());
        }

        /// <summary>
        /// Builds bundleLoadUrl from the CDN list and the resource version. For PlusLoad or
        /// MiniLoad the result is cdn/patch/platform/channel/bundleVersion; for MiniToPlus the
        /// version segment is left out. Parse errors go to patch_failed, but the URL is still built
        /// from the defaults, and patch stops on is_patch_failed_.
        /// </summary>
        private void InitBundleUrl()
        {
            //渠道号plus or mini
            string channelIntroId = string.Empty;
            // MiniLoad maps to the "mini" channel folder, and the other two modes to "plus".
            switch (patchMode)
            {
                case PatchMode.MiniLoad:
                    channelIntroId = "mini";
                    break;
                case PatchMode.MiniToPlus:
                case PatchMode.PlusLoad:
                    channelIntroId = "plus";
                    break;
            }

            //bundle version
            string bundleVersion = "1";
            try
            {
                // Takes the third dot-separated field of the resource version, so "1.0.7" yields
                // "7". A string with fewer than three fields throws and is reported as
                // ERROR_VERSION.
                string[] bundleNumArry = bundleLoadVersionNum.Split('.');
                bundleVersion = bundleNumArry[2];
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString() + "  ,bundleLoadVersionNum : " + bundleLoadVersionNum);
                patch_failed(PatchErrorCode.ERROR_VERSION);
            }

            //cdn url
            string cdnUrl = string.Empty;
            try
            {
                // Cycles through the list on each call. For "a;b" successive calls use a, b, a, b:
                // once the index passes the end, it restarts at the first entry and sets the index
                // to 1 so the next call takes the second.
                string[] cdnUrls = bundleLoadCdnUrl.Split(';');
                if (bundleLoadUrlIdx < cdnUrls.Length)
                {
                    cdnUrl = cdnUrls[bundleLoadUrlIdx];
                    bundleLoadUrlIdx++;
                }
                else
                {
                    cdnUrl = cdnUrls[0];
                    bundleLoadUrlIdx = 1;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString() + "  ,bundleLoadCdnUrl : " + bundleLoadCdnUrl);
                patch_failed(PatchErrorCode.ERROR_CDN_URL);
            }

            //bundle url
            if (patchMode == PatchMode.PlusLoad || patchMode == PatchMode.MiniLoad)
                bundleLoadUrl = string.Format("{0}/patch/{1}/{2}/{3}", cdnUrl, InitConst.PLATFORM_BUNDLE, channelIntroId, bundleVersion);
            else
                bundleLoadUrl = string.Format("{0}/patch/{1}/{2}", cdnUrl, InitConst.PLATFORM_BUNDLE, channelIntroId);
            Debug.Log("bundleLoadUrl :" + bundleLoadUrl);
        }

        /// <summary>
        /// Waits one frame, reports the start events (plus the pack2 event in MiniToPlus mode),
        /// then launches the full patch or the package-only path on the loader object.
        /// </summary>
        IEnumerator StartPatch()
        {
            yield return null;
            logReport(DOWNLOAD_START, string.Empty, string.Empty, string.Empty);
            if (patchMode == PatchMode.MiniToPlus) {
                logReport(DOWNLOAD_START_PACK2, string.Empty, string.Empty, string.Empty);
            }
            
            if (is_patch_on_)
            {
                _loader.StartCoroutine(patch());
            }
            else
            {
                _loader.StartCoroutine(no_patch());
            }
        }

        /// <summary>
        /// Drops only the reference. The LoaderCoroutine GameObject itself is not destroyed here.
        /// </summary>
        void OnDestroy()
        {
            _loader = null;
        }

        public static string g_machine_code
        {
            get { return "g_machine_code"; }
        }

        /// <summary>
        /// Throws if read before StartGame has set g_init_scene_loader.
        /// </summary>
        public static bool g_is_sdklog_test
        {
            get { return g_init_scene_loader.is_sdklog_test_; }
        }

        bool check_file_md5(string _file_name, string _valid_md5)
        {
            if (!File.Exists(_file_name))
            {
                return false;
            }

            FileStream fs = new FileStream(_file_name, FileMode.Open);
            byte[] buff = new byte[4096];
            fs.Read(buff, 0, 4096);
            fs.Close();

            var md5 = new MD5CryptoServiceProvider();
            var md5Bytes = md5.ComputeHash(buff);
            var fileMd5 = new StringBuilder();
            for (var i = 0; i < md5Bytes.Length; i++)
            {
                fileMd5.Append(md5Bytes[i].ToString("x2"));
            }
            string file_md5 = fileMd5.ToString();
            if (file_md5 != _valid_md5)
            {
                Debug.LogError(string.Format("[InitSceneLoader](check_file_md5)file: {0} md5: {1}, valid_md5: {2} not match.", _file_name, file_md5, _valid_md5));
                return false;
            }

            return true;
        }

        bool check_file_size(string _file_name, int _file_size)
        {
            if (!File.Exists(_file_name))
            {
                return false;
            }

            var file_info = new FileInfo(_file_name);
            if (file_info.Length != _file_size)
            {
                Debug.LogError(string.Format("[InitSceneLoader](check_file_size)file: {0} size: {1}, valid_size: {2} not match.", _file_name, file_info.Length, _file_size));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a fixed value, so patch asks for confirmation whenever there is anything to
        /// download.
        /// </summary>
        string get_wifi_name()
        {
            return "4g";
        }

        private void on_non_wifi_download_confirm()
        {
            is_confirm_download_ = true;
        }

        /// <summary>
        /// Shows the total download size in megabytes (total_KB_ / 1024) in a message box and polls
        /// twice a second until the confirm callback sets is_confirm_download_.
        /// </summary>
        private IEnumerator confirm_wifi_download_coroutine()
        {
            string content = string.Format(Messages.data["WIFI_DOWNLOAD_TIPS"],
                    total_KB_ / 1024.0f);
            is_confirm_download_ = false;
            message_box_ui_.Show(content,
                Messages.data["CONFIRM_LABEL"],
                on_non_wifi_download_confirm);
            while (!is_confirm_download_)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Runs the update steps in order: build URL, local version, server version, compare, local
        /// manifests, then, only when the server bundle number is newer, server manifest, diff,
        /// optional confirmation and download. The version and manifest files are written only
        /// after download_bundles returns, so an interrupted update leaves the old version on disk
        /// and the next launch repeats the comparison. The md5 xml then lets already stored bundles
        /// be skipped.
        /// </summary>
        private IEnumerator patch()
        {
            // MiniToPlus clears Unity's asset bundle cache before fetching the second pack.
            switch (patchMode)
            {
                case PatchMode.MiniToPlus:
                    {
                        bool issuccess = Caching.CleanCache();
                        Debug.Log("[patch][CleanCache]  " + issuccess);
                    }
                    break;
            }
 
            
            patch_ui_.gameObject.SetActive(true);
            patch_ui_.set_process_text(Messages.data["CHECK_UPDATE"]);
            // Waits until textures_ui reports done before any network work starts.
            textures_ui.Show(patchMode == PatchMode.MiniToPlus);
            while (!textures_ui.IsDone())
            {
                yield return null;
            }
            //mini 和 plus 模式下的下载连接
            InitBundleUrl();
            // InitBundleUrl reports errors by setting the failure flag rather than by throwing, so
            // the flag is checked after it, as after every other step.
            if (is_patch_failed_)
            {
                yield break;
            }

            yield return _loader.StartCoroutine(get_local_version());
            if (is_patch_failed_)
            {
                yield break;
            }

            yield return _loader.StartCoroutine(get_server_version());
            if (is_patch_failed_)
            {
                yield break;
            }

            // A synchronous step, but it can still leave the flag set, so the check is repeated.
            bool need_update = compare_version();
            if (is_patch_failed_)
            {
                yield break;
            }

            // Loads the package and disk manifests even when no update is needed, because
            // g_server_bundle_info and mark_assembly_dll_source depend on them.
            yield return _loader.StartCoroutine(load_local_bundle_info());
            if (is_patch_failed_)
            {
                yield break;
            }

            if (need_update)
            {
                yield return _loader.StartCoroutine(download_server_bundle_info());
                if (is_patch_failed_)
                {
                    yield break;
                }
            
                // The download step itself does not set is_patch_failed_. Failed bundles are
                // retried inside download_bundles instead of ending the patch.
                yield return _loader.StartCoroutine(compute_bundles_to_download());
                string wifi_name = get_wifi_name();
                if (total_KB_ > 0.0f && wifi_name == "4g")
                {
                    yield return _loader.StartCoroutine(confirm_wifi_download_coroutine());
                }

                yield return _loader.StartCoroutine(download_bundles());

                // Writes the new version and manifest bundles into the persistent directory. From
                // the next launch on, get_local_version and load_local_bundle_info read them from
                // there.
                File.WriteAllBytes(string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR, VERSION_FILENAME), server_version_bytes_);
                File.WriteAllBytes(string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR, BUNDLE_MANIFEST_FILENAME), server_bundle_info_bytes_);
                patch_ui_.set_process_text(Messages.data["UPDATE_SUCC"]);
            }

            // Must run before clean_up, which discards package_bundle_info_map_.
            mark_assembly_dll_source();
            yield return new WaitForEndOfFrame();

            Debug.Log("[InitSceneLoader](patch) patch succ");

            // clean_up sets local_version_ to null, which is why the local version is read again
            // below and g_local_version_string reflects the patched state.
            clean_up();

            // reload local version after patch
            yield return _loader.StartCoroutine(get_local_version());

            // Started rather than awaited, so this coroutine finishes while enter_game continues
            // on the loader.
            _loader.StartCoroutine(enter_game());
        }

        /// <summary>
        /// Reads the version asset from the persistent directory (optional) and from the package
        /// (required). A missing package version fails the patch with ERROR_PACKAGE_INVALID. The
        /// engine number always comes from the package, and the bundle number from disk if present.
        /// For example, package 3.10 with disk 3.14 gives a local version of 3.14.
        /// </summary>
        private IEnumerator get_local_version()
        {
            patch_ui_.set_process_text(Messages.data["GETTING_LOCAL_VERSION"]);

            // load local version in disk first
            string disk_url = string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR_URL, VERSION_FILENAME);
            // The disk copy exists only after a completed update, so a failure here is only
            // logged.
            MyWWW disk_www = new MyWWW();
            yield return _loader.StartCoroutine(disk_www.download_obj(disk_url, typeof(Version), false, null));
            Version local_version_from_disk = disk_www.obj_ as Version;
            if (local_version_from_disk == null)
            {
                Debug.Log(string.Format("[InitSceneLoader](get_local_version) load from disk failed: {0}", disk_www.www_.error));
            }
            else
            {
                Debug.Log(string.Format("[InitSceneLoader](get_local_version) load from disk success: , engine: {0}, bundle: {1}",
                    local_version_from_disk.engine, local_version_from_disk.bundle));
            }

            // load local version in package then
            string package_url = string.Format("{0}/{1}", InitConst.BUNDLE_STREAMING_DATA_DIR_URL, VERSION_FILENAME);
            MyWWW package_www = new MyWWW();
            yield return _loader.StartCoroutine(package_www.download_obj(package_url, typeof(Version), false, null));
            Version local_version_from_package = package_www.obj_ as Version;
            if (local_version_from_package == null)
            {
                Debug.LogError(string.Format("[InitSceneLoader](get_local_version) load from package failed: {0}", package_www.www_.error));
                patch_failed(PatchErrorCode.ERROR_PACKAGE_INVALID);
                yield break;
            }
            else
            {
                Debug.Log(string.Format("[InitSceneLoader](get_local_version) load from package success: , engine: {0}, bundle: {1}",
                    local_version_from_package.engine, local_version_from_package.bundle));
            }

            // update local version
            local_version_ = ScriptableObject.CreateInstance<Version>();
            local_version_.engine = local_version_from_package.engine;
            // A disk copy means an earlier patch succeeded, so its bundle number takes precedence
            // over the package's.
            local_version_.bundle = (local_version_from_disk != null) ? local_version_from_disk.bundle : local_version_from_package.bundle;
            Debug.Log(string.Format("[InitSceneLoader](get_local_version) load from package, engine: {0}, bundle: {1}",
                    local_version_.engine, local_version_.bundle));
        }

        /// <summary>
        /// Fetches the version bundle from bundleLoadUrl, loads the asset named "1" as a Version,
        /// and keeps the raw bytes so patch can write them to disk later. Each failure, whether a
        /// network error, a null bundle or a missing asset, is reported as ERROR_NETWORK, which
        /// offers a retry with the next CDN.
        /// </summary>
        private IEnumerator get_server_version()
        {

            patch_ui_.set_process_text(Messages.data["GETTING_SERVER_VERSION"]);
            string version_url = string.Format("{0}/{1}", bundleLoadUrl, VERSION_FILENAME);

            var www = new WWW(version_url);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("[InitSceneLoader](get_server_version) www_ server version failed");
                patch_failed(PatchErrorCode.ERROR_NETWORK);
                yield break;
            }
            // Accessing assetBundle on WWW decodes the downloaded bytes into a bundle.
            AssetBundle asset_bundle = www.assetBundle;
            if (asset_bundle == null)
            {
                Debug.LogError(string.Format("[InitSceneLoader](get_server_version) assetBundle is null, url: {0}, type: {1}",
                    version_url, typeof(Version)));
                patch_failed(PatchErrorCode.ERROR_NETWORK);
                yield break;
            }

            var request = asset_bundle.LoadAsync("1", typeof(Version));
            yield return request;
            server_version_ = request.asset as Version;
            // Unload(false) frees the bundle while keeping the loaded Version asset alive.
            asset_bundle.Unload(false);
            if (server_version_ == null)
            {
                Debug.Log("[InitSceneLoader](get_server_version) get server version failed");
                patch_failed(PatchErrorCode.ERROR_NETWORK);
                yield break;
            }

            // Also publishes the server engine and bundle numbers as the process-wide versions.
            server_version_bytes_ = www.bytes;
            g_engine_version = server_version_.engine;
            g_bundle_version = server_version_.bundle;

            Debug.Log(string.Format("[InitSceneLoader](get_server_version) engine: {0}, bundle: {1}", server_version_.engine, server_version_.bundle));
        }

        /// <summary>
        /// Decides whether bundles must be downloaded. MiniToPlus always returns true, without
        /// touching the version text. Otherwise an engine mismatch is only logged, and the result
        /// is local bundle &lt; server bundle. For example, local 14 and server 15 give true, while
        /// local 15 and server 15 give false.
        /// </summary>
        private bool compare_version()
        {
            if (patchMode == PatchMode.MiniToPlus)
            {
                return true;
            }

            // set version text here
            if (server_version_.engine != local_version_.engine)
            {
                Debug.LogError(string.Format("[InitSceneLoader](compare_version)server_engine: {0} != local_engine: {1}",
                    server_version_.engine, local_version_.engine));
            }

            patch_ui_.set_version_text(string.Format("{0} V{1}.{2}",
                Messages.data["VERSION"], server_version_.engine, server_version_.bundle));
            // Only the bundle number takes part in the decision. A newer engine alone does not
            // trigger a download.
            return local_version_.bundle < server_version_.bundle;
        }

        /// <summary>
        /// Loads the package manifest (required) and the disk manifest (optional) and indexes both
        /// by asset path. g_server_bundle_info starts as the disk manifest if present, else the
        /// package one, so with no update the game uses what is already on the device.
        /// </summary>
        private IEnumerator load_local_bundle_info()
        {
            patch_ui_.set_process_text(Messages.data["GETTING_LOCAL_BUNDLE_LIST"]);

            // load package bundle info
            string package_url = string.Format("{0}/{1}", InitConst.BUNDLE_STREAMING_DATA_DIR_URL, BUNDLE_MANIFEST_FILENAME);
            MyWWW package_www = new MyWWW();
            yield return _loader.StartCoroutine(package_www.download_obj(package_url, typeof(AssetBundleInfoRuntime), false, null));
            package_bundle_info_ = package_www.obj_ as AssetBundleInfoRuntime;
            if (package_bundle_info_ == null)
            {
                Debug.LogError(string.Format("[InitSceneLoader](load_local_bundle_info) load package bundle info failed: {0}",
                    package_www.www_.error));
                patch_failed(PatchErrorCode.ERROR_PACKAGE_INVALID);
                yield break;
            }
            // If this method fails, patch stops, so package_bundle_info_map_ is never used while
            // null.
            package_bundle_info_map_ = package_bundle_info_.to_dictionary();
            Debug.Log("[InitSceneLoader](load_local_bundle_info) load package bundle info succ");

            // load disk bundle info then
            string disk_url = string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR_URL, BUNDLE_MANIFEST_FILENAME);
            MyWWW disk_www = new MyWWW();
            yield return _loader.StartCoroutine(disk_www.download_obj(disk_url, typeof(AssetBundleInfoRuntime), false, null));
            disk_bundle_info_ = disk_www.obj_ as AssetBundleInfoRuntime;
            if (disk_bundle_info_ == null)
            {
                Debug.Log(string.Format("[InitSceneLoader](load_local_bundle_info) load disk bundle info failed: {0}", disk_www.www_.error));
                // With no disk manifest, an empty disk map makes every differing server bundle
                // look absent from disk.
                g_server_bundle_info = package_bundle_info_;
                disk_bundle_info_map_ = new Dictionary<string, AssetBundleInfoItem>();
            }
            else
            {
                Debug.Log("[InitSceneLoader](load_local_bundle_info) load disk bundle info succ");
                // use older bundle info
                g_server_bundle_info = disk_bundle_info_;
                // The disk manifest wins here because it describes the bundles actually stored
                // under the persistent directory.
                disk_bundle_info_map_ = disk_bundle_info_.to_dictionary();
            }
        }

        /// <summary>
        /// Replaces g_server_bundle_info with the server manifest and keeps its raw bytes for
        /// writing to disk later. MyWWW gets a failure message here, and a null result fails the
        /// patch with ERROR_UNKNOWN.
        /// </summary>
        private IEnumerator download_server_bundle_info()
        {
            patch_ui_.set_process_text(Messages.data["GETTING_SERVER_BUNDLE_LIST"]);
            string bundle_url = string.Format("{0}/{1}", bundleLoadUrl, BUNDLE_MANIFEST_FILENAME);
            MyWWW www = new MyWWW();
            yield return _loader.StartCoroutine(www.download_obj(bundle_url, typeof(AssetBundleInfoRuntime), true,
                Messages.data["GET_SERVER_BUNDLE_LIST_FAILED"]));
            g_server_bundle_info = www.obj_ as AssetBundleInfoRuntime;
            if (g_server_bundle_info == null)
            {
                Debug.Log(string.Format("[InitSceneLoader](download_server_bundle_info) download server bundle info failed: {0}", www.www_.error));
                patch_failed(PatchErrorCode.ERROR_UNKNOWN);
                yield break;
            }
            server_bundle_info_bytes_ = www.www_.bytes;
            Debug.Log("[InitSceneLoader](download_server_bundle_info) download server bundle info succ");
        }

        /// <summary>
        /// Returns false only when the file exists and bundle_md5.xml records the same md5 the
        /// server lists for it. A missing file, a missing record or a different md5 all mean the
        /// bundle is downloaded.
        /// </summary>
        private bool is_bundle_need_download_by_disk_bundle_md5_file(string _file_path, AssetBundleInfoItem _server_item)
        {
            if (!File.Exists(_file_path))
            {
                return true;
            }

            string file_path_md5;
            if (!bundles_md5_dic_.TryGetValue(_file_path, out file_path_md5))
            {
                return true;
            }

            if (file_path_md5 != _server_item.bundleFileMd5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks the bundle path starts with the
        /// persistent directory plus a separator. For a base of /data/files/bundle, the name "../x"
        /// resolves to /data/files/x.unity3d and is rejected. The trailing separator also keeps
        /// /data/files/bundle2 from matching. An empty directory setting falls back to the root.
        /// </summary>
        private static bool is_in_persist_dir(string _file_path)
        {
            string dir = InitConst.BUNDLE_PERSIST_DATA_DIR;
            string base_dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "/" : dir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(_file_path).StartsWith(base_dir, StringComparison.Ordinal);
        }

        /// <summary>
        /// Queues one server bundle when the path is inside the persistent directory, the package
        /// copy is missing or differs, the disk manifest entry is missing or differs or the file is
        /// gone, and the md5 record also disagrees. Whatever the outcome, the bundle's entry is
        /// taken out of the disk map, so the entries left afterwards belong to bundles the server
        /// no longer lists.
        /// </summary>
        private void enqueue_one_download_item(AssetBundleInfoItem _server_item)
        {
            AssetBundleInfoItem disk_item = null;
            AssetBundleInfoItem package_item = null;
            // Keys are resolved through the server manifest's get_assetpath so they match the keys
            // the to_dictionary maps were built with.
            string assetpath = g_server_bundle_info.get_assetpath(_server_item.assetpath);
            string file_path = string.Format("{0}/{1}.unity3d", InitConst.BUNDLE_PERSIST_DATA_DIR, _server_item.bundleName);
            disk_bundle_info_map_.TryGetValue(assetpath, out disk_item);
            package_bundle_info_map_.TryGetValue(assetpath, out package_item);

            // A name that escapes the persistent directory is logged and never downloaded, but its
            // disk map entry is still removed below.
            bool is_valid_path = is_in_persist_dir(file_path);
            if (!is_valid_path)
            {
                Debug.LogError(string.Format("[InitSceneLoader](enqueue_one_download_item)invalid bundle name: {0}", _server_item.bundleName));
            }

            // not the same in package, overwrite
            if (is_valid_path && (package_item == null || _server_item.bundleFileMd5 != package_item.bundleFileMd5))
            {
                // The disk manifest can claim a bundle that was deleted or never written, so the
                // file's existence is checked as well.
                if (disk_item == null ||
                    disk_item.bundleFileMd5 != _server_item.bundleFileMd5 ||
                    !File.Exists(file_path))
                {
                    // Last check: an earlier interrupted update may already have stored this exact
                    // bundle without writing the new manifest.
                    if (is_bundle_need_download_by_disk_bundle_md5_file(file_path, _server_item))
                    {
                        total_KB_ += _server_item.sizeInKb;
                        string url = string.Format("{0}/{1}.unity3d", bundleLoadUrl, _server_item.bundleName);
                        DownloadItem item = new DownloadItem(url, file_path, _server_item.sizeInKb, _server_item.bundleFileMd5);
                        download_items_.Enqueue(item);
                    }
                }
            }

            // remove from disk bundle info
            if (disk_item != null)
            {
                // Removal from the disk map decides survival: anything still in the map afterwards
                // is deleted by safe_delete_dist_outdate_bundles.
                disk_bundle_info_map_.Remove(assetpath);
            }
        }

        /// <summary>
        /// Visits every server manifest item exactly once. Every eighth pick comes from the end of
        /// the sorted list and the others from the front. With 10 items the order is 9, 0, 1, 2, 3,
        /// 4, 5, 6, 8, 7. The download queue therefore mixes items from both ends of the order set
        /// by AssetBundleSizeCompare.
        /// </summary>
        private void enqueue_download_items()
        {
            int left_index = 0;
            int right_index = g_server_bundle_info.info.Count - 1;
            if (right_index < 0)
            {
                right_index = 0;
            }

            int check_index = 0;
            int item_index = right_index;
            while (left_index <= item_index)
            {
                AssetBundleInfoItem item = null;
                // check_index values 0, 8, 16 and so on take from the back and the rest from the
                // front. The loop ends when the two cursors cross.
                if (check_index++ % 8 != 0)
                {
                    item = g_server_bundle_info.info[left_index++];
                }
                else
                {
                    item = g_server_bundle_info.info[item_index--];
                }
                enqueue_one_download_item(item);
            }
        }

        /// <summary>
        /// Ensures the persistent directory exists, then loads bundle_md5.xml into
        /// bundles_md5_dic_. A missing or empty file is created empty, and a file that fails to
        /// parse leaves the dictionary empty. Either way, every bundle falls back to being
        /// downloaded.
        /// </summary>
        private void init_disk_bundle_md5_file()
        {
            if (!Directory.Exists(InitConst.BUNDLE_PERSIST_DATA_DIR))
            {
                Directory.CreateDirectory(InitConst.BUNDLE_PERSIST_DATA_DIR);
            }

            string md5_xml_file_path = string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR, DISK_MD5_FILE_NAME);
            if (File.Exists(md5_xml_file_path) && new FileInfo(md5_xml_file_path).Length > 0)
            {
                try
                {
                    using (FileStream fs = new FileStream(md5_xml_file_path, FileMode.Open))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(SerializableDictionary<string, string>));
                        bundles_md5_dic_ = (SerializableDictionary<string, string>)ser.Deserialize(fs);
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("[InitSceneLoader](compute_bundles_to_download)md5_file: {0} open failed...", md5_xml_file_path));
                }
            }
            else
            {
                try
                {
                    File.Create(md5_xml_file_path).Close();
                }
                catch
                {
                    Debug.LogError(string.Format("[InitSceneLoader](compute_bundles_to_download)md5_file: {0} create failed...", md5_xml_file_path));
                }
            }
        }

        /// <summary>
        /// Deletes the files of bundles left in the disk map (those no longer in the server
        /// manifest) and drops their md5 records. It writes the xml when the map is non-empty, so
        /// the records on disk stop claiming the deleted files. Paths outside the persistent
        /// directory are skipped.
        /// </summary>
        private void safe_delete_dist_outdate_bundles()
        {
            foreach (var item in disk_bundle_info_map_)
            {
                string file_path = string.Format("{0}/{1}.unity3d", InitConst.BUNDLE_PERSIST_DATA_DIR, item.Value.bundleName);
                if (!is_in_persist_dir(file_path))
                {
                    Debug.LogError(string.Format("[InitSceneLoader](safe_delete_dist_outdate_bundles)invalid bundle name: {0}", item.Value.bundleName));
                    continue;
                }
                if (File.Exists(file_path))
                {
                    File.Delete(file_path);
                    if (bundles_md5_dic_.ContainsKey(file_path))
                    {
                        bundles_md5_dic_.Remove(file_path);
                    }
                }
            }

            if (disk_bundle_info_map_.Count > 0)
            {
                safe_sync_bundle_md5_to_xml();
            }
        }

        /// <summary>
        /// Resets the totals and queue, sorts the server manifest, builds the download queue, and
        /// deletes outdated bundles. The two end-of-frame waits let the label set above appear
        /// before the synchronous work runs.
        /// </summary>
        private IEnumerator compute_bundles_to_download()
        {

            patch_ui_.set_process_text(Messages.data["COMPUTE_BUNDLES_TO_DOWNLOAD"]);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            total_KB_ = 0.0f;
            download_items_ = new Queue<DownloadItem>();
            // The sort changes g_server_bundle_info.info itself, and that order feeds
            // enqueue_download_items.
            g_server_bundle_info.info.Sort(new AssetBundleSizeCompare());

            // compute download items
            enqueue_download_items();

            // safe_delete_dist_outdate_bundles, if so, next version load will check bundle md5, re download the replaced bundle
            safe_delete_dist_outdate_bundles();

            // By this point disk_bundle_info_map_ holds only the bundles that were due for
            // deletion.
            Debug.Log(string.Format("[InitSceneLoader](compute_bundles_to_download)download bundle count: {0}, delete bundle count: {1}, disk bundle md5 count: {2}",
                download_items_.Count, disk_bundle_info_map_.Count, bundles_md5_dic_.Count));
        }

        /// <summary>
        /// One writer pass: under the lock, records the current queue length in download_cache_num_
        /// for the download coroutines' backpressure check, then flushes at most
        /// DOWNLOAD_FLUSH_STEP caches. With 5 queued, the pass stores 5 and flushes 3.
        /// </summary>
        private void safe_flush_bundles_by_step()
        {
            lock (download_cache_queue_)
            {
                int steps = download_cache_queue_.Count;
                download_cache_num_ = steps;
                if (steps > DOWNLOAD_FLUSH_STEP)
                {
                    steps = DOWNLOAD_FLUSH_STEP;
                }

                // flush receives bundles_md5_dic_. That dictionary is shared with the main thread,
                // which is why flushing happens only inside this lock.
                for (int i = 0; i < steps; i++)
                {
                    var cache = download_cache_queue_.Dequeue();
                    cache.flush(bundles_md5_dic_);
                }
            }
        }

        /// <summary>
        /// Flushes every cache still queued and empties the queue. Both the writer thread and the
        /// pending-cache coroutine call it as their final step.
        /// </summary>
        private void safe_flush_all_bundles()
        {
            lock (download_cache_queue_)
            {
                foreach (DownloadCache cache in download_cache_queue_)
                {
                    cache.flush(bundles_md5_dic_);
                }
                download_cache_queue_.Clear();
            }
        }

        /// <summary>
        /// Rewrites bundle_md5.xml from bundles_md5_dic_. The lock keeps the writer thread from
        /// changing the dictionary during serialization. FileMode.Create truncates any older,
        /// longer content, and a write error is only logged.
        /// </summary>
        private void safe_sync_bundle_md5_to_xml()
        {
            string md5_xml_file_path = string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR, DISK_MD5_FILE_NAME);
            lock (download_cache_queue_)
            {
                try
                {
                    using (FileStream fs = new FileStream(md5_xml_file_path, FileMode.Create, FileAccess.Write))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(SerializableDictionary<string, string>));
                        ser.Serialize(fs, bundles_md5_dic_);
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("[InitSceneLoader](safe_sync_bundle_md5_to_xml)write to {0} failed...", md5_xml_file_path));
                }
            }
        }

        /// <summary>
        /// Body of the writer thread. It makes a flush pass every 10 ms while is_downloading_ is
        /// set, then flushes whatever is left once download_bundles clears the flag.
        /// </summary>
        private void write_bundles_thread()
        {
            Debug.Log("[InitSceneLoader](write_bundles_thread)thread start...");
            while (is_downloading_)
            {
                safe_flush_bundles_by_step();
                Thread.Sleep(10);
            }

            safe_flush_all_bundles();
            Debug.Log("[InitSceneLoader](write_bundles_thread)thread stop...");
        }

        /// <summary>
        /// Starts the writer thread, the four download coroutines and the pending-cache coroutine,
        /// then samples progress once per second until every download coroutine has removed itself
        /// from the map. It then waits for the pending queue to drain, stops and joins the writer
        /// thread, and saves the md5 xml.
        /// </summary>
        private IEnumerator download_bundles()
        {
            is_downloading_ = true;
            patch_ui_.play_loading_music(is_downloading_);
            // DOWNLOAD_THREAD_NUM is 1, so a single writer thread does all file writes.
            Thread[] io_threads = new Thread[DOWNLOAD_THREAD_NUM];
            for (int i = 0; i < io_threads.Length; i++)
            {
                io_threads[i] = new Thread(write_bundles_thread);
                io_threads[i].Start();
            }

            int total_bundle_num = download_items_.Count;
            patch_ui_.set_total_size_in_mb(string.Format("{0} {1:0.0}M", Messages.data["TOTAL"],
                total_KB_ / 1024.0f));

            // key is coroutine index, value is downloading KB now
            Dictionary<int, float> downloading_KB_map = new Dictionary<int, float>();
            // StartCoroutine runs each coroutine up to its first yield right away, so every index
            // is already in the map when the loop below first checks its count. With an empty
            // download queue the coroutines add and remove themselves at once and the loop is
            // skipped.
            for (int i = 0; i < DOWNLOAD_CONCURRENCY_NUM; i++)
            {
                _loader.StartCoroutine(download_bundles_coroutine(i, downloading_KB_map));
            }
            _loader.StartCoroutine(process_pending_download_cache_coroutine());

            Debug.Log(string.Format("[InitSceneLoader](download_bundles){0} WWW started......, need download num: {1}", DOWNLOAD_CONCURRENCY_NUM,
                total_bundle_num));
            float last_downloaded_KB = 0.0f;
            float downloaded_KB = 0.0f;
            int count = 0;
            float last_download_percent = 0f;
            // Each download coroutine holds an entry while it runs, so the loop lasts until the
            // last coroutine exits.
            while (downloading_KB_map.Count > 0)
            {
                yield return new WaitForSeconds(1.0f);

                // check download speed
                count++;
                // Progress is measured as completed kilobytes plus the estimated bytes of the
                // transfers still in flight. A failed transfer resets its share to zero, which can
                // make this value drop.
                downloaded_KB = downloaded_KB_;
                foreach (float downloading_KB in downloading_KB_map.Values)
                {
                    downloaded_KB += downloading_KB;
                }

                // The loop waits one second per pass, so the difference is in KB/s. For example,
                // 1200 KB now after 1150 KB a second ago gives 50 KB/s. Negative values from reset
                // transfers count as 0.
                float download_speed = downloaded_KB - last_downloaded_KB;
                if (download_speed <= 0.0f)
                {
                    download_speed = 0.0f;
                }

                // A speed below the threshold halves the threshold (40, 20, 10...) and counts as a
                // slow sample. Any other speed resets the count. download_bundles_coroutine uses
                // slow_count_ to drop lagging transfers.
                if (download_speed < slow_download_threshold_ && download_speed > 0.0f)
                {
                    slow_download_threshold_ /= 2;
                    slow_count_++;
                }
                else
                {
                    slow_count_ = 0;
                }

                // Each stalled second adds one second to the per-item timeout and increments the
                // stall count. Any progress resets the count but leaves the longer timeout in
                // place.
                if (download_speed <= 0.0f)
                {
                    timeout_count_++;
                    download_timeout_ += 1;
                }
                else
                {
                    timeout_count_ = 0;
                }

                // The progress bar never moves backwards, even when a failed transfer lowers the
                // measured total.
                float download_percent = downloaded_KB / total_KB_;
                if (download_percent < last_download_percent)
                {
                    download_percent = last_download_percent;
                }
                patch_ui_.set_process(download_percent);

                // Every fifth second the md5 records of bundles written so far are saved, so an
                // interrupted update can skip them on the next launch.
                if (count % 5 == 0)
                {
                    // sync download completed bundle md5 to xml
                    safe_sync_bundle_md5_to_xml();
                }

                // Every seventh second a generation-0 collection runs and the cache queue sizes
                // are logged.
                if (count % 7 == 0)
                {
                    System.GC.Collect(0);
                    Debug.Log(string.Format("[InitSceneLoader](download_bundles)download cache count: {0}, pending cache count: {1}",
                        download_cache_num_, pending_cache_queue_.Count));
                }

                if (count % 16 == 0)
                {
                    patch_ui_.change_loading();
                }

                // When the total has dropped, the text keeps showing the previous total, so the
                // shown size does not go backwards.
                if (downloaded_KB < last_downloaded_KB)        //下载剩于速度更新
                {
                    patch_ui_.set_process_text(string.Format("{0} {1:0.0}KB/s ({2:0.0}M {3:0.0}%)", Messages.data["UPDATING"],
                        download_speed, last_downloaded_KB / 1024.0f, last_downloaded_KB * 100 / total_KB_));
                }
                else
                {
                    patch_ui_.set_process_text(string.Format("{0} {1:0.0}KB/s ({2:0.0}M {3:0.0}%)", Messages.data["UPDATING"],
                        download_speed, downloaded_KB / 1024.0f, downloaded_KB * 100 / total_KB_));
                }

                last_downloaded_KB = downloaded_KB;
                last_download_percent = download_percent;
            }

            // hand the caches of the last finished bundles to the writer threads before they stop
            while (pending_cache_queue_.Count > 0)
            {
                yield return null;
            }

            // Read before the flag is cleared. The writer thread's final flush still updates
            // download_cache_num_ afterwards, so the log below can show a different value.
            int left_cache_num = download_cache_num_;
            // Must come only after the pending queue is empty. Otherwise caches still waiting
            // there would miss the writer thread's final flush.
            is_downloading_ = false;
            patch_ui_.play_loading_music(is_downloading_);
            for (int i = 0; i < io_threads.Length; i++)
            {
                io_threads[i].Join();
            }

            // Saves the records again after the join, because the writer thread's final flush may
            // have added more.
            safe_sync_bundle_md5_to_xml();
            Debug.Log(string.Format("[InitSceneLoader](download_bundles)" +
                "when download completed, download cache left: {0}, total download num: {1}, total server num: {2}",
                download_cache_num_, bundles_md5_dic_.Count, total_bundle_num));
        }

        /// <summary>
        /// Runs each frame on the main thread. It flushes one pending cache directly under the lock
        /// and moves the rest into download_cache_queue_ for the writer thread. It runs until
        /// downloading stops and the pending queue is empty, then flushes anything left.
        /// </summary>
        private IEnumerator process_pending_download_cache_coroutine()
        {
            while (is_downloading_ || pending_cache_queue_.Count > 0)
            {
                DownloadCache process_cache = null;
                if (pending_cache_queue_.Count > 0)
                {
                    process_cache = pending_cache_queue_.Dequeue();
                }
                lock (download_cache_queue_)
                {
                    if (process_cache != null)
                    {
                        process_cache.flush(bundles_md5_dic_);
                    }

                    // The one cache already dequeued above was flushed here, so it is not passed
                    // on a second time.
                    foreach (DownloadCache cache in pending_cache_queue_)
                    {
                        download_cache_queue_.Enqueue(cache);
                    }
                }
                // Clearing outside the lock is enough because only main-thread coroutines use
                // pending_cache_queue_.
                pending_cache_queue_.Clear();

                yield return new WaitForEndOfFrame();
            }

            safe_flush_all_bundles();
        }

        /// <summary>
        /// Hashes the complete downloaded bytes into lowercase hex and compares it with the
        /// manifest md5, ignoring case. On a mismatch it also shows a message box whose OK button
        /// calls restart_app_coroutine, and it returns false so the caller queues the item again.
        /// </summary>
        private bool is_download_bundle_md5_correct(WWW _www, DownloadItem _item)
        {
            string md5 = _item.md5_;

            MD5 md5_hasher = MD5.Create();
            var bytes = md5_hasher.ComputeHash(_www.bytes);
            var md5_builder = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                md5_builder.Append(bytes[i].ToString("x2"));
            }
            var downloaded_md5 = md5_builder.ToString();

            bool is_equal = md5.Equals(downloaded_md5, StringComparison.CurrentCultureIgnoreCase);
            if (!is_equal)
            {
                message_box_ui_.Show(Messages.data["BUNDLE_MD5_INVALID"],
                    "OK",
                    restart_app_coroutine,
                    null);
                Debug.LogError(string.Format("[InitSceneLoader](is_download_bundle_md5_correct)server_md5: {0}, download_md5: {1} not equal. check cdn or resourze sync.",
                    md5, downloaded_md5));
            }
            else
            {
                Debug.Log(string.Format("[InitSceneLoader](is_download_bundle_md5_correct)server_md5: {0}, download_md5: {1}, download success",
                md5, downloaded_md5));
            }

            return is_equal;
        }

        /// <summary>
        /// Signature matches the message box callback. It asks the activity to restart the app
        /// through its restartApp method.
        /// </summary>
        private IEnumerator restart_app_coroutine(params object[] args)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("restartApp");
                }
            }

            yield break;
        }

        /// <summary>
        /// Worker loop: dequeues items until the queue is empty and downloads each one with WWW,
        /// publishing its in-flight kilobytes in the shared map. On success, a cache with the bytes
        /// goes to the pending queue. On error, timeout or md5 mismatch, the item is queued again
        /// for any worker. All workers run on the main thread, so they share the queue and counters
        /// without locks.
        /// </summary>
        private IEnumerator download_bundles_coroutine(int _index, Dictionary<int, float> _downloading_KB_map)
        {
            // Registers this worker before its first yield. download_bundles waits for the map to
            // become empty.
            _downloading_KB_map.Add(_index, 0.0f);
            DownloadItem item = null;
            // A worker exits only when it finds the queue empty, so a requeued item may be picked
            // up by a worker that is still running.
            while (download_items_.Count > 0)
            {
                item = download_items_.Dequeue();
                float start_time = Time.unscaledTime;
                bool is_timeout = false;
                WWW www = new WWW(item.url_);

                while (!www.isDone)
                {
                    // Once nothing else is queued, a transfer older than download_timeout_ is
                    // dropped if it has made almost no progress (0.5% or less) or if the last two
                    // or more one-second samples measured no download at all.
                    if (download_items_.Count == 0 &&
                        Time.unscaledTime - start_time > download_timeout_)
                    {
                        if (www.progress <= 0.005 || timeout_count_ >= 2)
                        {
                            is_timeout = true;
                            Debug.LogError(string.Format("[InitSceneLoader](download_bundles_coroutine) coroutine {0} download timeout, url: {1}, process: {2}, timeout count: {3}",
                                _index, item.url_, www.progress, timeout_count_));
                            break;
                        }
                    }
                    // Once at least one worker has exited and speed has been low, a transfer older
                    // than download_timeout_ is dropped and requeued.
                    if (_downloading_KB_map.Count < DOWNLOAD_CONCURRENCY_NUM &&
                        Time.unscaledTime - start_time > download_timeout_ &&
                        slow_count_ >= 1)
                    {
                        is_timeout = true;
                        Debug.LogError(string.Format("[InitSceneLoader](download_bundles_coroutine) coroutine {0} download too slow, url: {1}, process: {2}, slow_download_threshold: {3}",
                            _index, item.url_, www.progress, slow_download_threshold_));
                        break;
                    }
                    if (www.error == null)
                    {
                        // Estimates the in-flight kilobytes as size times progress. For example, a
                        // 400 KB bundle at 0.25 counts as 100 KB.
                        _downloading_KB_map[_index] = item.size_in_KB_ * www.progress;
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        break;
                    }
                }
                // The in-flight share is zeroed before the result is counted, so the same bytes
                // are not counted twice in downloaded_KB_.
                _downloading_KB_map[_index] = 0.0f;

                // Short-circuit order matters: the md5 check, with its possible restart prompt,
                // runs only for transfers that finished without error or timeout.
                if (www.error == null && !is_timeout && is_download_bundle_md5_correct(www, item))
                {
                    downloaded_KB_ += item.size_in_KB_;
                    ++downloaded_num_;
 
                    // The cache holds the downloaded bytes, target path and md5. Writing the file
                    // and recording its md5 happen later through flush.
                    DownloadCache cache = new DownloadCache(www.bytes, item.path_, item.md5_);
                    pending_cache_queue_.Enqueue(cache);
                    www.Dispose();
                }
                else
                {
                    download_items_.Enqueue(item);
                    Debug.LogError(string.Format("[InitSceneLoader](download_bundles_coroutine) download failed, url: {0}, path: {1}, error: {2}",
                        item.url_, item.path_, www.error));
                    yield return new WaitForEndOfFrame();
                }

                if (www != null)
                {
                    www.Dispose();
                }

                // Backpressure: waits while the writer thread last saw four or more caches queued.
                while (download_cache_num_ >= 4)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Removing this entry is what lets download_bundles leave its sampling loop once all
            // workers are gone.
            _downloading_KB_map.Remove(_index);
            Debug.Log(string.Format("[InitSceneLoader](download_bundles_coroutine)www coroutine {0} finished, left coroutine: {1}, left download task: {2}",
                _index, _downloading_KB_map.Count, download_items_.Count));
        }

        /// <summary>
        /// Marks each item of the final manifest as coming from the install package when the
        /// package lists the same asset with the same md5. For the assembly bundle, the mark also
        /// decides where AssemblyLoader loads the code from.
        /// </summary>
        private void mark_assembly_dll_source()
        {
            AssetBundleInfoItem package_item = null;
            foreach (AssetBundleInfoItem item in g_server_bundle_info.info)
            {
                string assetpath = g_server_bundle_info.get_assetpath(item.assetpath);
                package_bundle_info_map_.TryGetValue(assetpath, out package_item);
                item.is_from_install_package_ = package_item != null && package_item.bundleFileMd5 == item.bundleFileMd5;
                if (item.bundleName == AssemblyLoader.ASSEMBLY_BUNDLE_NAME)
                {
                    is_load_assembly_dll_from_package_ = item.is_from_install_package_;
                }
            }
        }

        /// <summary>
        /// Releases patch-only state once the bundles are in place. The version objects and any
        /// local manifest not referenced by g_server_bundle_info are destroyed. Maps, raw bytes,
        /// cache queues and the md5 dictionary are emptied. Run after the final md5 xml save, so
        /// the in-memory records can be dropped.
        /// </summary>
        private void clean_up()
        {
            // clean obj
            DestroyImmediate(local_version_, true);
            DestroyImmediate(server_version_, true);
            // The manifest held by g_server_bundle_info stays alive because the game keeps using
            // it.
            if (package_bundle_info_ != g_server_bundle_info)
            {
                DestroyImmediate(package_bundle_info_, true);
            }
            if (disk_bundle_info_ != g_server_bundle_info)
            {
                DestroyImmediate(disk_bundle_info_, true);
            }

            package_bundle_info_ = null;
            disk_bundle_info_ = null;
            package_bundle_info_map_ = null;
            disk_bundle_info_map_ = null;
            local_version_ = null;
            server_version_ = null;

            // clean bytes
            server_version_bytes_ = null;
            server_bundle_info_bytes_ = null;

            // clean queue
            if (download_cache_queue_ != null)
            {
                download_cache_queue_.Clear();
            }
            if (pending_cache_queue_ != null)
            {
                pending_cache_queue_.Clear();
            }
            // Resetting these lets a later patch pass, such as the second run after MiniToPlus,
            // start download accounting from zero.
            download_cache_num_ = 0;
            is_downloading_ = false;

            // clean md5
            if (bundles_md5_dic_ != null)
            {
                bundles_md5_dic_.Clear();
            }
        }

        /// <summary>
        /// After a MiniToPlus pass, writes the file preference, switches to PlusLoad and runs the
        /// whole patch again. Otherwise it loads the game assembly, finds SGameEngine.Main, and
        /// invokes its static main with no arguments. A missing type or method is logged and the
        /// flow stops there.
        /// </summary>
        private IEnumerator enter_game()
        {
            if (patchMode == PatchMode.MiniToPlus)
            {
                logReport(DOWNLOAD_FINISHED_PACK2, string.Empty, string.Empty, string.Empty);

                // Writes 2 to the is_need_download file before the second patch pass starts.
                SetFilePref(2);
                patchMode = PatchMode.PlusLoad;
                Debug.Log("downLoad agin " + patchMode);
                _loader.StartCoroutine(StartPatch());
                yield break;
            }

            patch_ui_.set_process(0.0f);
            patch_ui_.set_total_size_in_mb(string.Empty);
            // Uses the source chosen by mark_assembly_dll_source, or the default of the package
            // copy when patching was skipped.
            yield return _loader.StartCoroutine(AssemblyLoader.init(is_load_assembly_dll_from_package_));

            var type_script_entrance = AssemblyLoader.get_type("SGameEngine.Main");
            if (type_script_entrance == null)
            {
                Debug.LogError("[InitSceneLoader][enter_game] script entrance class Main not defined");
                yield break;
            }
            var method_main = type_script_entrance.GetMethod("main");
            if (method_main == null)
            {
                Debug.LogError("[InitSceneLoader][enter_game] script entrance method class not defined");
                yield break;
            }

            // A null target works only for a static method, and main takes no parameters.
            method_main.Invoke(null, null);

            logReport(DOWNLOAD_FINISHED, string.Empty, string.Empty, string.Empty);
            addInstallEvent();
        }

        /// <summary>
        /// Reports an install event to the activity's adEvent method after the game has been
        /// entered.
        /// </summary>
        private void addInstallEvent()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("adEvent", "install", string.Empty);
                }
            }
        }

        /// <summary>
        /// Path taken when patching is off: uses the package's manifest and version directly,
        /// publishes the version numbers, sets the version text and enters the game. Bundle number
        /// 0 is shown with the local test label instead of a version number.
        /// </summary>
        private IEnumerator no_patch()
        {
            // load package bundle info
            string bundle_info_url = string.Format("{0}/{1}", InitConst.BUNDLE_STREAMING_DATA_DIR_URL,
                BUNDLE_MANIFEST_FILENAME);
            MyWWW bundle_info_www = new MyWWW();
            yield return _loader.StartCoroutine(bundle_info_www.download_obj(bundle_info_url, typeof(AssetBundleInfoRuntime),
                false, null));
            // Nothing here checks whether the loads succeeded. The version object is read right
            // below.
            g_server_bundle_info = bundle_info_www.obj_ as AssetBundleInfoRuntime;

            // load local version from package
            string version_url = string.Format("{0}/{1}", InitConst.BUNDLE_STREAMING_DATA_DIR_URL,
                VERSION_FILENAME);
            MyWWW version_www = new MyWWW();
            yield return _loader.StartCoroutine(version_www.download_obj(version_url, typeof(Version),
                false, null));
            var version = version_www.obj_ as Version;

            // update version
            g_engine_version = version.engine;
            g_bundle_version = version.bundle;
            Debug.Log("[InitSceneLoader](no_patch) load package bundle info succ");
            Debug.Log(string.Format("[InitSceneLoader](no_patch) loaded package version succ, engine: {0}, bundle: {1}",
                version.engine, version.bundle));
            if (g_bundle_version == 0)
            {
                patch_ui_.set_version_text(string.Format("{0} {1}", Messages.data["VERSION"],
                    Messages.data["LOCAL_TEST_BUNDLE"]));
            }
            else
            {
                patch_ui_.set_version_text(string.Format("{0} V{1}.{2}", Messages.data["VERSION"],
                    g_engine_version, g_bundle_version));
            }

            _loader.StartCoroutine(enter_game());
        }

        /// <summary>
        /// Shows the message for the error code and sets is_patch_failed_, which makes patch stop
        /// at its next check. Only ERROR_NETWORK offers a retry, through TryConnectServer, or an
        /// exit. The other codes only change the progress text.
        /// </summary>
        private void patch_failed(PatchErrorCode _code)
        {
            Debug.Log(string.Format("[InitSceneLoader](patch_failed) patch failed, error code: {0}", _code));
            switch (_code)
            {
                case PatchErrorCode.ERROR_NETWORK:
                    message_box_ui_.Show(Messages.data["NETWORK_ERROR"],
                                    Messages.data["ERROR_PERMISSION_EXIT"],
                                    Messages.data["CLICK_RETRY"],
                                    ExitGame,
                                    TryConnectServer);
                    break;
                case PatchErrorCode.ERROR_ENGINE_VERSION_OUT_OF_DATE:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["PACKAGE_OUT_OF_DATE"]));
                    break;
                case PatchErrorCode.ERROR_PACKAGE_INVALID:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["PACKAGE_INVALID"]));
                    break;
                case PatchErrorCode.ERROR_VERSION:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["GET_VERSION_ERROR"]));
                    break;
                case PatchErrorCode.ERROR_CDN_URL:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["ERROR_CDN_URL"]));
                    break;
                case PatchErrorCode.ERROR_UNKNOWN:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["UNKNOWN_ERROR"]));
                    break;
                default:
                    patch_ui_.set_process_text(string.Format("{0}: {1}", Messages.data["UPDATE_FAILED"],
                        Messages.data["UNKNOWN_ERROR"]));
                    break;
            }
            is_patch_failed_ = true;
        }

        /// <summary>
        /// Clears the failure flag and starts a new StartPatch. Because InitBundleUrl advances
        /// bundleLoadUrlIdx on each run, the retry uses the next CDN in the list.
        /// </summary>
        private void TryConnectServer()
        {
            _loader.StopCoroutine(StartPatch());
            is_patch_failed_ = false;
            _loader.StartCoroutine(StartPatch());
        }

        private void CreateReporter()
        {
            GameObject reporterGameObj = new GameObject("Reporter");
            reporterGameObj.AddComponent<ReporterMessageReceiver>();
            reporterGameObj.AddComponent<Reporter>().enabled = true;
        }

        /// <summary>
        /// Passes the test flag as 1 or 0 with the fixed SDK version argument 1015 to the
        /// activity's init method.
        /// </summary>
        private void CallInitSdk()
        {
            int is_test = is_sdklog_test_ ? 1 : 0;
            InitSdk(is_test, 1015);
        }

        private void InitSdk(int isTest, int version)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("init", isTest, version);
                }
            }
        }

        /// <summary>
        /// SDK init callback. It swaps the patch UI for the permission logo and continues only when
        /// the activity reports permission already granted. Otherwise the flow waits for
        /// OnRequstePermission or a permission callback.
        /// </summary>
        private void OnInitSuccess()
        {
            if (patch_ui_ != null)
            {
                patch_ui_.gameObject.SetActive(false);
            }
            if (permission_logo != null)
            {
                permission_logo.SetActive(true);
            }

            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    var isProve = jo.Call<bool>("getPermission");
                    if (isProve)
                    {
                        PreparePatch();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the activity's permission settings through goPermissionSetting.
        /// </summary>
        private void CallGoSetting()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("goPermissionSetting");
                }
            }
        }

        /// <summary>
        /// If permission is already granted, continues to PreparePatch. Otherwise asks the activity
        /// to request it, and the outcome arrives through OnPermissionSuccess, OnPermissionFail or
        /// OnPermissionReject.
        /// </summary>
        private void CallPermission()
        {
            if (patch_ui_ != null)
            {
                patch_ui_.gameObject.SetActive(false);
            }
            if (permission_logo != null)
            {
                permission_logo.SetActive(true);
            }

            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    var isProve = jo.Call<bool>("getPermission");
                    if (isProve)
                    {
                        PreparePatch();
                    }
                    else
                    {
                        jo.Call("requstePermission");
                    }
                }
            }
        }

        /// <summary>
        /// Common entry into patching once permission is granted. It shows the patch UI, reads the
        /// resource version and CDN list from the activity, sets the patch mode, loads the md5
        /// records and starts StartPatch. The values read here are the ones InitBundleUrl parses.
        /// </summary>
        void PreparePatch()
        {
            Debug.Log("PreparePatch persistentDataPath: " + Application.persistentDataPath);
            if (patch_ui_ != null)
            {
                patch_ui_.gameObject.SetActive(true);
            }
            if (permission_logo != null)
            {
                permission_logo.SetActive(false);
            }

            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    bundleLoadVersionNum = jo.Call<string>("getResourceVersion");
                    bundleLoadCdnUrl = jo.Call<string>("getCdn");
                }
            }

            // init_disk_bundle_md5_file must run before patching, because
            // compute_bundles_to_download depends on bundles_md5_dic_.
            InitBundleMode();
            init_disk_bundle_md5_file();
            Debug.Log(string.Format("[InitSceneLoader](Awake) stream dir: {0}, persist dir: {1}", InitConst.BUNDLE_STREAMING_DATA_DIR_URL, InitConst.BUNDLE_PERSIST_DATA_DIR_URL));
            _loader.StartCoroutine(StartPatch());
        }

        /// <summary>
        /// android sdk 初始化回调
        /// </summary>
        private void OnInitFail()
        {
            // Offers a retry that calls the native init again.
            message_box_ui_.Show(Messages.data["INIT_FAIL"],
                                    Messages.data["CLICK_RETRY"],
                                    CallInitSdk);
        }

        /// <summary>
        /// Reports the grant event before starting the patch flow.
        /// </summary>
        private void OnPermissionSuccess()
        {
            logReport(EMA_SDK_AUTH_PROVE, string.Empty, string.Empty, string.Empty);
            PreparePatch();
        }

        /// <summary>
        /// Reports the rejection and offers to exit or to ask for permission again.
        /// </summary>
        private void OnPermissionFail()
        {
            logReport(EMA_SDK_AUTH_REJECT, string.Empty, string.Empty, string.Empty);
            message_box_ui_.Show(Messages.data["ERROR_PERMISSION_FAIL"],
                                    Messages.data["ERROR_PERMISSION_EXIT"],
                                    Messages.data["CLICK_RETRY"],
                                    ExitGame,
                                    CallPermission);
        }

        /// <summary>
        /// Reports the event and offers to exit or to open the app's permission settings.
        /// </summary>
        private void OnPermissionReject()
        {
            logReport(EMA_SDK_AUTH_NOTNOTICE, string.Empty, string.Empty, string.Empty);
            message_box_ui_.Show(Messages.data["ERROR_PERMISSION_SETTING"],
                                    Messages.data["ERROR_PERMISSION_EXIT"],
                                    Messages.data["ERROR_PERMISSION_SETTING_GO"],
                                    ExitGame,
                                    CallGoSetting);
        }

        private void ExitGame()
        {
            Application.Quit();
        }

        /// <summary>
        /// Forwards an event name and three extra fields to the activity's logReport method. The
        /// callers here pass empty strings for the extra fields.
        /// </summary>
        private void logReport(string logType, string group_id = "", string area_id = "", string Server_ip = "")
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("logReport", logType, group_id, area_id, Server_ip);
                }
            }
        }

        /// <summary>
        /// Engine and bundle numbers joined with a dot, for example "3.14", or "noversion" before
        /// the loader or its local version exists.
        /// </summary>
        public static string g_local_version_string
        {
            get
            {
                if (g_init_scene_loader == null || g_init_scene_loader.local_version_ == null)
                {
                    return "noversion";
                }
                else
                {
                    return string.Format("{0}.{1}", g_init_scene_loader.local_version_.engine,
                        g_init_scene_loader.local_version_.bundle);
                }
            }
        }
    }
}
