/*
 * Photo step of onboarding: cancel leads back to the scan screen and a tap moves on to the photo
 * confirmation page, each set as the new MainPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskOnboardingPhotoPage : ContentPage
    {
        public KioskOnboardingPhotoPage()
        {
            InitializeComponent();
            this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });
        }

        /// <summary>
        /// Cancel leaves the onboarding flow by replacing MainPage rather than popping a navigation
        /// stack.
        /// </summary>
        void bntCancel_Clicked(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new KioskScanScreen(false, false);
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            }
        }

        /// <summary>
        /// A tap advances to confirmation; as elsewhere, only non-iOS platforms wrap the page in a
        /// NavigationPage.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new KioskOnboardingPhotoConfirmationPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskOnboardingPhotoConfirmationPage());
            }
        }
    }
}
