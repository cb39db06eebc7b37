/*
 * Photo confirmation step of onboarding: cancel returns to the scan screen and retake goes back to
 * the photo page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskOnboardingPhotoConfirmationPage : ContentPage
    {
        public KioskOnboardingPhotoConfirmationPage()
        {
            InitializeComponent();
            this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });
        }

        void bntCancel_Clicked(object sender, System.EventArgs e)
        {
            // iOS gets the bare page while other platforms get it inside a NavigationPage, the
            // same split used by the other onboarding pages.
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new KioskScanScreen(false, false);
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            }

        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {

        }

        void bntRetake_Clicked(object sender, System.EventArgs e)
        {
            // Retake builds a fresh photo page rather than returning to an earlier instance.
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new KioskOnboardingPhotoPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskOnboardingPhotoPage());
            }
        }
    }
}
