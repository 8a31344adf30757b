// Stand-in for the Unity engine: Application, Screen, Debug and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback log_callback_;
        private static string persistent_data_path_;
        private static string streaming_assets_path_;

        /// <summary>
        /// Set by the host; else UNITY_PERSISTENT_DATA_PATH, else "persistent" in the program's folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { return persistent_data_path_ ?? setting("UNITY_PERSISTENT_DATA_PATH", "persistent"); }
            // Settable here, whereas Unity's persistentDataPath is read-only.
            set { persistent_data_path_ = value; }
        }

        /// <summary>
        /// Set by the host; else UNITY_STREAMING_ASSETS_PATH, else "StreamingAssets" in the program's folder.
        /// </summary>
        public static string streamingAssetsPath
        {
            get { return streaming_assets_path_ ?? setting("UNITY_STREAMING_ASSETS_PATH", "StreamingAssets"); }
            set { streaming_assets_path_ = value; }
        }

        public static void Quit()
        {
            // Only sets a flag for the loop to see, whereas Unity's Quit ends the player.
            PlayerLoop.isQuitting = true;
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            log_callback_ = handler;
        }

        private static string setting(string variable, string folder)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? Path.Combine(AppContext.BaseDirectory, folder) : value;
        }
    }

    public enum SleepTimeout
    {
        NeverSleep = -1,
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, whereas Unity's Screen.width and height are read-only.
        /// </summary>
        public static int width { get; set; }
        public static int height { get; set; }
        public static bool fullScreen { get; set; }
        public static SleepTimeout sleepTimeout { get; set; }
    }

    /// <summary>
    /// Writes to standard error and raises the log callback; safe from any thread.
    /// </summary>
    public static class Debug
    {
        private static readonly object lock_ = new object();

        public static void Log(object message)
        {
            write(LogType.Log, message);
        }

        /// <summary>
        /// The context is ignored here, whereas Unity uses it to highlight the object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            write(LogType.Error, message);
        }

        private static void write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Application.LogCallback callback;
            lock (lock_)
            {
                Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
                callback = Application.log_callback_;
            }
            if (callback != null)
            {
                callback(text, string.Empty, type);
            }
        }
    }
}
