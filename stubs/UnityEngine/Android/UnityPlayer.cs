// Stand-in for the Android side: the game's activity with its SDK, and android.os.Environment.
// It answers from settings (environment variables, which a test may also set in code):
//   ANDROID_SDK_INIT          ok (default) or fail: the SDK's answer to init
//   ANDROID_PERMISSION        granted (default); or not yet granted, a request then answering
//                             grant, deny, or never ('never ask again')
//   ANDROID_RESOURCE_VERSION  getResourceVersion, default 1.0.2
//   ANDROID_CDN               getCdn, ';'-separated URLs, default the "cdn" folder beside the program
//   ANDROID_SD_CARD           the external storage folder, default "sdcard" beside the program
using System;
using System.IO;
using UnityEngine;

namespace AndroidSide
{
    /// <summary>
    /// com.unity3d.player.UnityPlayer
    /// </summary>
    public class UnityPlayer
    {
        public static Activity currentActivity = new Activity();

        /// <summary>
        /// Delivered on the next frame, as the Java side's messages are.
        /// </summary>
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            PlayerLoop.post(() =>
            {
                GameObject target = GameObject.Find(gameObjectName);
                if (target != null)
                {
                    target.SendMessage(methodName, message);
                }
            });
        }

        internal static string setting(string variable, string default_value)
        {
            string value = System.Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? default_value : value;
        }
    }

    public class Activity
    {
        private const string SDK_OBJECT = "EmaSdkInitEntiy";

        public void ClosebgView()
        {
            Debug.Log("[Activity](ClosebgView) splash closed");
        }

        public void init(int isTest, int version)
        {
            bool is_fail = UnityPlayer.setting("ANDROID_SDK_INIT", "ok") == "fail";
            Debug.Log(string.Format("[Activity](init) isTest: {0}, version: {1}, {2}", isTest, version, is_fail ? "fail" : "success"));
            UnityPlayer.UnitySendMessage(SDK_OBJECT, is_fail ? "OnInitFail" : "OnInitSuccess", string.Empty);
        }

        public bool getPermission()
        {
            return UnityPlayer.setting("ANDROID_PERMISSION", "granted") == "granted";
        }

        public void requstePermission()
        {
            string answer = UnityPlayer.setting("ANDROID_PERMISSION", "granted");
            Debug.Log("[Activity](requstePermission) answer: " + answer);
            if (answer == "grant" || answer == "granted")
            {
                System.Environment.SetEnvironmentVariable("ANDROID_PERMISSION", "granted");
                UnityPlayer.UnitySendMessage(SDK_OBJECT, "OnPermissionSuccess", string.Empty);
            }
            else
            {
                UnityPlayer.UnitySendMessage(SDK_OBJECT, answer == "never" ? "OnPermissionReject" : "OnPermissionFail", string.Empty);
            }
        }

        public void goPermissionSetting()
        {
            Debug.Log("[Activity](goPermissionSetting) settings opened");
        }

        public void logReport(string logType, string groupId, string areaId, string serverIp)
        {
            Debug.Log(string.Format("[Activity](logReport) {0} {1} {2} {3}", logType, groupId, areaId, serverIp));
        }

        public void adEvent(string eventName, string value)
        {
            Debug.Log(string.Format("[Activity](adEvent) {0} {1}", eventName, value));
        }

        public void restartApp()
        {
            Debug.Log("[Activity](restartApp) restarting: the player ends");
            Application.Quit();
        }

        public string getResourceVersion()
        {
            return UnityPlayer.setting("ANDROID_RESOURCE_VERSION", "1.0.2");
        }

        public string getCdn()
        {
            return UnityPlayer.setting("ANDROID_CDN", new Uri(Path.Combine(AppContext.BaseDirectory, "cdn")).AbsoluteUri);
        }
    }

    /// <summary>
    /// android.os.Environment
    /// </summary>
    public class Environment
    {
        public static File getExternalStorageDirectory()
        {
            return new File(UnityPlayer.setting("ANDROID_SD_CARD", Path.Combine(AppContext.BaseDirectory, "sdcard")));
        }
    }

    /// <summary>
    /// java.io.File
    /// </summary>
    public class File
    {
        private readonly string path_;

        public File(string path)
        {
            path_ = path;
        }

        public string getAbsolutePath()
        {
            return path_;
        }
    }
}
