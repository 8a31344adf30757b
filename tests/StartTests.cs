/*
 * Drives start-up before any patching: an SDK initialisation failure, and the storage permission
 * request with its grant, deny and never-ask answers. These are chosen through the
 * ANDROID_SDK_INIT and ANDROID_PERMISSION environment variables. Each test runs the harness loop
 * until a dialog or the logo shows, clicks buttons by label and checks the screen text and the
 * log.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SDK's initialisation and the storage permission, before the patch starts.
    /// </summary>
    public class StartTests
    {
        private static int count(Harness _h, string _text)
        {
            // Regex.Escape is needed because the markers contain brackets and parentheses that
            // would otherwise be read as regex syntax; the result is the number of non-overlapping
            // occurrences.
            return Regex.Matches(_h.log, Regex.Escape(_text)).Count;
        }

        /// <summary>
        /// Starts with storage permission not yet granted, and clicks the permission logo once it shows.
        /// </summary>
        private static void ask_permission(Harness _h, string _answer)
        {
            Environment.SetEnvironmentVariable("ANDROID_PERMISSION", _answer);
            _h.start();
            Assert.True(_h.run_until(() => _h.scene_.permission_logo_.activeSelf), _h.log);
            // The patch UI stays hidden while the permission logo is up.
            Assert.False(_h.scene_.patch_ui_.gameObject.activeSelf);
            Assert.True(_h.scene_.click("Permission"));
        }

        [Fact]
        public void sdk_init_failure_shows_its_dialog_and_retry_initialises_again()
        {
            using (var h = new Harness())
            {
                Environment.SetEnvironmentVariable("ANDROID_SDK_INIT", "fail");
                h.start();
                Assert.True(h.run_until(() => h.dialog_shows("Initialization failed!(ERROR CODE：60001)")), h.log);
                Assert.Contains("[Retry]", h.scene_.screen());
                Assert.True(h.scene_.click("Retry"));
                // Retry runs init a second time, so both the failure line and the [Activity](init)
                // line appear twice, once per attempt.
                Assert.True(h.run_until(() => count(h, "[EmaSdkInitEntiy](OnInitFail)") == 2), h.log);
                Assert.Equal(2, count(h, "[Activity](init)"));
            }
        }

        [Fact]
        public void permission_logo_asks_and_granted_goes_on_to_the_patch()
        {
            using (var h = new Harness())
            {
                ask_permission(h, "grant");
                Assert.True(h.run_until(() => h.dialog_shows("Download size")), h.log);
                Assert.False(h.scene_.permission_logo_.activeSelf);
            }
        }

        [Fact]
        public void permission_denied_offers_exit_and_retry()
        {
            using (var h = new Harness())
            {
                ask_permission(h, "deny");
                Assert.True(h.run_until(() => h.dialog_shows("The game execution needs")), h.log);
                Assert.Contains("[EXIT] [Retry]", h.scene_.screen());
                h.scene_.click("Retry");
                // Retry asks again, so requstePermission is logged twice and the same denial
                // dialog returns.
                Assert.True(h.run_until(() => count(h, "[Activity](requstePermission)") == 2 && h.dialog_shows("The game execution needs")), h.log);
                h.scene_.click("EXIT");
                Assert.True(h.run_until(() => PlayerLoop.isQuitting));
            }
        }

        [Fact]
        public void never_ask_again_offers_the_settings()
        {
            using (var h = new Harness())
            {
                ask_permission(h, "never");
                Assert.True(h.run_until(() => h.dialog_shows("Please go to [Settings]")), h.log);
                Assert.Contains("[EXIT] [GO]", h.scene_.screen());
                h.scene_.click("GO");
                Assert.Contains("[Activity](goPermissionSetting)", h.log);
                // GO calls into the settings activity and closes the message box.
                Assert.False(h.scene_.message_box_ui_.gameObject.activeSelf);
            }
        }
    }
}
