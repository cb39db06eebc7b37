/*
 * Asks the user to confirm badging out the entire day crew. The answer is recorded in
 * App.IsConfirmedBadgeOut, and both choices then rebuild DayCrewMainPage as the root page.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    public partial class DayCrewConfirmPage : ContentPage
    {
        public DayCrewConfirmPage()
        {
            InitializeComponent();
            btnCancel.Text = FentaZa.Core.Locale.L10N.Localize("Cancel");
            btnSave.Text = FentaZa.Core.Locale.L10N.Localize("Save");

            // The prompt is assembled from four localized fragments. Padding spaces keep words
            // apart where spans meet, and the second fragment ends the first line.
            string info1 = FentaZa.Core.Locale.L10N.Localize("DoYouWantTo") + " ";
            string info2 = " " + FentaZa.Core.Locale.L10N.Localize("BADGEOUT") + " ";
            string info3 = FentaZa.Core.Locale.L10N.Localize("TheEntire");
            string info4 = " " + FentaZa.Core.Locale.L10N.Localize("DayCrew") + " ";

            FormattedString formattedTextLabel = new FormattedString();
            // All spans share one font, size and white colour; only the badge-out and day-crew
            // words are bold.
            formattedTextLabel.Spans.Add(new Span { Text = info1, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF") });
            formattedTextLabel.Spans.Add(new Span { Text = info2 + Environment.NewLine, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF"), FontAttributes = FontAttributes.Bold });
            formattedTextLabel.Spans.Add(new Span { Text = info3, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF") });
            formattedTextLabel.Spans.Add(new Span { Text = info4, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF"), FontAttributes = FontAttributes.Bold });
            labelInfo.FormattedText = formattedTextLabel;

            // On iOS both buttons are fixed at a width of 125.
            if (Device.RuntimePlatform == "iOS")
            {
                btnSave.WidthRequest = 125;
                btnCancel.WidthRequest = 125;
            }
        }

        private void CancelHandle_Clicked(object sender, EventArgs e)
        {
            App.IsConfirmedBadgeOut = false;
            Redirect();
        }

        private void SaveHandle_Clicked(object sender, EventArgs e)
        {
            App.IsConfirmedBadgeOut = true;
            Redirect();
        }

        /// <summary>
        /// DayCrewMainPage is built with no arguments, so the confirm or cancel choice reaches it
        /// only through App.IsConfirmedBadgeOut.
        /// </summary>
        private void Redirect()
        {
            // iOS sets the page directly, while other platforms wrap it in a NavigationPage.
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new DayCrewMainPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new DayCrewMainPage());
            }
        }
    }
}
