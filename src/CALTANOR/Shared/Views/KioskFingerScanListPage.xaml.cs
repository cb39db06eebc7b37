/*
 * Shows fingerprint scan progress as up to three images. Each new page instance advances a shared
 * static counter, and the counter decides which step that instance draws. Next builds a fresh page
 * to move on, and Cancel resets the counter and leaves for the scan screen.
 */
using System;
using FentaZa.Core.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFingerScanListPage : ContentPage
    {
        /// <summary>
        /// Static, so its value carries from one page instance to the next and picks the step each
        /// new page draws.
        /// </summary>
        private static int counter = 0;
        public KioskFingerScanListPage(int step)
        {
            InitializeComponent();
            BackgroundColor = Color.White;

            btnNext.Text = L10N.Localize("NextScan");

            Img01.Source = "";
            Img02.Source = "";
            Img03.Source = "";

            // Trace from zero: the first page shows no images and sets 1; each Next then shows
            // one, two and three images, and the last of these sets 4, which is reset to 0 below,
            // so the following page starts blank again.
            switch (counter)
            {
                case 0:
                    counter++;
                    break;
                case 1:
                    StepOne();
                    break;

                case 2:
                    StepTwo();
                    break;

                case 3:
                    StepTree();
                    break;
            }

            if (counter >= 4)
            {
                counter = 0;
            }
        }

        void btnCancel_Clicked(object sender, EventArgs e)
        {
            // The next scan list starts from its first step again.
            counter = 0;
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
                // Fingerprint input is disabled after the page swap, inside the same main-thread
                // call.
                App.DeviceService().DisableFingerPrint();
            });
        }

        private void btnNext_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new KioskFingerScanListPage(counter));
        }

        public void StepOne()
        {
            btnNext.Text = L10N.Localize("NextScan");

            Img01.Source = "fingerprint.png";
            Img02.Source = "";
            Img03.Source = "";

            counter++;
        }

        public void StepTwo()
        {
            btnNext.Text = L10N.Localize("NextScan");

            Img01.Source = "fingerprint.png";
            Img02.Source = "fingerprint.png";
            Img03.Source = "";

            counter++;
        }

        /// <summary>
        /// The final step shows all three images and switches the button text to the finish label.
        /// </summary>
        public void StepTree()
        {
            btnNext.Text = L10N.Localize("FinishScan");

            Img01.Source = "fingerprint.png";
            Img02.Source = "fingerprint.png";
            Img03.Source = "fingerprint.png";
            counter++;
        }
    }
}
