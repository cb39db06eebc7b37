/*
 * Shows the kiosk agreement as HTML and routes the user on agree, disagree or cancel, with
 * pageType choosing between two flows. Type 1 leads to the PIN page either way and records
 * acceptance only on agree. Any other type records an approval time on agree and otherwise leaves
 * for the scan or error screen.
 */
using FentaZa.Core.Locale;
using System;
using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
		public partial class KioskAgreemnetPage : ContentPage
		{
        private int pageType;
        public KioskAgreemnetPage(int type)
			{
				InitializeComponent();
            // Syncing is switched off here and is not switched back on anywhere in this class.
            App.AllowSyncing = false;
				SetAgreementText();
            pageType = type;
            // The new-onboarding label is hidden only for type 1.
            if (pageType == 1)
            {
                lblUserNewOnBoarding.IsVisible = false;
            }
        }

			private void SetAgreementText()
			{
				HtmlWebViewSource htmlSource = new HtmlWebViewSource();
				// The fetched text is stored in App before it is shown, so the stored copy matches
				// what the user sees.
				var content = App.KioskWorkerService().GetAgreementText().ToString();
            App.SetKioskAgreementText(content);
            htmlSource.Html = content;
				wvAgree.Source = htmlSource;
			}
        private void HandleAgree_Clicked(object sender, EventArgs e)
        {
            if (pageType == 1)
            {
                App.SetAgreementAcceptStatus();
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new PinPage();
                else
                    Application.Current.MainPage = new NavigationPage(new PinPage());
            }
            else
            {
                App.SetKioskAgreementApprovedTime();
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new KioskQrCodeScanPage();
                else
                    Application.Current.MainPage = new NavigationPage(new KioskQrCodeScanPage());
            }
        }

        private void HandleDisagree_Clicked(object sender, EventArgs e)
        {
            if (pageType == 1)
            {
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new PinPage();
                else
                    Application.Current.MainPage = new NavigationPage(new PinPage());
            }
            else
            {
                // Outside iOS the disagree path opens an error screen with its timeout on, and
                // that screen returns to the scan screen by itself after ten seconds.
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new KioskScanScreen(false, false);
                else
                    Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(L10N.Localize("ContactSupplierAlsaVio"), true));
            }
        }

        /// <summary>
        /// Cancel ignores pageType and always returns to the scan screen with both flags false.
        /// </summary>
        private void HandleCancel_Clicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
                Application.Current.MainPage = new KioskScanScreen(false, false);
            else
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
        }
    }
}
