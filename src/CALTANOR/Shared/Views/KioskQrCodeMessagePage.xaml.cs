/*
 * Shows the outcome of a kiosk QR code scan as a full page: a check image and a thank-you naming
 * the user when the code was valid, or a red exclamation image and a request to contact an
 * administrator when it was not; the cancel button then returns to a fresh scan screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Locale;
using FentaZa.Core.Utilities;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskQrCodeMessagePage : ContentPage
    {
        OnboardingStatus _onboardingStatus;
        public KioskQrCodeMessagePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The onboarding status is read only in the valid branch, for its UserName.
        /// </summary>
        public KioskQrCodeMessagePage(bool isOK, OnboardingStatus obStatus)
        {
            InitializeComponent();

            BackgroundColor = Color.FromHex("0e5c70");

            _onboardingStatus = obStatus;

            if (isOK)
            {
                lblTitle.Text = L10N.Localize("ValidQrCode");
                imgTitle.Source = "kioskchecked.png";
                lblMessage.Text = L10N.Localize("ThankYou") + ", " + _onboardingStatus.UserName;
            }
            else
            {
                lblTitle.Text = L10N.Localize("InvalidQrCode");
                imgTitle.Source = "exclamationred.png";
                lblMessage.Text = L10N.Localize("ContactAdministratorForAssistance");
            }

        }

        void bntCancel_Clicked(object sender, EventArgs e)
        {
            // Both branches replace the application's root page, so this page is discarded rather
            // than popped; only non-iOS platforms wrap the scan screen in a NavigationPage.
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new KioskScanScreen(false, false);
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            }

        }

    }
}
