/*
 * Shows an error message, can return to the scan screen by itself after a delay, and opens an
 * about dialog when the about area is tapped.
 */
using FentaZa.Core.Locale;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskErrorScreen : ContentPage
    {
        public KioskErrorScreen(string errorMessage, bool timeout, bool enableDevices = false)
        {
            InitializeComponent();
            lblError.Text = errorMessage;
           
            if (timeout){
                // Returning false makes the timer fire only once; ten seconds later the scan
                // screen replaces the main page and receives enableDevices.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    Application.Current.MainPage = new NavigationPage(new KioskScanScreen(enableDevices, false));
                    return false;
                 });
            }
           

            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DisplayAlert("About", App.GetAboutInfo(), "Close");
                })
            });
        }
    }
}
