/*
 * Takes new workers through kiosk onboarding: agreement, then QR code, then, when badge onboarding
 * is on, a badge, finger enrolment and a photo from the camera broadcast. The helpers chain in
 * that order, each waiting for the page the next step needs. Tests check the finished page and the
 * "worker" record the server received, and the failure paths check that each ends on an error
 * screen or back at scanning with nothing sent.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CALTANOR.Tests
{
    public class OnboardingTests
    {
        const string Carla = "235ad7cb-6856-4b7e-a5cf-2db98910a943";
        const string Dan = "80369061-3823-4b02-9d98-ec2601ee3a86";

        /// <summary>
        /// The QR payload of a new worker: the given id and first name, last name Kim, and one
        /// company, id 2.
        /// </summary>
        static string NewWorker(string id, string first) =>
            "qr {\"id\":\"" + id + "\",\"firstname\":\"" + first + "\",\"lastname\":\"Kim\",\"companies\":[{\"id\":\"2\",\"name\":\"Birchwood Site Crew\"}]}";

        static void StartOnboarding(Phone phone)
        {
            phone.Do("tap bntIamNew");
            Assert.Contains("Site access agreement", phone.WaitForPage("KioskAgreemnetPage"));
        }

        /// <summary>A kiosk that onboards by badge, finger and photo, activated.</summary>
        static Phone RfidOnboardingKiosk()
        {
            var phone = new Phone();
            // The scan-type flags are strings in the config, so badge onboarding is switched on
            // with "true", not a boolean.
            phone.EditData(data => data["Kiosks"][0]["Config"]["ScanTypes"]["isOnboardingRfid"] = "true");
            phone.Launch();
            phone.ActivateKiosk();
            return phone;
        }

        /// <summary>Agrees and shows the worker's QR code.</summary>
        static void ScanAfterAgreeing(Phone phone, string qr)
        {
            StartOnboarding(phone);
            phone.Do("tap buttonAgree");
            phone.WaitForPage("KioskQrCodeScanPage");
            phone.Do(qr);
        }

        /// <summary>Agrees, shows a new worker's QR code and skips the badge, up to the finger enrolment.</summary>
        static void ToEnrolment(Phone phone, string id, string first)
        {
            ScanAfterAgreeing(phone, NewWorker(id, first));
            phone.WaitForPage("KioskRfidPage");
            // Tapping labelPinCode skips the badge and moves on to finger enrolment.
            phone.Do("tap labelPinCode");
            phone.WaitForPage("KioskFingerScanWelcomePage");
        }

        [Fact]
        public void A_new_worker_onboards_by_qr_code_and_clocks_in_after_the_next_sync()
        {
            const string jo = "5b6c7d8e-9f0a-4b1c-8d2e-3f4a5b6c7d8e";
            using var phone = new Phone().Launch();
            phone.ActivateKiosk();

            ScanAfterAgreeing(phone, NewWorker(jo, "Jo"));
            // Badge onboarding is off on this kiosk, so the QR code leads straight to the finished
            // page.
            Assert.Contains("lblCompanyTxt \"Birchwood Site Crew\"", phone.WaitForPage("KioskOnboardingFinishedPage"));
            phone.WaitForPage("KioskScanScreen");
            Assert.Contains(phone.Server.Received, r => r.Kind == "worker" && r.Fields["ProfileManageId"] == jo && r.Fields["OrganizationId"] == "2");

            // Waits for the worker sync to reach the reader before Jo's QR code is shown.
            phone.WaitForWorker(Carla);
            phone.Do("qr {\"id\":\"" + jo + "\"}");
            phone.WaitForPage("KioskRfidInOutPage");
            phone.Do("tap bntIn");
            Assert.Contains("lblCompanyTxt \"Birchwood Site Crew\"", phone.WaitForPage("KioskRfidConfirmation"));

            phone.WaitForPage("KioskScanScreen");
            phone.Do("qr {\"id\":\"" + Dan + "\"}");
            phone.WaitForPage("KioskSelectVendorPage");
            phone.Do("tap bntIamNew");
            phone.WaitForPage("KioskQrCodeScanPage");
        }

        [Fact]
        public void A_new_worker_onboards_by_badge_finger_enrolment_and_photo()
        {
            const string kai = "6c7d8e9f-0a1b-4c2d-9e3f-4a5b6c7d8e9f";
            using var phone = RfidOnboardingKiosk();
            var photo = Path.Combine(Path.GetDirectoryName(phone.DataFile), "photo.jpg");
            // Writes a small image file beside the data file for the camera broadcast to hand
            // over.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5, 6, 7, 8, 0xFF, 0xD9 });

            ScanAfterAgreeing(phone, NewWorker(kai, "Kai"));
            phone.WaitForPage("KioskRfidPage");
            // Badge with facility code 77 and number 1234, both checked in the worker record
            // below.
            phone.Do("card 77 1234");
            phone.WaitForPage("KioskFingerScanWelcomePage");
            phone.Do("enroll tmpl-kai");
            phone.WaitFor("[camera] opened");
            // The "@" before the path tells the broadcast command to pass the file as imageData.
            phone.Do("broadcast com.cytezo.camera.FINISHED imageData=@" + photo);

            Assert.Contains("lblNameTxt \"Kai Kim\"", phone.WaitForPage("KioskOnboardingFinishedPage"));
            var worker = phone.Server.Received.Single(r => r.Kind == "worker");
            Assert.Equal(kai, worker.Fields["ProfileManageId"]);
            Assert.Equal("77", worker.Fields["FacilityCode"]);
            Assert.Equal("1234", worker.Fields["Rfid"]);
            Assert.Equal("tmpl-kai", worker.Fields["FingerPrintIdentity"]);
            Assert.Equal("20", worker.Fields["WorkerImageLength"]);
            // The enrolled template stays on the reader once onboarding is finished.
            Assert.Equal("tmpl-kai", phone.Device.Templates[kai]);
        }

        [Fact]
        public void Declining_cancelling_existing_workers_failed_enrolments_cancelled_photos_and_revoked_kiosks_end_onboarding()
        {
            const string lea = "7d8e9f0a-1b2c-4d3e-8f4a-5b6c7d8e9f0a";
            using var phone = RfidOnboardingKiosk();
            // A camera answer with no camera session open is ignored.
            phone.Do("broadcast com.cytezo.camera.FINISHED");

            StartOnboarding(phone);
            phone.Do("tap buttonDisagree");
            Assert.Contains("Please contact your supplier", phone.WaitForPage("KioskErrorScreen"));
            // The disagree error returns to scanning within 20 seconds.
            phone.WaitForPage("KioskScanScreen", 20);

            StartOnboarding(phone);
            phone.Do("tap buttonCancel");
            phone.WaitForPage("KioskScanScreen");

            // Carla already exists, so her QR code ends onboarding with an error.
            ScanAfterAgreeing(phone, "qr {\"id\":\"" + Carla + "\",\"firstname\":\"Carla\"}");
            Assert.Contains("This worker already exists.", phone.WaitForPage("KioskErrorScreen"));
            phone.WaitForPage("KioskScanScreen", 20);

            ToEnrolment(phone, lea, "Lea");
            phone.Do("enroll-fail");
            Assert.Contains("Enrolment failed.", phone.WaitForPage("KioskErrorScreen"));
            phone.WaitForPage("KioskScanScreen", 20);

            ToEnrolment(phone, lea, "Lea");
            phone.Do("enroll tmpl-lea");
            phone.WaitFor("[camera] opened");
            // Enrolment has stored the template on the reader before the photo.
            Assert.True(phone.Device.Templates.ContainsKey(lea));
            // A camera answer with no image cancels onboarding: the reader drops the template and
            // no worker record is sent.
            phone.Do("broadcast com.cytezo.camera.FINISHED");
            phone.WaitForPage("KioskScanScreen");
            phone.WaitUntil(() => !phone.Device.Templates.ContainsKey(lea), "the template's removal");
            Assert.DoesNotContain(phone.Server.Received, r => r.Kind == "worker");

            phone.EditData(data => data["Kiosks"][0]["Enabled"] = false);
            phone.Launch();
            phone.WaitForPage("KioskScanScreen");
            phone.Do("tap bntIamNew");
            phone.WaitFor("[alert] Warning: The kiosk is disabled.");
            phone.Do("answer Close");
            phone.WaitForPage("PinPage");
        }
    }
}
