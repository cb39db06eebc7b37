/*
 * Drives the app's Android side through a Phone, typing broadcasts, taps and network switches as
 * commands and reading each page's dump back in order. The receiver tests watch the shared log or
 * the screen, and the heartbeat test waits for a log line from the receiving app. The renderer
 * test needs no Phone: it only checks registrations and field types by reflection. The last test
 * signs a user in and later takes the back-end down, so its steps depend on order.
 */
using System.Linq;
using System.Reflection;
using CALTANOR.AndroidApp;
using CALTANOR.Shared.Views;
using FentaZa.Core;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;
using Xunit;

namespace CALTANOR.Tests
{
    /// <summary>The app's Android side: its receivers, status reports, entry renderer, hidden
    /// settings and network changes.</summary>
    public class AndroidTests
    {
        /// <summary>
        /// The test appends "false" or "true" as the value of the extra, which decides whether the
        /// app ends.
        /// </summary>
        const string Settings = "broadcast com.cytezo.bootstrap.ANDROID_THINGS_SETTINGS_REQUEST showAndroidThingsSettings=";
        /// <summary>
        /// An explicit broadcast to the receiver's component; the test adds the isNetworkValid
        /// extra or leaves it out.
        /// </summary>
        const string NetworkMask = "broadcast com.cytezo.vacs/com.cytezo.vacs.NetworkMaskReceiver";

        [Fact]
        public void The_admin_switch_broadcast_ends_the_app_only_when_it_asks_for_the_settings()
        {
            using var phone = new Phone().Launch();
            phone.WaitForPage("PinPage");

            // WaitForFirst returns whichever line comes first, so a process-end line before the
            // re-shown page fails the assertion.
            phone.Do(Settings + "false");
            phone.Do("show");
            Assert.Equal("== PinPage", phone.WaitForFirst(new[] { "[android] app process ended", "== " }));

            phone.Do(Settings + "true");
            phone.WaitFor("[android] app process ended");
        }

        [Fact]
        public void An_explicit_broadcast_reaches_the_network_mask_receiver_which_logs_its_case()
        {
            using var phone = new Phone().Launch();
            phone.WaitForPage("PinPage");

            phone.Do(NetworkMask + " isNetworkValid=false");
            // The receiver writes to the log, not the screen, so the test polls Log instead of
            // waiting for a screen line.
            phone.WaitUntil(() => phone.Log.Contains("OnReceive  currentNetworkValid && !newNetworkValid do nothing"), "the invalid network's log line", 30);
            phone.Do(NetworkMask);
            phone.WaitUntil(() => phone.Log.Contains("OnReceive  currentNetworkValid && newNetworkValid do nothing"), "the valid network's log line", 30);
        }

        [Fact]
        public void A_running_kiosk_reports_its_status_to_the_heartbeat_app()
        {
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();

            // Given 100 seconds, well above the 30-second default of the screen waits.
            phone.WaitFor("[heartbeat] com.cytezo.heartbeatservice.VacsStatusReceiver got com.cytezo.vacs.STATUS", 100);
        }

        [Fact]
        public void The_pin_and_passcode_entries_are_my_entries_which_the_custom_entry_renderer_draws()
        {
            // Initialises Forms so that the registrar holds the renderer registrations without a
            // running app.
            Xamarin.Forms.Forms.Init(null, null);

            Assert.Equal(typeof(CustomEntry), Registrar.Registered.GetHandlerType(typeof(MyEntry)));
            // GetField returns null for a renamed field, and the test then fails with a null
            // reference rather than a clear mismatch.
            var fields = BindingFlags.NonPublic | BindingFlags.Instance;
            Assert.Equal(typeof(MyEntry), typeof(PinPage).GetField("textPinCode", fields).FieldType);
            Assert.Equal(typeof(MyEntry), typeof(PinPage).GetField("textUserName", fields).FieldType);
            Assert.Equal(typeof(MyEntry), typeof(EEPasswordPage).GetField("textPasswordCode", fields).FieldType);
        }

        [Fact]
        public void Twenty_quick_taps_and_the_passcode_open_the_settings_whose_button_returns_to_the_pin_page()
        {
            using var phone = new Phone().Launch();
            phone.WaitForPage("PinPage");

            // Nineteen taps must not open anything; the re-shown page proves the PIN page is still
            // up before the twentieth tap.
            for (var i = 0; i < 19; i++)
                phone.Do("tap tapArea");
            phone.Do("show");
            Assert.Equal("== PinPage", phone.WaitFor("== "));
            phone.Do("tap tapArea");
            Assert.DoesNotContain("labelPinStatus", phone.WaitForPage("EEPasswordPage"));

            // 13828 is refused and leaves the passcode page up; 13827 is accepted and opens the
            // settings.
            phone.Do("type textPasswordCode 13828");
            phone.Do("tap buttonValidatePin");
            phone.Do("show");
            Assert.Equal("== EEPasswordPage", phone.WaitFor("== "));
            phone.Do("type textPasswordCode 13827");
            phone.Do("tap buttonValidatePin");
            phone.WaitForPage("SettingPage");
            phone.Do("tap btnBack");
            phone.WaitForPage("PinPage");
        }

        [Fact]
        public void Network_changes_reset_the_pin_page_until_someone_signs_in_and_the_network_error_retries_only_when_connected()
        {
            using var phone = new Phone().Launch();
            phone.WaitForPage("PinPage");
            phone.Do("type textPinCode 12");
            phone.Do("network off");
            // Switching the network off re-shows the PIN page with the typed digits cleared.
            Assert.Contains("textPinCode [entry] \"\"", phone.WaitForPage("PinPage"));
            phone.Do("network on");

            // Ana signs in, then is removed: her next badge returns to the PIN page, signed in.
            phone.ActivatePersonal("123456789", "ana.diaz@example.com");
            phone.WaitForPage("OwnBadge");
            // Removes the user whose Id is PhoneTests.Ana from the server's data while she is
            // signed in.
            phone.EditData(data => ((JArray)data["Users"]).First(u => (string)u["Id"] == PhoneTests.Ana).Remove());
            phone.Do("tap btnIn");
            // The count changes without a page change, so the page is shown again until it reads
            // "0: IN".
            phone.ShowUntil("OwnBadge", "0: IN");
            phone.Do("tap btnOut");
            phone.WaitForPage("PinPage");

            // The kiosk PIN while the back-end is down.
            phone.Server.BackEndDown = true;
            phone.Do("type textPinCode 1234");
            phone.Do("tap buttonValidatePin");
            Assert.Contains("lblError \"ERROR: Network not connect\"", phone.WaitForPage("KioskNetworkErroPage"));
            phone.Do("network off");
            phone.Do("tap buttonRetry");
            phone.Do("network on");
            phone.Do("show");
            // The retry tapped while offline did nothing, so the error page stays up after the
            // network returns.
            Assert.Equal("== KioskNetworkErroPage", phone.WaitFor("== "));

            phone.Server.BackEndDown = false;
            phone.Do("tap buttonRetry");
            phone.WaitForPage("KioskScanScreen");
        }
    }
}
