/*
 * Tests PIN entry on a freshly launched phone: a kiosk PIN, a first personal PIN that leads
 * through the agreement, restarts with a stored PIN, and rejected input. Activate takes the PIN
 * and, for personal PINs, an email. The assertions read the page text and the requests recorded by
 * phone.Server.
 */
using System.Linq;
using Xunit;

namespace CALTANOR.Tests
{
    public class PinTests
    {
        [Fact]
        public void A_kiosk_pin_opens_the_scan_screen_with_the_configured_scan_methods()
        {
            using var phone = new Phone().Launch();

            // Activate with no email leads to the kiosk scan screen, which shows one image per
            // configured scan method.
            phone.Activate("1234");

            var page = phone.WaitForPage("KioskScanScreen");
            Assert.Contains("lblScan \"Please scan one of the following:\"", page);
            Assert.Contains("imgIdBadge [image kioskIdBadge.png]", page);
            Assert.Contains("imgFinger [image kioskfinger.png]", page);
            Assert.Contains("imgQrCode [image kioskQrCode.png]", page);
        }

        [Fact]
        public void A_first_personal_pin_shows_the_agreement_and_agreeing_opens_the_badge_page()
        {
            using var phone = new Phone().Launch();

            phone.Activate("123456789", "ana.diaz@example.com");

            // Agree is tapped only after the checkbox is checked, and agreeing must post an
            // agreement record that carries the entered email.
            Assert.Contains("Alder Field Services: app agreement", phone.WaitForPage("AgreementPage"));
            phone.Do("toggle checkAgree");
            phone.Do("tap buttonAgree");
            Assert.Contains("lbWellcome \"Hi Ana Diaz\"", phone.WaitForPage("OwnBadge"));
            Assert.Contains(phone.Server.Received, r => r.Kind == "agreement" && r.Fields["Email"] == "ana.diaz@example.com");
        }

        [Fact]
        public void A_restart_resumes_the_stored_pin_online_and_offline()
        {
            using var phone = new Phone().Launch();
            phone.Activate("123456789", "ana.diaz@example.com");
            phone.WaitForPage("AgreementPage");
            phone.Do("toggle checkAgree");
            phone.Do("tap buttonAgree");
            phone.WaitForPage("OwnBadge");

            // Each relaunch passes through the PIN page and then resumes on the badge page; the
            // second relaunch comes after Server.Stop, so resuming does not need the server.
            phone.Launch();
            phone.WaitForPage("PinPage");
            Assert.Contains("Hi Ana Diaz", phone.WaitForPage("OwnBadge"));

            phone.Server.Stop();
            phone.Launch();
            phone.WaitForPage("PinPage");
            Assert.Contains("Hi Ana Diaz", phone.WaitForPage("OwnBadge"));
        }

        [Fact]
        public void Unknown_pins_wrong_emails_and_empty_pins_stay_on_the_pin_page()
        {
            using var phone = new Phone().Launch();

            // An unknown PIN and a known PIN with a wrong user name give two different messages.
            phone.Activate("99999");
            phone.ShowUntil("PinPage", "labelPinStatusOne \"Your login or password is invalid.\"");

            phone.Do("type textUserName someone@example.com");
            phone.Do("type textPinCode 123456789");
            phone.Do("tap buttonValidatePin");
            phone.ShowUntil("PinPage", "labelPinStatusOne \"Invalid user name or password.\"");

            // An empty PIN disables the validate button, and none of these failed attempts may
            // post an agreement.
            phone.Do("type textPinCode ");
            Assert.Contains("buttonValidatePin [button] \"\" (disabled)", phone.Show("PinPage"));
            Assert.DoesNotContain(phone.Server.Received, r => r.Kind == "agreement");
        }
    }
}
