/*
 * Error page shown for network problems, with an optional message and a retry button that returns
 * to the scan screen once a connection exists.
 */
using System;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskNetworkErroPage : ContentPage
    {
        
        public KioskNetworkErroPage()
        {
            InitializeComponent();
            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });
        }

        public KioskNetworkErroPage(String mess)
        {
            InitializeComponent();
            lblError.Text = mess;
            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });
        }

        void btnRetry(object sender, System.EventArgs e)
        {
            // With no connection the tap does nothing and the page stays; when connected, the main
            // timer is restarted before the scan screen is shown.
            if(CrossConnectivity.Current.IsConnected)
            {
                App.StartMainTimer();
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            }
        }
    }
}
