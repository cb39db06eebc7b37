/*
 * Waits for an RFID card read and then moves the user on to the finger scan welcome page. The
 * constructor subscribes to the device service's NFC read message, copies the card's facility code
 * and tag id into the user data, and enables the RFID reader. Leaving the page unsubscribes. The
 * pin code link skips the card and goes to the same welcome page, and Cancel returns to the scan
 * screen.
 */
using System;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Utilities;

namespace CALTANOR.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KioskRfidPage : ContentPage
    {
		string _kioskid;
		public string Rfid { get; set; }
		DeviceUserData _userData;
		OnboardingStatus _onboardingStatus;

		public KioskRfidPage(DeviceUserData userData)
		{
			_userData = userData;

			InitializeComponent();

			aboutList.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					DisplayAlert("About", App.GetAboutInfo(), "Close");
				}),
			});

			// The handler writes into the userData argument, the same object held in _userData.
			MessagingCenter.Subscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString(), (sender, arg) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					userData.facilitycode = arg.FacilityCode;
					userData.rfid = arg.TagId;
					Application.Current.MainPage = new NavigationPage(new KioskFingerScanWelcomePage(userData,false)); 
				});
			});
			App.DeviceService().EnableRfid(true);

		}

		protected override void OnDisappearing()
		{
			// Unsubscribing stops a later card read from navigating away from whatever page is
			// then showing.
			MessagingCenter.Unsubscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString());
		}


		private void labelPinCode_Clicked(object sender, System.EventArgs e)
		{
			Application.Current.MainPage = new NavigationPage(new KioskFingerScanWelcomePage(_userData,false)); 
		}

		private void bntCancel_Clicked(object sender, System.EventArgs e)
		{
			// On iOS the scan screen is set directly, without a NavigationPage wrapper.
			if (Device.RuntimePlatform == Device.iOS)
				Application.Current.MainPage = new KioskScanScreen(false, false);
			else
				Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false)); 
		}
	}
}
