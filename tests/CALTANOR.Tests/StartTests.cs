/*
 * Checks that a fresh launch lands on the PIN page and shows both the PIN entry field and the
 * validate button.
 */
using Xunit;

namespace CALTANOR.Tests
{
    public class StartTests
    {
        [Fact]
        public void Launching_the_app_shows_the_pin_page()
        {
            using var phone = new Phone().Launch();

            var page = phone.WaitForPage("PinPage");

            Assert.Contains("textPinCode [entry]", page);
            Assert.Contains("buttonValidatePin [button]", page);
        }
    }
}
