/*
 * Shows which scan method succeeded: the given type's image gets its success picture and the other
 * two get disabled pictures, while Cancel opens a new scan screen.
 */
using System;
using FentaZa.Core.Entities.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KioskScanScreenConfirmed : ContentPage
	{
		/// <summary>
		/// A type other than these three leaves every image as set in XAML.
		/// </summary>
		public KioskScanScreenConfirmed(ScanType type)
		{
		    InitializeComponent ();

			this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command( () =>
			{
			    DisplayAlert("About", App.GetAboutInfo(), "Close");
			}) });

			if (type == ScanType.Rfid)
			{
				this.imgIdBadger.Source = "kioskIdBadgeSuccess.png";
				this.imgFinger.Source = "kioskfingerDisable.png";
				this.imgQrCode.Source = "kioskQrCodeDisable.png";
			}
			if (type == ScanType.QrCode)
			{
				this.imgIdBadger.Source = "kioskIdBadgeDisable.png";
				this.imgFinger.Source = "kioskfingerDisable.png";
				this.imgQrCode.Source = "kioskQrCodeSuccess.png";
			}
			if (type == ScanType.FingerPrint)
			{
				this.imgIdBadger.Source = "kioskIdBadgeDisable.png";
				this.imgFinger.Source = "kioskfingerSuccess.png";
				this.imgQrCode.Source = "kioskQrCodeDisable.png";
			}
		}

		/// <summary>
		/// Both flags are false, so the new scan screen may open in onboarding mode; only platforms
		/// other than iOS wrap it in a NavigationPage.
		/// </summary>
		private void bntCancel_Clicked(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				Application.Current.MainPage = new KioskScanScreen(false, false);				
			}
			else
			{
				Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));				
			}
		}
	}
}
