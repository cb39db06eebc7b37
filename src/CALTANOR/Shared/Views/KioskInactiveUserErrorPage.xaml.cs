/*
 * Lists the reasons an inactive user cannot proceed, taken from a pipe-separated message, then
 * returns the kiosk to the scan screen after ten seconds.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class KioskInactiveUserErrorPage : ContentPage
    {
        private const string DELIMITER = "|";
        private const string MSG_REASON_NOT_PROVIDED = "Reason not provided";

        public KioskInactiveUserErrorPage(string errorString)
        {
            InitializeComponent();
            // Null or empty input shows a single default reason. Otherwise "A|B" becomes two rows,
            // and "A||B" produces an empty middle row.
            string[] errors = new string[] { MSG_REASON_NOT_PROVIDED };

            if (!string.IsNullOrEmpty(errorString))
            {
                errors = errorString.Split(DELIMITER[0]);
            }

            this.listView.ItemsSource = errors;

            // Returning false makes the timer fire once. The scan screen replaces MainPage even if
            // the user has moved on.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen());
                return false;
            });
        }
    }
}
