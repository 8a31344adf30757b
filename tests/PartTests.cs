using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using SGameFirstPass;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The scene's UI parts and the helpers, each in the scene that the example builds, with the
    /// loader itself held back so that nothing else drives them.
    /// </summary>
    public class PartTests
    {
        /// <summary>
        /// The loader is made inactive before any frame runs, so only the test drives the parts.
        /// </summary>
        private static Harness start_parts()
        {
            var h = new Harness();
            h.start();
            h.scene_.loader_.gameObject.SetActive(false);
            PlayerLoop.RunFrame(null);
            return h;
        }

        [Fact]
        public void log_viewer_shows_what_is_logged_through_its_gui()
        {
            using (var h = new Harness())
            {
                h.start();
                PlayerLoop.RunFrame(null);
                // The viewer's output is read from stdout. It is restored in finally so a failure
                // cannot leave later tests writing into this StringWriter.
                TextWriter stdout = Console.Out;
                var shown = new StringWriter();
                Console.SetOut(shown);
                try
                {
                    Debug.Log("a message for the viewer");
                    PlayerLoop.RunFrame(null);
                    // Two frames run, yet the line must appear exactly once, so an entry is not
                    // printed again on a later frame.
                    PlayerLoop.RunFrame(null);
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                Assert.Single(shown.ToString().Split('\n'), line => line.Contains("a message for the viewer"));
            }
        }

        [Fact]
        public void patch_ui_shows_percent_effect_and_tips()
        {
            using (var h = start_parts())
            {
                PatchUI ui = h.scene_.patch_ui_;
                ui.set_process(0.25f);
                Assert.Equal("25%", ui.textProcess.text);
                Assert.True(ui.downloadFx.activeSelf);
                Assert.Equal(-150.0f, ui.downloadFx.transform.localPosition.x);
                Assert.Equal(-320.0f, ui.downloadFx.transform.localPosition.y);
                // 0.25 + 0.749 = 0.999 shows "99%", so the percent is cut, not rounded.
                ui.add_process(0.749f);
                Assert.Equal("99%", ui.textProcess.text);
                // 0.999 + 0.5 = 1.499 still shows "100%", and reaching full hides the effect and
                // its background.
                ui.add_process(0.5f);
                Assert.Equal("100%", ui.textProcess.text);
                Assert.False(ui.downloadFx.activeSelf);
                Assert.False(ui.downloadBackground.activeSelf);

                ui.set_version_text("Version V1.0.2");
                ui.set_process_text("Updating");
                ui.set_total_size_in_mb("Total 0.1M");
                // The tips are the version, two spaces, the process, one space and the total.
                Assert.Equal("Version V1.0.2  Updating Total 0.1M", ui.textTips.text);
            }
        }

        [Fact]
        public void message_box_shows_one_or_two_buttons_and_calls_the_clicked_one()
        {
            using (var h = start_parts())
            {
                MessageBoxUI box = h.scene_.message_box_ui_;
                // The test sets the static loader itself, since the loader object here is
                // inactive.
                InitSceneLoader.g_init_scene_loader = h.scene_.loader_;
                var clicked = new List<string>();
                IEnumerator routine(params object[] _args)
                {
                    clicked.Add("routine");
                    yield break;
                }
                box.Show("one", "A", () => clicked.Add("single"));
                Assert.True(box.SingleButton.gameObject.activeSelf);
                Assert.False(box.OkButton.gameObject.activeSelf);
                Assert.Equal("A", box.buttonText.text);
                Assert.True(h.scene_.click("A"));
                Assert.False(box.gameObject.activeSelf);

                // each dialog calls its own callback only, not one that an earlier dialog was given
                box.Show("zero", "OK", routine, null);
                Assert.True(h.scene_.click("OK"));

                box.Show("two", "Y", "N", () => clicked.Add("ok"), () => clicked.Add("cancel"));
                Assert.False(box.SingleButton.gameObject.activeSelf);
                // screen() lists an open dialog as its text followed by each button in brackets.
                Assert.Contains("dialog: two [Y] [N]", h.scene_.screen());
                Assert.True(h.scene_.click("N"));
                // The order shows that each click ran exactly one callback.
                Assert.Equal(new[] { "single", "routine", "cancel" }, clicked);
            }
        }

        [Fact]
        public void textures_ui_shows_patch_texture_for_a_failed_picture_as_the_pictures_cycle()
        {
            using (var h = start_parts())
            {
                TexturesUI ui = h.scene_.textures_ui_;
                string picture = Path.Combine(h.root_, "1.jpg");
                File.WriteAllText(picture, "picture");
                // textureUrls is not public, so the test sets it by reflection before Show. The
                // first URL exists and the second does not.
                typeof(TexturesUI).GetField("textureUrls", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui,
                    new List<string> { new Uri(picture).AbsoluteUri, new Uri(Path.Combine(h.root_, "missing.jpg")).AbsoluteUri });

                ui.Show(true);
                Assert.True(ui.PatchTexture.gameObject.activeSelf);
                Assert.True(h.run_until(() => ui.WwwTextures[0].gameObject.activeSelf), h.log);
                Assert.False(ui.PatchTexture.gameObject.activeSelf);
                // The file holds text rather than a JPEG, yet a texture is still set.
                Assert.NotNull(ui.WwwTextures[0].texture);
                // Within 8 seconds the cycle reaches the missing picture, and the patch texture
                // covers for it with both picture slots hidden.
                Assert.True(h.run_until(() => ui.PatchTexture.gameObject.activeSelf, 8), h.log);
                Assert.False(ui.WwwTextures[0].gameObject.activeSelf);
                Assert.False(ui.WwwTextures[1].gameObject.activeSelf);
            }
        }

        [Theory]
        [InlineData(1920, 1080, 0.0f, 0.21875f, 1.0f, 0.5625f)]
        [InlineData(1080, 1920, 0.21875f, 0.0f, 0.5625f, 1.0f)]
        public void aspect_ratio_clip_crops_the_picture_to_the_screen(int _width, int _height, float _x, float _y, float _w, float _h)
        {
            // Set before the scene is built, because the rect is read right after start_parts. For
            // 1920x1080 the crop keeps 1080/1920 = 0.5625 of the height, offset by (1 - 0.5625) /
            // 2 = 0.21875. Portrait swaps the axes.
            Screen.width = _width;
            Screen.height = _height;
            using (var h = start_parts())
            {
                Rect rect = h.scene_.textures_ui_.PatchTexture.uvRect;
                Assert.Equal(new[] { _x, _y, _w, _h }, new[] { rect.x, rect.y, rect.width, rect.height });
            }
        }

        [Fact]
        public void messages_convert_to_english()
        {
            Assert.Equal("Retry", (string)Messages.data["CLICK_RETRY"]);
            // The format's {0} takes the size in MB, here 2.5.
            Assert.Equal("Download size 2.5M. Confirm to download", string.Format((string)Messages.data["WIFI_DOWNLOAD_TIPS"], 2.5f));
        }

        [Fact]
        public void multi_key_dictionary_creates_inner_tables_only_through_the_indexer()
        {
            var table = new MultiKeyDictionary<string, int, string>();
            // ContainsKey creates nothing, and the table stays empty.
            Assert.False(table.ContainsKey("bundle", 1));
            Assert.Empty(table);
            table["bundle"][1] = "md5";
            Assert.True(table.ContainsKey("bundle", 1));
            Assert.False(table.ContainsKey("bundle", 2));
            // Reading a missing key through the indexer adds an empty inner table, so Count is 2
            // while "other" is empty.
            Assert.Empty(table["other"]);
            Assert.Equal(2, table.Count);
        }

        [Fact]
        public void log_helper_times_a_key_once_until_it_ends()
        {
            using (var h = new Harness())
            {
                // Ending a key that was never begun logs nothing.
                LogHelper.EndRecordTime("load");
                Assert.Equal(string.Empty, h.log);
                LogHelper.BeginRecordTime("load");
                Thread.Sleep(30);
                // A second Begin for the same key is reported. The elapsed time of at least 30 ms
                // shows that the first start was kept.
                LogHelper.BeginRecordTime("load");
                Assert.Contains("重复的key：load", h.log);
                LogHelper.EndRecordTime("load");
                var match = System.Text.RegularExpressions.Regex.Match(h.log, @"\[RecordTime\]load: (\d+) 毫秒");
                Assert.True(int.Parse(match.Groups[1].Value) >= 30, h.log);
                // After End the key may be timed again, which adds a second record.
                LogHelper.BeginRecordTime("load");
                LogHelper.EndRecordTime("load");
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(h.log, @"\[RecordTime\]load").Count);
            }
        }

        [Fact]
        public void sd_card_path_comes_from_the_android_side()
        {
            using (var h = new Harness())
            {
                // The harness clears this variable again for the next test.
                Environment.SetEnvironmentVariable("ANDROID_SD_CARD", "/storage/emulated/0");
                Assert.Equal("/storage/emulated/0", InitTools.get_sd_card_path());
            }
        }
    }
}
