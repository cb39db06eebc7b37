/*
 * Runs a kiosk through Phone: the kiosk PIN is activated, and the test waits until the worker sync
 * has put a template on the reader. Then workers are identified by QR code, finger or badge. Some
 * tests edit the kiosk's config or the worker list in the data file before a launch or relaunch,
 * which is what makes the server serve the change. Each test then reads the pages that follow and,
 * where events matter, what the server received.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALTANOR.Tests
{
    public class KioskTests
    {
        const string Carla = "235ad7cb-6856-4b7e-a5cf-2db98910a943"; // organization 1, badge 123/45678, template tmpl-carla
        const string Dan = "80369061-3823-4b02-9d98-ec2601ee3a86";   // organizations 1 and 2
        const string Ema = "6873b6c4-8a1b-4a3e-9277-be6c8fe1ff2f";   // inactive
        /// <summary>
        /// Finn is in the shipped data file; one test deletes him from the server to check that the
        /// removal syncs.
        /// </summary>
        const string Finn = "fc58c864-481c-4082-8e81-d1122a67167c";

        /// <summary>
        /// Builds the "qr" command with a JSON payload holding only the worker id.
        /// </summary>
        static string Qr(string id) => "qr {\"id\":\"" + id + "\"}";

        [Fact]
        public void A_qr_code_clocks_a_worker_in_or_out_for_their_organization_and_the_event_reaches_the_server()
        {
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();
            // Waiting for Dan, not Carla, ensures that both workers used below have synced.
            phone.WaitForWorker(Dan);

            phone.Do(Qr(Carla));
            phone.WaitForPage("KioskRfidInOutPage");
            phone.Do("tap bntIn");
            var confirmation = phone.WaitForPage("KioskRfidConfirmation");
            Assert.Contains("lblNameTxt \"Carla Nunez\"", confirmation);
            Assert.Contains("lblActionTxt \"IN\"", confirmation);
            phone.WaitForPage("KioskScanScreen");

            phone.Do(Qr(Dan));
            // Dan belongs to two organizations, so a vendor list appears; entry 1 is Birchwood
            // Site Crew, organization 2 on the server.
            Assert.Contains("1: Birchwood Site Crew", phone.WaitForPage("KioskSelectVendorPage"));
            phone.Do("select ListVendor 1");
            phone.WaitForPage("KioskRfidInOutPage");
            phone.Do("tap bntOut");
            Assert.Contains("lblCompanyTxt \"Birchwood Site Crew\"", phone.WaitForPage("KioskRfidConfirmation"));

            // The relaunch is what lets the two stored events reach the server; the wait then
            // counts "kiosk-" records until there are two.
            phone.Launch();
            phone.WaitUntil(() => phone.Server.Received.Count(r => r.Kind.StartsWith("kiosk-")) == 2, "the event sync");
            Assert.Contains(phone.Server.Received, r => r.Kind == "kiosk-in" && r.Fields["ProfileManageId"] == Carla && r.Fields["OrganizationId"] == "1");
            Assert.Contains(phone.Server.Received, r => r.Kind == "kiosk-out" && r.Fields["ProfileManageId"] == Dan && r.Fields["OrganizationId"] == "2");
        }

        [Fact]
        public void A_finger_on_the_reader_identifies_the_worker_to_clock_in()
        {
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();
            phone.WaitForWorker(Carla);

            // A Device command: the reader reports a match for template tmpl-carla.
            phone.Do("finger tmpl-carla");
            phone.WaitForPage("KioskFingerScanningPage");
            phone.WaitForPage("KioskRfidInOutPage");
            phone.Do("tap bntIn");

            var confirmation = phone.WaitForPage("KioskRfidConfirmation");
            Assert.Contains("lblNameTxt \"Carla Nunez\"", confirmation);
            Assert.Contains("lblCompanyTxt \"Alder Field Services\"", confirmation);
        }

        [Fact]
        public void An_rfid_badge_identifies_the_worker_to_clock_out()
        {
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();
            phone.WaitForWorker(Carla);

            // Facility code 123 and badge number 45678 match Carla's badge in the data file.
            phone.Do("card 123 45678");
            phone.WaitForPage("KioskRfidInOutPage");
            phone.Do("tap bntOut");

            var confirmation = phone.WaitForPage("KioskRfidConfirmation");
            Assert.Contains("lblNameTxt \"Carla Nunez\"", confirmation);
            Assert.Contains("lblActionTxt \"OUT\"", confirmation);
        }

        [Fact]
        public void Workers_added_and_removed_on_the_server_reach_the_kiosk_with_the_next_sync()
        {
            const string hana = "0b1f6a2e-5c3d-4e8f-9a7b-1c2d3e4f5a6b";
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();
            phone.WaitForWorker(Finn);

            phone.EditData(data =>
            {
                var workers = (JArray)data["Workers"];
                workers.First(w => (string)w["Id"] == Finn).Remove();
                // new JArray(2) is an array holding the single organization 2, not an empty array
                // of size two.
                workers.Add(new JObject { ["Id"] = hana, ["FirstName"] = "Hana", ["LastName"] = "Lind", ["Rfid"] = 0, ["FacilityCode"] = 0,
                    ["FingerPrintIdentity"] = "tmpl-hana", ["Active"] = true, ["Message"] = null, ["Organizations"] = new JArray(2) });
            });
            // The relaunch makes the kiosk sync again and pick up the edited worker list.
            phone.Launch();
            phone.WaitForPage("KioskScanScreen");
            phone.WaitForWorker(hana);
            // The reader must also lose Finn's template, not just gain Hana's.
            phone.WaitUntil(() => !phone.Device.Templates.ContainsKey(Finn), "the removal of Finn");

            phone.Do(Qr(hana));
            Assert.Contains("lblInOto", phone.WaitForPage("KioskRfidInOutPage"));
            phone.Do("tap bntCancel");
            phone.WaitForPage("KioskScanScreen");
            phone.Do(Qr(Finn));
            // Finn's id is no longer known, so his QR code shows the not-found error.
            Assert.Contains("Worker not found!", phone.WaitForPage("KioskErrorScreen"));
        }

        [Fact]
        public void Bad_codes_unknown_inactive_and_companyless_workers_and_unmatched_fingers_show_their_screen_then_scanning()
        {
            const string ivan = "3c4d5e6f-7a8b-4c9d-8e0f-1a2b3c4d5e6f";
            // Not launched yet, so the data edit below is in place before the kiosk's first sync.
            using var phone = new Phone();
            // Ivan has no organizations and an empty finger template, which drives the "Company
            // not found!" case.
            phone.EditData(data => ((JArray)data["Workers"]).Add(new JObject { ["Id"] = ivan, ["FirstName"] = "Ivan", ["LastName"] = "Roe",
                ["Rfid"] = 0, ["FacilityCode"] = 0, ["FingerPrintIdentity"] = "", ["Active"] = true, ["Message"] = null, ["Organizations"] = new JArray() }));
            phone.Launch();
            phone.ActivateKiosk();
            phone.WaitForWorker(ivan);

            // Each case pairs a command with the page it opens and a text on that page, and each
            // must then return to the scan screen within 20 seconds.
            foreach (var (command, page, shown) in new[]
            {
                ("qr-bad", "KioskErrorScreen", "Invalid QR Code"),
                (Qr("9d9d9d9d-0000-4000-8000-000000000000"), "KioskErrorScreen", "Worker not found!"),
                (Qr(Ema), "KioskInactiveUserErrorPage", "Your site safety training has expired."),
                (Qr(ivan), "KioskErrorScreen", "Company not found!"),
                ("nomatch", "KioskErrorScreen", "No match found."),
            })
            {
                phone.Do(command);
                Assert.Contains(shown, phone.WaitForPage(page));
                phone.WaitForPage("KioskScanScreen", 20);
            }
        }

        [Fact]
        public void The_badge_button_leaves_the_onboarding_default_for_scanning_and_about_shows_the_version()
        {
            using var phone = new Phone();
            // With the default mode set to onboarding, the page named KioskScanScreen first shows
            // the onboarding prompt.
            phone.EditData(data => data["Kiosks"][0]["Config"]["DefaultMode"] = "Onboarding");
            phone.Launch();

            Assert.Contains("Tap the screen to onboard as a new user", phone.ActivateKiosk());
            phone.Do("tap bntBadge");
            Assert.Contains("imgQrCode [image kioskQrCode.png]", phone.WaitForPage("KioskScanScreen"));

            phone.Do("tap aboutList");
            Assert.Contains("Version: 1.0", phone.WaitFor("[alert] About"));
        }

        [Fact]
        public void After_an_error_a_primary_scan_kiosk_shows_every_method_for_ten_seconds_then_only_the_primary()
        {
            using var phone = new Phone();
            phone.EditData(data => data["Kiosks"][0]["Config"]["PrimaryScan"] = "QR Code Scan");
            phone.Launch();
            // With QR as the primary scan, the first scan screen offers no finger image.
            Assert.DoesNotContain("imgFinger", phone.ActivateKiosk());

            phone.Do("qr-bad");
            phone.WaitForPage("KioskErrorScreen");
            // Right after the error, the scan screen offers every method, the finger included.
            Assert.Contains("imgFinger", phone.WaitForPage("KioskScanScreen", 20));
            // The page is shown again until the QR-only prompt returns, and by then the finger
            // image must be gone.
            Assert.DoesNotContain("imgFinger", phone.ShowUntil("KioskScanScreen", "Please scan your QR code", 20));
        }

        [Fact]
        public void A_kiosk_outside_its_company_network_shows_the_network_error()
        {
            using var phone = new Phone();
            // A company network the test machine is not on, so the kiosk's network check fails.
            phone.EditData(data => data["Kiosks"][0]["Config"]["CompanyNetwork"] = "10.99.99.0");
            phone.Launch();
            phone.ActivateKiosk();

            // Allows 90 seconds for the network check to show its error.
            Assert.Contains("Network is invalid", phone.WaitForPage("KioskErrorScreen", 90));
        }
    }
}
