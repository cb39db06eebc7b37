/*
 * Shows the result of a badge tap on a white kiosk screen and returns the kiosk to a fresh scan
 * screen after a short delay. The result constructor fills the labels with the action, user,
 * organization, date and time on success, or shows an error heading and blanks most labels on
 * failure. It also starts a one-shot 4-second timer that calls GoToScanScreen. The parameterless
 * constructor wires up only the About tap.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Locale;
using FentaZa.Core.Utilities;

namespace CALTANOR.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KioskRfidConfirmation : ContentPage
	{
		DateTime _timeBadged;
		OnboardingStatus _onboardingStatus;
		bool _isNewUserFlow;
		public KioskRfidConfirmation()
		{
			InitializeComponent();

			// Tapping the about area opens an alert with the app's about text.
			aboutList.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					DisplayAlert("About", App.GetAboutInfo(), "Close");
				}),
			});

			_isNewUserFlow = false;
		}

		public KioskRfidConfirmation(bool isOK, DateTime timeBadged, bool isBadgeIN, string userName, string organizationName)
		{
			InitializeComponent();

			BackgroundColor = Color.White;
			_isNewUserFlow = false;

			_timeBadged = timeBadged;
			var txtMessage = isBadgeIN ? L10N.Localize("HaveASafeShift") : L10N.Localize("TaggedOutEnjoyYourBreak");
			// Returning false makes the timer fire once, so the screen leaves after 4 seconds
			// whatever the outcome.
			Device.StartTimer(TimeSpan.FromSeconds(4), () =>
			{
				GoToScanScreen();
				return false;
			});
			if (isOK)
			{
				lblThankyou.Text = L10N.Localize("ThankYou").ToUpper() + "!";
				lblActionTxt.Text = isBadgeIN ? L10N.Localize("IN") : L10N.Localize("OUT");
				lblNameTxt.Text = userName;
				lblCompanyTxt.Text = organizationName;
				// A badge on the third day of the third month shows as 03/03 followed by the
				// four-digit year.
				lblDateTxt.Text = timeBadged.Date.ToString("dd/MM/yyyy");
				// 24-hour clock: a badge at 2:05 pm shows as 14:05.
				lblTimeTxt.Text = timeBadged.ToString("HH:mm");
				lblAttention.Text = txtMessage;
			}
			else
			{
				lblThankyou.Text = L10N.Localize("Error").ToUpper() + "!";
				lblActionTxt.Text = "";
				lblCompanyTxt.Text = "";
				lblDateTxt.Text = "";
				lblTimeTxt.Text = "";
				lblAttention.Text = "";
			}
		}

		void GoToScanScreen()
		{
			// The page swap is posted to the UI thread because it is triggered from the timer
			// callback.
			Device.BeginInvokeOnMainThread(() =>
			{
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false,false)); 
			});
		}
	}
}
