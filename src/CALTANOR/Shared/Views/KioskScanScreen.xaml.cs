/*
 * Shows the kiosk scan screen and sends each scan to the next page. The constructor uses
 * App.KioskSettings to pick a setup: onboarding only, onboarding by default, or scanning. Scanning
 * shows either the primary method alone or every configured method. With every method shown, a
 * one-shot ten-second timer drops back to the primary method if no scan has come in.
 * EnableKioskScanScreenType shows one image per enabled method, subscribes to the matching
 * DeviceService message and turns on the reader; each handler clears GoToScanScreen and replaces
 * Application.Current.MainPage. OnDisappearing removes all three subscriptions.
 */
using System;
using System.Linq;
using System.Threading;
using CALTANOR.AndroidApp.Managers;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Services;
using FentaZa.Core.Entities;
using FentaZa.Core.Entities.Enums;
using FentaZa.Core.Locale;
using FentaZa.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KioskScanScreen : ContentPage
	{
        private static ILogger logger = DependencyService.Get<ILogManager>().GetLogger( "/Users/runner/work/1/s/FentaZa.Core/Views/KioskScanScreen.xaml.cs" );

		/// <summary>
		/// True when the page was opened to offer every configured scan method; error and finger
		/// pages get it negated as their last flag.
		/// </summary>
		private bool AllScanMethods { get; set; }
		/// <summary>
		/// Set from IsPrimaryScanSet in all-methods mode and cleared by every scan handler, so the
		/// revert timer acts only while no scan has come in.
		/// </summary>
		private bool GoToScanScreen { get; set; }

		/// <summary>
		/// clickScan marks a page opened from the badge button; it and allScanMethods each keep the
		/// onboarding default from taking over.
		/// </summary>
		public KioskScanScreen(bool allScanMethods = false, bool clickScan = false)
		{
		    InitializeComponent();

			App.AllowSyncing = true;
			AllScanMethods = allScanMethods;

			logger.Info("KioskScanScreen.ctor" +
			            "  ENTRY" +
			            "  AllScanMethodsEnabled=" + AllScanMethods +
			            "  clickScan=" + clickScan);

			this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command( () =>
			{
			    DisplayAlert("About", App.GetAboutInfo(), "Close");
			}) });

		    // Hides all three images first so that only the methods enabled below become visible.
		    DisableAllScanScreenImages();

			KioskConfig kioskSettings = App.KioskSettings;

			logger.Info("KioskScanScreen.ctor" +
			            "  kioskSettings=" + kioskSettings);

			// Onboarding-only mode ignores both arguments, so neither scanning nor the badge
			// button is offered.
			if (kioskSettings.ModeIsOnboardingOnly)
			{
				logger.Info("KioskScanScreen.ctor  A");
				KioskModeOnboarding();
				return;
			}

			// Default onboarding still shows the badge button, which reopens this page with
			// clickScan true and so reaches the scan setup below.
			if (kioskSettings.DefaultModeIsOnboarding && !clickScan && !AllScanMethods)
			{
				logger.Info("KioskScanScreen.ctor  B");
				KioskModeOnboarding();
				this.bntBadge.IsVisible = true;
				return;
			}

			logger.Info("KioskScanScreen.ctor  C");
            if (AllScanMethods)
			{
				logger.Info("KioskScanScreen.ctor  C1   AllScanMethodsEnabled" );

				this.EnableKioskScanScreenType(kioskSettings.ScanTypes);

				// Returning false makes the timer fire once. GoToScanScreen is still true at that
				// point only if a primary scan is set and no scan has happened, because the scan
				// handlers clear it.
				GoToScanScreen = kioskSettings.IsPrimaryScanSet;
				Device.StartTimer(TimeSpan.FromSeconds(10), () =>
				{
					if (GoToScanScreen)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							logger.Info("KioskScanScreen.ctor  C1  TIMER FIRED TO REVERT BACK TO JUST ENABLING PRIMARY SCAN" );

							this.DisableAllScanScreenImages();
							this.EnablePrimaryScanMethod(kioskSettings.PrimaryScan);
						});
					}
					return false;
				});
				return;
			}

			// Without all methods, a configured primary method is the only one shown; with none
			// configured every scan type in the settings is used.
			if (kioskSettings.IsPrimaryScanSet)
			{
				logger.Info("KioskScanScreen.ctor  C2" );

				EnablePrimaryScanMethod(kioskSettings.PrimaryScan);
				return;
			}

			EnableKioskScanScreenType(kioskSettings.ScanTypes);
		}

		/// <summary>
		/// Builds a scan-type set with only the named method on, unsubscribes from the other two
		/// messages and turns their readers off, then passes the set to EnableKioskScanScreenType.
		/// The unsubscribes matter when the timer reverts from all-methods mode, where every
		/// handler is already subscribed. A name that matches no case leaves all three flags false,
		/// so no image is shown.
		/// </summary>
		private void EnablePrimaryScanMethod(string scanMethod)
		{
			logger.Info("KioskScanScreen.EnablePrimaryScanMethod" +
			            "  ENTRY" +
			            "  scanMethod=" + scanMethod);

			// The flags are strings, read later with Convert.ToBoolean.
			var ScanType = new ScanTypeKiosAvaliable
			{
				IsUsingFingerVein = "false",
				IsUsingQrCode = "false",
				IsUsingRfid = "false"
			};

			switch (scanMethod)
			{
				case "Finger Vein Scan":
					MessagingCenter.Unsubscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString());
					MessagingCenter.Unsubscribe<DeviceService, DeviceUserData>(this, DeviceResponseType.ON_BARCODE_SCAN.ToString());
					App.DeviceService().EnableRfid(false);
					ScanType.IsUsingFingerVein = "true";
					break;

				case "Id Badge Scan":
					MessagingCenter.Unsubscribe<DeviceService, string>(this, DeviceResponseType.ON_FINGERPRINT_IDENTIFY.ToString());
					MessagingCenter.Unsubscribe<DeviceService, DeviceUserData>(this, DeviceResponseType.ON_BARCODE_SCAN.ToString());
					App.DeviceService().DisableFingerPrint();
					ScanType.IsUsingRfid = "true";
					break;

				case "QR Code Scan":
					MessagingCenter.Unsubscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString());
					MessagingCenter.Unsubscribe<DeviceService, string>(this, DeviceResponseType.ON_FINGERPRINT_IDENTIFY.ToString());
					App.DeviceService().EnableRfid(false);
					App.DeviceService().DisableFingerPrint();
					ScanType.IsUsingQrCode = "true";
					break;
			}

			EnableKioskScanScreenType(ScanType);
		}

		/// <summary>
		/// Routes a worker found by a QR code or a badge: not found, inactive, no company, company
		/// choice, or straight to check-in/out.
		/// </summary>
		private void ShowWorker(UserKiosk kiosk)
		{
            // A lookup with no result turns both readers off and shows an error page.
            if (kiosk == null)
            {
                App.DeviceService().DisableFingerPrint();
                App.DeviceService().EnableRfid(false);
                Application.Current.MainPage = new NavigationPage(new KioskErrorScreen("Worker not found!", true, !AllScanMethods));
                return;
            }

            // An inactive worker goes to a page showing the record's message, before the readers
            // are turned off below.
            if (!kiosk.Active)
            {
                Application.Current.MainPage = new NavigationPage(new KioskInactiveUserErrorPage(kiosk.Message));
                return;
            }

            App.DeviceService().DisableFingerPrint();
            App.DeviceService().EnableRfid(false);

            // Example: no organizations gives the company error, two give the vendor choice page,
            // and exactly one goes straight to check-in/out with that company's id and name.
            if ((kiosk.Organizations == null) || (kiosk.Organizations.Count() == 0))
            {
                Application.Current.MainPage = new NavigationPage(new KioskErrorScreen("Company not found!", true, false));
            }
            else if (kiosk.Organizations.Count() > 1)
            {
                Application.Current.MainPage = new NavigationPage(new KioskSelectVendorPage(DateTime.Now, $"{kiosk.FirstName} {kiosk.LastName}", kiosk.Id.ToString(), kiosk));
            }
            else
            {
                var organizationKiosk = kiosk.Organizations.First();
                Application.Current.MainPage = new NavigationPage(new KioskRfidInOutPage(kiosk.Id.ToString(), $"{kiosk.FirstName} {kiosk.LastName}", organizationKiosk.OrganizationId, organizationKiosk.Name));
            }
		}

		private void DisableAllScanScreenImages()
		{
			imgIdBadge.IsVisible = false;
			imgFinger.IsVisible = false;
			imgQrCode.IsVisible = false;
		}

		/// <summary>
		/// Each true flag shows its image, adds one to count and subscribes to its message; badge
		/// and finger also turn their reader on. The count then picks the prompt text.
		/// </summary>
		private void EnableKioskScanScreenType(ScanTypeKiosAvaliable scanType)
		{
            logger.Info("KioskScanScreen.EnableKioskScanScreenType" +
                        "  ENTRY" + 
                        "    scantype.IsUsingFingerVein=" + scanType.IsUsingFingerVein +
                        "   scantype.IsUsingQrCode=" + scanType.IsUsingQrCode +
                        "   scantype.IsUsingRfid=" + scanType.IsUsingRfid);

			// Number of methods enabled in this call, from 0 to 3.
			int count = 0;

			// Convert.ToBoolean reads "true" or "false" without regard to case and returns false
			// for null; any other text throws FormatException.
			if (Convert.ToBoolean(scanType.IsUsingRfid))
			{
                logger.Info("KioskScanScreen.EnableKioskScanScreenType  IS USING RFID");

				imgIdBadge.Source = "kioskIdBadge.png";
				imgIdBadge.IsVisible = true;
			    count++;

				// A badge is read once per EnableRfid(true); its worker is routed as a QR scan is.
				MessagingCenter.Subscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString(), (sender, arg) =>
				{
					GoToScanScreen = false;
					ShowWorker(App.UserKioskRepository().GetByRfId(arg.TagId, arg.FacilityCode));
				});
				App.DeviceService().EnableRfid(true);
			}

			if (Convert.ToBoolean(scanType.IsUsingQrCode))
			{
                logger.Info("KioskScanScreen.EnableKioskScanScreenType  IS USING QR CODE");

				imgQrCode.Source = "kioskQrCode.png";
				imgQrCode.IsVisible = true;
			    count++;

                // No reader is turned on here for QR; the handler moves to the main thread before
                // changing pages.
                MessagingCenter.Subscribe<DeviceService, DeviceUserData>(this, DeviceResponseType.ON_BARCODE_SCAN.ToString(), (sender, arg) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GoToScanScreen = false;

                        logger.Info("KioskScanScreen" +
                                    "  execute ON_BARCODE_SCAN");

                        // A null payload is reported as an invalid QR code and both other readers
                        // are turned off.
                        if (arg == null)
                        {
                            App.DeviceService().DisableFingerPrint();
                            App.DeviceService().EnableRfid(false);
                            Application.Current.MainPage = new NavigationPage(new KioskErrorScreen("Invalid QR Code", true, !AllScanMethods));
                            return;
                        }

                        // The payload's id is looked up as a profile id, and the result is routed
                        // as a badge lookup is.
                        ShowWorker(App.UserKioskRepository().GetByProfileManageId(arg.id));
                    });
                });
			}

			if (Convert.ToBoolean(scanType.IsUsingFingerVein))
			{
                logger.Info("KioskScanScreen.EnableKioskScanScreenType  IS USING FINGER READER");

				imgFinger.Source = "kioskfinger.png";
				imgFinger.IsVisible = true;
			    count++;

				// A finger on the reader opens the identification page, which handles its result.
				MessagingCenter.Subscribe<DeviceService, string>(this, DeviceResponseType.ON_FINGERPRINT_IDENTIFY.ToString(), (sender, arg) =>
				{
					GoToScanScreen = false;
					// Identification itself happens on the finger page; the negated AllScanMethods
					// flag is passed just as to the error pages.
					Application.Current.MainPage = new NavigationPage(new KioskFingerScanningPage(L10N.Localize("PleaseWait"), !AllScanMethods));
				});
				App.DeviceService().EnableFingerPrintReader();
			}

			// Default prompt, kept when two or three methods are shown.
			lblScan.Text = L10N.Localize("PleaseScanOneOfTheFollowing");

            // Zero methods and no primary scan means nothing is configured, so support is asked
            // for; with a primary scan set the default prompt stays.
            if ((count <= 0) && (!App.KioskSettings.IsPrimaryScanSet))
			{
				lblScan.Text = L10N.Localize("PleaseContactSupport");
				return;
			}

			// With exactly one method, the visible image picks the specific prompt.
			if (count == 1)
			{
				if (imgFinger.IsVisible)
				{
					lblScan.Text = L10N.Localize("PleaseScanYourFinger");
				}
				else if (imgQrCode.IsVisible)
				{
					lblScan.Text = L10N.Localize("PleaseScanYourQRCode");
				}
				else if (imgIdBadge.IsVisible)
				{
					lblScan.Text = L10N.Localize("PleaseScanYourRFIDBadge");
				}
			}
		}

        /// <summary>
        /// Removes all three scan subscriptions so that a page that has been replaced no longer
        /// reacts to scans.
        /// </summary>
        protected override void OnDisappearing()
        {
            logger.Info("KioskScanScreen" +
                        "  OnDisappearing" +
                        "  ENTRY");

            MessagingCenter.Unsubscribe<DeviceService, string>(this, DeviceResponseType.ON_FINGERPRINT_IDENTIFY.ToString());
            MessagingCenter.Unsubscribe<DeviceService, RfidStep>(this, DeviceResponseType.ON_NFC_CARD_READ.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceUserData>(this, DeviceResponseType.ON_BARCODE_SCAN.ToString());
        }
		/// <summary>
		/// Hides the new-user button and makes a tap anywhere on the layout start onboarding; the
		/// page changes only if the server check passes, and a failed check leaves it as it is.
		/// </summary>
		private void KioskModeOnboarding()
		{
			bntIamNew.IsVisible = false;
			lblScan.Text = L10N.Localize("TapScreenToOnboardAsNewUser");
			lblScan.FontSize = 50;
			lblScan.HorizontalTextAlignment = TextAlignment.Center;

			KioskScanScreenLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
			{
				if (App.RestService().VerifyServer())
				{
					App.DeviceService().DisableFingerPrint();
					App.DeviceService().EnableRfid(false);
					Application.Current.MainPage = new NavigationPage(new KioskAgreemnetPage(0));
				}
			}) });
		}

		/// <summary>
		/// Shows the spinner and disables the button, then runs the kiosk and server checks on a
		/// new thread. Page changes and the button restore go through the main thread.
		/// </summary>
		private void bntIamNew_Clicked(object sender, EventArgs e)
		{
			spinLoading.IsRunning = true;
			bntIamNew.IsEnabled = false;

			Thread thread = new Thread(async () =>
			{
				// When the kiosk is disabled, only the button is restored here; IsKioskEnabled has
				// already queued its warning and the PIN page.
				if (!await IsKioskEnabled())
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						spinLoading.IsRunning = false;
						bntIamNew.IsEnabled = true;
					});
				    return;
				}

                logger.Info("KioskScanScreen.bntIamNew_Clicked  ENTRY");

				if (App.RestService().VerifyServer())
				{
                    logger.Info("KioskScanScreen.bntIamNew_Clicked" +
                        "  App.RestService.VerifyServer()=TRUE");

					App.DeviceService().DisableFingerPrint();
					App.DeviceService().EnableRfid(false);
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage = new NavigationPage(new KioskAgreemnetPage(0));
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						spinLoading.IsRunning = false;
					    bntIamNew.IsEnabled = true;
					});
			    }
			});

			thread.Start();
        }

		/// <summary>
		/// Opening the page with clickScan true skips the onboarding default and shows the scan
		/// setup.
		/// </summary>
		private void bntBadge_Clicked(object sender, EventArgs e)
		{
            logger.Info("KioskScanScreen.bntBadge_Clicked  ENTRY");

			Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, true));
		}

        /// <summary>
        /// Reads the KioskEnabled preference, which counts as true when unset. When it is false,
        /// this queues a warning alert followed by a PIN page, wrapped in a NavigationPage except
        /// on iOS, and returns false without waiting for either.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> IsKioskEnabled()
        {
            if (await PreferencesHelper<bool>.GetAsync("KioskEnabled", true))
                return true;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Warning", "The kiosk is disabled. Please, enable a new access in Console.", "Close");

                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    Xamarin.Forms.Application.Current.MainPage = new PinPage();
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new PinPage());
                }
            });
            
            return false;
        }
	}
}
