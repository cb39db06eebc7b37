/*
 * Shows the prompt to place a finger, with an About tap target. Cancel returns to the scan screen
 * and disables the fingerprint reader.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFingerStartScanPage : ContentPage
    {
        public KioskFingerStartScanPage()
        {
            InitializeComponent();
            BackgroundColor = Color.White;

            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DisplayAlert("About", App.GetAboutInfo(), "Close");
                })
            });

        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            // The main page is replaced first, and the reader is disabled afterwards inside the
            // same main-thread call.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage =
                    new NavigationPage(new KioskScanScreen());
                App.DeviceService().DisableFingerPrint();
            });
        }
    }

}
