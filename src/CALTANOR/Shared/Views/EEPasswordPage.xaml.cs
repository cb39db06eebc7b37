/*
 * Passcode entry screen that builds its localized prompt, moves the prompt as the entry field
 * gains and loses focus, and opens the settings page when the submitted text matches a fixed code.
 */
using System;
using FentaZa.Core.Locale;
using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
    public partial class EEPasswordPage : ContentPage
    {
        public EEPasswordPage()
        {
            InitializeComponent();

            var status = " " + L10N.Localize("TypeInYour");
            var statusSpan = " " + L10N.Localize("passcode") + " ";
            var locationstatus = L10N.Localize("here");

            var formattedString = new FormattedString();

            formattedString.Spans.Add(new Span() { Text = status, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF") });

            formattedString.Spans.Add(new Span() { Text = statusSpan, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF"), FontAttributes = FontAttributes.Bold });

            formattedString.Spans.Add(new Span() { Text = locationstatus, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF") });

            labelPinCode.FormattedText = formattedString;

            // Margins of 15 on iOS and 25 elsewhere are the resting layout; Handle_Unfocused
            // restores the same values, so change both places together.
            if (Device.RuntimePlatform == Device.iOS)
            {
                labelPinCode.Margin = 15;
                textPasswordCode.BackgroundColor = Color.Transparent;
            }
            else
            {
                labelPinCode.Margin = 25;
            }

            buttonValidatePin.Text = L10N.Localize("SUBMIT");
            labelPinStatusOne.Text = L10N.Localize("FirstLineStatus") + "!";
            labelPinStatusTwo.Text = L10N.Localize("SecondLineStatusSecondLineStatusSecond");
        }

        /// <summary>
        /// Hides the busy indicator every time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            actIndicator.IsVisible = false;
            actIndicator.IsRunning = false;
        }

        /// <summary>
        /// Moves the prompt to the centre of its two rows with a smaller margin while the user
        /// types.
        /// </summary>
        private void Handle_Focused(object sender, System.EventArgs e)
        {
            Grid.SetRowSpan(labelPinCode, 2);
            labelPinCode.Margin = 10;
            labelPinCode.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        private void Handle_Unfocused(object sender, System.EventArgs e)
        {
            // Only a null, empty or whitespace-only entry puts the prompt back at the bottom; if
            // text remains, the centred focused layout stays.
            if (textPasswordCode.Text == null || textPasswordCode.Text.Trim().Length == 0)
            {
                Grid.SetRowSpan(labelPinCode, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    labelPinCode.Margin = 15;
                }
                else
                {
                    labelPinCode.Margin = 25;
                }

                labelPinCode.VerticalOptions = LayoutOptions.EndAndExpand;
            }
        }

        private void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Any other text, including null, leaves the page as it is and shows no message.
            if (textPasswordCode.Text == "13827")
                Application.Current.MainPage = new NavigationPage(new SettingPage());
        }
    }
}
