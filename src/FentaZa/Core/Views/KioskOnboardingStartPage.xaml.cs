/*
 * The first page of kiosk onboarding. Cancel replaces the app's main page with a new
 * KioskScanScreen. A tap builds an OnboardingStatus with fixed sample values and shows
 * KioskQrCodeMessagePage for it. On iOS the new page becomes the main page directly; on other
 * platforms it is wrapped in a NavigationPage. Tapping the about area shows the about information.
 */
using System;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Shared.Views;
using FentaZa.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaZa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskOnboardingStartPage : ContentPage
    {
        public KioskOnboardingStartPage()
        {
            InitializeComponent();
            this.aboutList.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
            {
                Command = new Xamarin.Forms.Command(() =>
                    {
                        DisplayAlert("About", global::CALTANOR.Shared.App.GetAboutInfo(), "Close");
                    }
                ),
            });
        }

        private void bntCancel_Clicked(object sender, EventArgs e)
        {
                // Setting MainPage replaces the whole page stack instead of pushing a page, so
                // there is nothing to go back to.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    Xamarin.Forms.Application.Current.MainPage = new KioskScanScreen(false, false);
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
                }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            // Only the user name and both badge flags are set. The QR code and photo stay null,
            // and the three fingerprint steps keep their constructor defaults.
            OnboardingStatus onboardingStatus = new OnboardingStatus();
            onboardingStatus.UserName = "Peter Pan";
            onboardingStatus.isBageIN = true;
            onboardingStatus.isBagedStatusOK = true;

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                Xamarin.Forms.Application.Current.MainPage = new KioskQrCodeMessagePage(isOK: true, obStatus: onboardingStatus);
            }
            else
            {
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new KioskQrCodeMessagePage(isOK: true, obStatus: onboardingStatus));
            }
        }

    }
}
