/*
 * Shows the organization's agreement text in a web view and lets the user continue only after
 * switching on the agree control. GetContent fetches the text once during construction and keeps
 * it in agreementText. HandleAgree_Clicked later saves that same value, marks the last activated
 * pin as logged in, and replaces the root page based on the worker tag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    public partial class AgreementPage : ContentPage
    {
        public string agreementText { get; set; }
        private static FentaZa.Core.Interfaces.Services.ILogService logService =
            DependencyService.Get<FentaZa.Core.Interfaces.Services.ILogService>();
        public AgreementPage()
        {
            InitializeComponent();
            GetContent();
        }

        private void HandleAgree_Clicked(object sender, EventArgs e)
        {
            try
            {
                labelError.Text = "";
                labelError.IsVisible = false;
                // Saves the text loaded by GetContent. If the fetch came back blank, that is the
                // placeholder message, but the agree switch is then disabled.
                App.userInfoService().SaveAgreedmentText(agreementText, App.TokenService(), App.DeviceId());
                Entities.Pin pin = App.TokenService().GetLastActivatedPin();
                // When no pin has been activated, the null-conditional passes null instead of
                // throwing.
                App.SetPinCodeLogged(pin?.PinCode);
                // Vendor foremen go to the day-crew start page; every other worker tag goes to the
                // own-badge page.
                if (App.UserInfo().WorkerTagResult.Equals(Entities.Enums.WorkerTag.VendorForeman))
                {
                    // iOS gets the bare page, while other platforms wrap it in a NavigationPage.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new DayCrewStartPage();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new DayCrewStartPage());
                    }
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new OwnBadge();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new OwnBadge());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from saving, pin lookup or navigation leaves this page in place
                // and shows a localized error.
                labelError.Text = FentaZa.Core.Locale.L10N.Localize("ErrorSavingAgreement");
                labelError.IsVisible = true;
            }
            // Starts the app log whether or not saving succeeded.
            logService.StartAppLog();
        }

        private void Handle_Toggled(object sender, EventArgs e)
        {
            if (checkAgree.IsToggled == true)
            {
                buttonAgree.IsEnabled = true;
            }
            else
            {
                buttonAgree.IsEnabled = false;
            }
        }

        private void GetContent()
        {
            var source = new HtmlWebViewSource();
            agreementText = App.userInfoService().GetVacsAgreementText(App.UserInfo().OrganizationId, App.TokenService(), App.DeviceId());
            // The kiosk copy is stored before the blank check, so it keeps the raw fetched value
            // rather than the placeholder.
            App.SetKioskAgreementText(agreementText);
            if (string.IsNullOrWhiteSpace(agreementText))
            {
                agreementText = "The agreement text is empty, please contact suport";
                checkAgree.IsEnabled = false;
            }
            source.Html = agreementText;
            wvAgreementText.Source = source;
        }

    }
}
