using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Example;
using SGameFirstPass;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the player in this process: temporary persist and CDN folders, the Android
    /// settings cleared, the engine's log captured, and the scene built by the example's code.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        /// <summary>
        /// Environment variables are process-wide, so each harness clears these first and a value
        /// set by an earlier test cannot reach the next one.
        /// </summary>
        private static readonly string[] SETTINGS = { "ANDROID_SDK_INIT", "ANDROID_PERMISSION", "ANDROID_RESOURCE_VERSION", "ANDROID_CDN", "ANDROID_SD_CARD" };

        /// <summary>
        /// A fresh folder per harness, named sgame-tests- followed by 32 hex digits, so runs never
        /// share files.
        /// </summary>
        public readonly string root_ = Path.Combine(Path.GetTempPath(), "sgame-tests-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter log_ = new StringWriter();
        /// <summary>
        /// Kept so Dispose can give stderr back.
        /// </summary>
        private readonly TextWriter stderr_ = Console.Error;
        public Scene scene_;

        public Harness()
        {
            foreach (string setting in SETTINGS)
            {
                Environment.SetEnvironmentVariable(setting, null);
            }
            PlayerLoop.Reset();
            Application.persistentDataPath = Path.Combine(root_, "persistent");
            Directory.CreateDirectory(Application.persistentDataPath);
            // Tests edit, move and append to CDN files, so they work on a copy of the sample
            // folder and never on the build output.
            copy_dir(Path.Combine(AppContext.BaseDirectory, "cdn"), cdn_dir);
            // Set after the copy, as a file URI of that copy.
            Environment.SetEnvironmentVariable("ANDROID_CDN", new Uri(cdn_dir).AbsoluteUri);
            // Synchronized so writes from several threads cannot interleave inside the
            // StringWriter.
            Console.SetError(TextWriter.Synchronized(log_));
        }

        public string cdn_dir
        {
            get { return Path.Combine(root_, "cdn"); }
        }

        public string cdn_bundle_dir
        {
            get { return Path.Combine(cdn_dir, "patch", "android", "plus", "2"); }
        }

        public string log
        {
            get { return log_.ToString(); }
        }

        public Scene start(bool _is_patch_on = true)
        {
            // Reset again here, so one harness may start the scene several times.
            PlayerLoop.Reset();
            scene_ = Scene.build(_is_patch_on);
            return scene_;
        }

        /// <summary>
        /// Runs frames until the condition holds, the player quits or the time is up.
        /// </summary>
        public bool run_until(Func<bool> _condition, double _seconds = 20)
        {
            DateTime deadline = DateTime.Now.AddSeconds(_seconds);
            // Quitting ends the wait early, so a condition that can no longer come true does not
            // hold the test for the whole timeout.
            while (!_condition() && !PlayerLoop.isQuitting && DateTime.Now < deadline)
            {
                PlayerLoop.RunFrame(null);
                // Frames are spaced in real time, and timed behaviour such as the pictures' cycle
                // depends on that.
                Thread.Sleep(2);
            }
            // Evaluated again, so a timeout or a quit before the condition holds returns false.
            return _condition();
        }

        public bool dialog_shows(string _text)
        {
            // Prefix match, so callers give only the opening words of a message that ends in
            // numbers.
            return scene_.message_box_ui_.gameObject.activeSelf && scene_.message_box_ui_.message.text.StartsWith(_text);
        }

        /// <summary>
        /// Starts with the sample data, confirms the download and runs until the game quits.
        /// </summary>
        public void patch_and_enter()
        {
            start();
            Assert.True(run_until(() => dialog_shows("Download size")), log);
            Assert.True(scene_.click("Confirm"));
            Assert.True(run_until(() => PlayerLoop.isQuitting), log);
        }

        public void edit_cdn_manifest(Action<AssetBundleInfoRuntime> _edit)
        {
            string path = Path.Combine(cdn_bundle_dir, InitSceneLoader.BUNDLE_MANIFEST_FILENAME);
            var serializer = new XmlSerializer(typeof(AssetBundleInfoRuntime));
            AssetBundleInfoRuntime manifest;
            using (FileStream stream = File.OpenRead(path))
            {
                manifest = (AssetBundleInfoRuntime)serializer.Deserialize(stream);
            }
            _edit(manifest);
            // The reading stream is closed before File.Create truncates the same file.
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, manifest);
            }
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Console.SetError(stderr_);
            Application.persistentDataPath = null;
            Directory.Delete(root_, true);
        }

        private static void copy_dir(string _from, string _to)
        {
            // Only files are copied. The root is fresh, so File.Copy never meets an existing
            // target.
            foreach (string file in Directory.GetFiles(_from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(_to, Path.GetRelativePath(_from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
