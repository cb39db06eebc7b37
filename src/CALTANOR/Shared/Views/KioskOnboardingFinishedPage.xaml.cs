/*
 * Confirmation page shown after onboarding, displaying the worker's name, first company and
 * today's date, then returning to the scan screen after four seconds or on tap.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Services;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskOnboardingFinishedPage : ContentPage
    {
        static ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskOnboardingFinishedPage.xaml.cs");

        public KioskOnboardingFinishedPage(DeviceUserData userData)
        {
            logger.Info("KioskOnboardingFinishedPage.ctor  ENTRY ");
          
            InitializeComponent();

            lblNameTxt.Text = userData.firstname + " " + userData.lastname;
            // Assumes at least one company; an empty or null companies list throws here.
            lblCompanyTxt.Text = userData.companies[0].name;
            lblVendorTxt.Text = System.DateTime.Now.ToString("dd/MM/yyy");

            this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });
      

            lblNameTxt.Text = userData.firstname + " " + userData.lastname;

            // Returning false makes the timer fire once. It is not cancelled by the tap handler,
            // so it still replaces MainPage when it fires.
            Device.StartTimer(TimeSpan.FromSeconds(4), () =>
            {
                    Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
                return false;
            });
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // On iOS the scan screen is set directly; other platforms wrap it in a NavigationPage.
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
