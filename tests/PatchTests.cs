/*
 * Runs the patch flow end to end through a Harness whose start, run_until, scene_ and log members
 * drive the game and expose its screen and log. Each test makes its own Harness in a using block
 * and changes the CDN copy, environment variables or persist files before starting. The checks
 * then look at the persist directory, the UI tip text, the dialogs and the MD5 record. That record
 * is read and written here as an XML-serialized SerializableDictionary, the same form the patch
 * leaves on disk.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using SGameFirstPass;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The patch from start to the game's entrance, and the rules it rests on.
    /// </summary>
    public class PatchTests
    {
        /// <summary>
        /// Joins with a forward slash rather than Path.Combine, so the result matches the keys the
        /// MD5 record holds, which the md5s[persist(...)] lookups below depend on.
        /// </summary>
        private static string persist(string _file)
        {
            return string.Format("{0}/{1}", InitConst.BUNDLE_PERSIST_DATA_DIR, _file);
        }

        private static string md5_of(string _path)
        {
            // Convert.ToHexString gives upper-case hex, so it is lowered to match the lower-case
            // values compared against the record and the manifest's bundleFileMd5.
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(_path))).ToLowerInvariant();
        }

        private static SerializableDictionary<string, string> read_md5_file()
        {
            // File.OpenRead throws if the record is missing, so any test that calls this also
            // fails when the patch did not write it.
            using (FileStream stream = File.OpenRead(persist(InitSceneLoader.DISK_MD5_FILE_NAME)))
            {
                return (SerializableDictionary<string, string>)new XmlSerializer(typeof(SerializableDictionary<string, string>)).Deserialize(stream);
            }
        }

        private static void write_md5_file(SerializableDictionary<string, string> _md5s)
        {
            // File.Create truncates an existing record, so what is written replaces whatever an
            // earlier run left.
            using (FileStream stream = File.Create(persist(InitSceneLoader.DISK_MD5_FILE_NAME)))
            {
                new XmlSerializer(typeof(SerializableDictionary<string, string>)).Serialize(stream, _md5s);
            }
        }

        [Fact]
        public void first_start_downloads_changed_and_new_bundles_then_enters_the_game()
        {
            using (var h = new Harness())
            {
                h.patch_and_enter();

                // table is byte-equal to the CDN copy and lang is present, but scripts is absent
                // from persist, because the game loads scripts from the package's StreamingAssets,
                // as the log check below confirms.
                Assert.Equal(File.ReadAllBytes(Path.Combine(h.cdn_bundle_dir, "table.unity3d")), File.ReadAllBytes(persist("table.unity3d")));
                Assert.True(File.Exists(persist("lang.unity3d")));
                Assert.False(File.Exists(persist("scripts.unity3d")));
                var md5s = read_md5_file();
                // Two entries, each keyed by its persist path with a lower-case MD5 value, as the
                // lang check shows.
                Assert.Equal(2, md5s.Count);
                Assert.Equal(md5_of(persist("lang.unity3d")), md5s[persist("lang.unity3d")]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(h.cdn_bundle_dir, "version.unity3d")), File.ReadAllBytes(persist("version.unity3d")));
                // The tip text shows the version patched to, 1.0.2, and the game start line in the
                // log repeats it.
                Assert.StartsWith("Version V1.0.2", h.scene_.patch_ui_.textTips.text);
                Assert.Contains("StreamingAssets/bundle/scripts.unity3d", h.log);
                Assert.Contains("game started, version 1.0.2", h.log);
            }
        }

        [Fact]
        public void second_start_downloads_nothing_and_no_patch_enters_from_the_package()
        {
            using (var h = new Harness())
            {
                h.patch_and_enter();
                // Marks where the first run's log ends, so the second run's checks see only text
                // added after it.
                int first_run = h.log.Length;
                h.start();
                Assert.True(h.run_until(() => PlayerLoop.isQuitting));
                string second_run = h.log.Substring(first_run);
                // With everything already patched, the second run never reaches the download
                // computation.
                Assert.DoesNotContain("compute_bundles_to_download", second_run);
                Assert.Contains("StreamingAssets/bundle/scripts.unity3d", second_run);
                Assert.Contains("game started, version 1.0.2", second_run);

                h.start(false);
                Assert.True(h.run_until(() => PlayerLoop.isQuitting));
                Assert.StartsWith("Version V1.0.1", h.scene_.patch_ui_.textTips.text);
                Assert.Contains("game started, version noversion", h.log);
            }
        }

        [Fact]
        public void unreachable_cdn_shows_the_network_error_and_retry_patches_from_the_next()
        {
            using (var h = new Harness())
            {
                // ANDROID_CDN is a semicolon-separated list: the first entry cannot be reached,
                // and the second is the local CDN folder as a file URI, so Retry can move on to
                // it.
                Environment.SetEnvironmentVariable("ANDROID_CDN", "http://localhost:1;" + new Uri(h.cdn_dir).AbsoluteUri);
                h.start();
                Assert.True(h.run_until(() => h.dialog_shows("Network connection error")), h.log);
                Assert.Contains("[EXIT] [Retry]", h.scene_.screen());
                Assert.True(h.scene_.click("Retry"));
                Assert.True(h.run_until(() => h.dialog_shows("Download size")), h.log);

                // A fresh start reaches the same error again, this time to check that EXIT quits.
                h.start();
                Assert.True(h.run_until(() => h.dialog_shows("Network connection error")), h.log);
                Assert.True(h.scene_.click("EXIT"));
                Assert.True(h.run_until(() => PlayerLoop.isQuitting));
            }
        }

        [Fact]
        public void server_manifest_failure_offers_retry_and_downloads_it_again()
        {
            using (var h = new Harness())
            {
                string manifest = Path.Combine(h.cdn_bundle_dir, InitSceneLoader.BUNDLE_MANIFEST_FILENAME);
                // Hiding the manifest makes its download fail; it is put back before Retry, so the
                // second attempt gets as far as the size prompt.
                File.Move(manifest, manifest + ".away");
                h.start();
                Assert.True(h.run_until(() => h.dialog_shows("Downloading server resource list failed")), h.log);
                Assert.Contains("[Retry]", h.scene_.screen());
                File.Move(manifest + ".away", manifest);
                Assert.True(h.scene_.click("Retry"));
                Assert.True(h.run_until(() => h.dialog_shows("Download size")), h.log);
            }
        }

        [Fact]
        public void bad_resource_version_fails_the_patch()
        {
            using (var h = new Harness())
            {
                Environment.SetEnvironmentVariable("ANDROID_RESOURCE_VERSION", "1.0");
                h.start();
                // The tip text may be null before any tip is set, hence the empty-string fallback;
                // a two-part version such as 1.0 ends the patch with this failure text.
                Assert.True(h.run_until(() => (h.scene_.patch_ui_.textTips.text ?? string.Empty).Contains("Update failed: Acquiring version failed!")), h.log);
            }
        }

        [Fact]
        public void bundle_with_wrong_md5_is_not_kept_and_ok_restarts_the_app()
        {
            using (var h = new Harness())
            {
                // Appending bytes changes the file's hash, so the downloaded lang no longer
                // matches the MD5 the manifest lists for it.
                File.AppendAllText(Path.Combine(h.cdn_bundle_dir, "lang.unity3d"), "changed on the way");
                h.start();
                Assert.True(h.run_until(() => h.dialog_shows("Download size")), h.log);
                h.scene_.click("Confirm");
                Assert.True(h.run_until(() => h.dialog_shows("Unmatched MD5 for downloaded resource")), h.log);
                Assert.Contains("[OK]", h.scene_.screen());
                Assert.True(h.scene_.click("OK"));
                Assert.True(h.run_until(() => PlayerLoop.isQuitting));
                Assert.Contains("restartApp", h.log);
                // The mismatching download is not kept in persist, and OK leads to restartApp and
                // then a quit.
                Assert.False(File.Exists(persist("lang.unity3d")));
            }
        }

        [Fact]
        public void bundles_are_queued_only_when_changed_and_absent_and_inside_the_persist_dir_and_outdated_ones_deleted()
        {
            using (var h = new Harness())
            {
                // lang is on disk already, as bundle_md5.xml records; "old" is an outdated bundle
                // of the disk manifest; the server lists a name that leaves the persist dir.
                Directory.CreateDirectory(InitConst.BUNDLE_PERSIST_DATA_DIR);
                // lang is copied byte for byte and recorded with its real hash, so it counts as
                // already present and intact.
                File.Copy(Path.Combine(h.cdn_bundle_dir, "lang.unity3d"), persist("lang.unity3d"));
                File.WriteAllText(persist("old.unity3d"), "old");
                var md5s = new SerializableDictionary<string, string>();
                md5s[persist("lang.unity3d")] = md5_of(persist("lang.unity3d"));
                md5s[persist("old.unity3d")] = md5_of(persist("old.unity3d"));
                write_md5_file(md5s);
                var disk_manifest = new AssetBundleInfoRuntime();
                disk_manifest.assetpaths.Add("Assets/Old/old.bytes");
                // assetpath is an index into assetpaths, here 0 for the single entry just added.
                disk_manifest.info.Add(new AssetBundleInfoItem { assetpath = 0, bundleName = "old", bundleFileMd5 = md5s[persist("old.unity3d")], sizeInKb = 1 });
                using (FileStream stream = File.Create(persist(InitSceneLoader.BUNDLE_MANIFEST_FILENAME)))
                {
                    new XmlSerializer(typeof(AssetBundleInfoRuntime)).Serialize(stream, disk_manifest);
                }
                h.edit_cdn_manifest(manifest =>
                {
                    manifest.assetpaths.Add("Assets/Outside/outside.bytes");
                    // assetpath is the index of the path appended just above, Count - 1.
                    manifest.info.Add(new AssetBundleInfoItem { assetpath = manifest.assetpaths.Count - 1, bundleName = "../outside", bundleFileMd5 = "0", sizeInKb = 1 });
                });

                h.patch_and_enter();

                // Only table is queued: lang is already on disk with a matching record, and
                // ../outside is refused by name; the trailing comma keeps a count such as 10 from
                // matching.
                Assert.Contains("download bundle count: 1,", h.log);
                Assert.Contains("invalid bundle name: ../outside", h.log);
                Assert.True(File.Exists(persist("table.unity3d")));
                // old, listed only in the disk manifest, is removed from the disk and from the
                // rewritten record, while lang stays in the record.
                Assert.False(File.Exists(persist("old.unity3d")));
                var written = read_md5_file();
                Assert.False(written.ContainsKey(persist("old.unity3d")));
                Assert.True(written.ContainsKey(persist("lang.unity3d")));
            }
        }

        [Fact]
        public void scripts_changed_on_the_cdn_are_loaded_from_the_persist_dir()
        {
            using (var h = new Harness())
            {
                string scripts = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "bundle", "scripts.unity3d");
                // Putting the packaged scripts bundle on the CDN and setting the manifest's MD5 to
                // its hash makes the patch download it into persist.
                File.Copy(scripts, Path.Combine(h.cdn_bundle_dir, "scripts.unity3d"));
                h.edit_cdn_manifest(manifest => manifest.info.Find(i => i.bundleName == AssemblyLoader.ASSEMBLY_BUNDLE_NAME).bundleFileMd5 = md5_of(scripts));

                h.patch_and_enter();

                // The loader's log must name the persist-dir URL rather than the package's
                // StreamingAssets path.
                Assert.Contains(string.Format("loaded SGameEngine from {0}/scripts.unity3d", InitConst.BUNDLE_PERSIST_DATA_DIR_URL), h.log);
                Assert.Contains("game started", h.log);
            }
        }

        [Fact]
        public void serializable_dictionary_is_written_and_read_back()
        {
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
            // Counts 0 and 2 cover an empty dictionary and one with several entries; Assert.Equal
            // compares the two dictionaries by their keys and values.
            foreach (int count in new[] { 0, 2 })
            {
                var md5s = new SerializableDictionary<string, string>();
                for (int i = 0; i < count; i++)
                {
                    md5s["/bundle/" + i + ".unity3d"] = "md5-" + i;
                }
                var text = new StringWriter();
                serializer.Serialize(text, md5s);
                var read = (SerializableDictionary<string, string>)serializer.Deserialize(new StringReader(text.ToString()));
                Assert.Equal(md5s, read);
            }
        }
    }
}
