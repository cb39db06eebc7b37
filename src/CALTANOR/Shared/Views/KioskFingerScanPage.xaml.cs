/*
 * Waits for a fingerprint result published by DeviceService through MessagingCenter and routes the
 * kiosk on that result. A recognized worker moves on to vendor selection; an unknown, unmatched or
 * failed scan leads to an error screen. If no outcome arrives within ten seconds, the scan screen
 * is restored. ScanHandled is shared by the timer, the three message handlers and Cancel, and any
 * of the last four setting it turns the timeout into a no-op. The subscriptions made in the
 * constructor are removed in OnDisappearing.
 */
using System;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Services;
using FentaZa.Core.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFingerScanPage : ContentPage
    {
        static ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskFingerScanPage.xaml.cs");

        /// <summary>
        /// Becomes true as soon as any outcome has been taken, so only the first path replaces the
        /// root page.
        /// </summary>
        private bool ScanHandled { get; set; }

        public KioskFingerScanPage()
        {            
            InitializeComponent();
            // Tapping aboutList shows an alert with the app's about information.
            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DisplayAlert("About", App.GetAboutInfo(), "Close");
                })
            });
            ScanHandled = false;
            // The callback returns false, so the timer fires exactly once, ten seconds after
            // construction.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (!ScanHandled)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
                    });
                }

                return false;
            });

            // The construction time is captured once, and every handler's log line includes it to
            // tie events to this page instance.
            var ts = DateTime.UtcNow;
            logger.Info("KioskFingerScanPage.ctor 1234  ENTRY   ts=" + ts.ToString());

            // READ_END carries a string that is used as the profile-manage id to look up the kiosk
            // user.
            MessagingCenter.Subscribe<DeviceService, String>(this, "READ_END", (sender, arg) =>
            {
                ScanHandled = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    logger.Info("KioskFingerScanPage.ctor 1234  READ_END   arg=" + arg + "  " + ts.ToString());
                    UserKiosk usr = App.UserKioskRepository().GetByProfileManageId(arg);
                    if (usr != null)
                    {
                        // Passes the current local time, the name as "First Last", the id as a
                        // string, and the user record itself.
                        Application.Current.MainPage = new NavigationPage(new KioskSelectVendorPage(DateTime.Now, usr.FirstName + " " + usr.LastName, usr.Id.ToString(), usr));
                        App.DeviceService().DisableFingerPrint();
                    }
                    else
                    {
                        // For an unknown worker the reader is disabled and the fingerprint stored
                        // under that id is deleted before showing the error.
                        App.DeviceService().DisableFingerPrint();
                        App.DeviceService().DeleteFingerPrint(arg);
                        Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(L10N.Localize("WorkerNotFound"), true, false));
                    }
                });
            });

            // Identify failures and missing template matches both show the device's own message on
            // the error screen and then disable the reader.
            MessagingCenter.Subscribe<DeviceService, DeviceResponseData>(this, DeviceResponseErrorType.FINGERPRINT_IDENTIFY_FAILED.ToString(), (sender, arg) =>
            {
                ScanHandled = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    logger.Info("KioskFingerScanPage.ctor 1234  FINGERPRINT_IDENTIFY_FAILED   " + ts.ToString());
                    Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(arg.Message, true, true));
                    App.DeviceService().DisableFingerPrint();
                });
            });

            MessagingCenter.Subscribe<DeviceService, DeviceResponseData>(this, DeviceResponseErrorType.NO_TEMPLATE_MATCH_FOUND.ToString(), (sender, arg) =>
            {
                ScanHandled = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                   logger.Info("KioskFingerScanPage.ctor  1234  NO_TEMPLATE_MATCH_FOUND   " + ts.ToString());
                   Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(arg.Message, true, true));
                   App.DeviceService().DisableFingerPrint();
                });
            });
        }

        /// <summary>
        /// async void lets the progress bar animate to full over 900 ms with linear easing without
        /// blocking appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await scanProgressBar.ProgressTo(1, 900, Easing.Linear);
        }

        protected override void OnDisappearing()
        {
            logger.Info("KioskFingerScanPage.ctor  1234  OnDisappearing   ENTRY");

            // Unsubscribing here means results published after the page leaves no longer reach
            // these handlers; the timer is not cancelled and relies on ScanHandled alone.
            MessagingCenter.Unsubscribe<DeviceService, String>(this, "READ_END");
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(this, DeviceResponseErrorType.FINGERPRINT_IDENTIFY_FAILED.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(this, DeviceResponseErrorType.NO_TEMPLATE_MATCH_FOUND.ToString());
        }

        /// <summary>
        /// Cancel returns to the scan screen and sets ScanHandled, so the timeout does not
        /// replace the root page later.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            ScanHandled = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            });
        }
    }
}
