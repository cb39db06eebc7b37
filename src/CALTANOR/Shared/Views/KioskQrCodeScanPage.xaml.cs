/*
 * Onboarding QR scan page that listens for barcode results sent by DeviceService through
 * MessagingCenter and routes the scanned worker. A null result shows an invalid-code error, and an
 * already known worker shows an exists error. When the RFID onboarding setting is on, the worker
 * goes to the badge page; otherwise the worker is created in the background while the finished
 * page is shown. The subscription is made only by the parameterless constructor and removed when
 * the page disappears.
 */
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Services;
using FentaZa.Core.Utilities;
using System;
using System.ComponentModel;
using FentaZa.Core.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALTANOR.Interfaces;
using CALTANOR.Entities;

namespace CALTANOR.Shared.Views
{
    public partial class KioskQrCodeScanPage : ContentPage
    {
        OnboardingStatus _onboardingStatus;

        public KioskQrCodeScanPage()
        {
            InitializeComponent();

            this.aboutList.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DisplayAlert("About", App.GetAboutInfo(), "Close"))
            });

            // The message name is the ON_BARCODE_SCAN value as a string; sender and argument types
            // must match the publisher's for the callback to fire.
            Xamarin.Forms.MessagingCenter.Subscribe<CALTANOR.Services.DeviceService, DeviceUserData>(this,
                    Entities.ValueObjects.DeviceResponseType.ON_BARCODE_SCAN.ToString(), (sender, arg) =>
             {
                 // Every branch replaces MainPage, so the handler hops to the main thread first.
                 Device.BeginInvokeOnMainThread(() =>
                 {
 
                     if (arg != null)
                     {
                         UserInfo user = App.KioskWorkerService().Get(arg.id);
                         if(user != null)
                         {
                             Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(L10N.Localize("WorkerAlreadyExists"), true, false));
                         }
                         else if (Convert.ToBoolean(App.KioskSettings.ScanTypes.isOnboardingRfid))
                         {
                             // Badge, finger and photo come first; the worker is created when the
                             // photo arrives.
                             Application.Current.MainPage = new NavigationPage(new KioskRfidPage(arg));
                         }
                         else
                         {
                             // Create The User Kiosk
                             BackgroundWorker worker = new BackgroundWorker();
                             // No DoWork handler is attached, so the worker finishes at once and
                             // CreateKioskWorker runs in the completed callback; the navigation
                             // below does not wait for it.
                             worker.RunWorkerCompleted += delegate (object theSender, RunWorkerCompletedEventArgs args)
                             {
                                 App.KioskWorkerService().CreateKioskWorker(arg);
                             };
                             worker.RunWorkerAsync();
                        
                             // go to finished page
                             Application.Current.MainPage = new NavigationPage(new KioskOnboardingFinishedPage(arg));
                         }
                     }
                     else
                     {
                         Application.Current.MainPage = new NavigationPage(new KioskErrorScreen("Invalid QR Code", true, false));
                     }

                 });
             }
        );
        }

        protected override void OnDisappearing()
        {
            // Removing the subscription keeps a later scan from navigating away from a page that
            // is no longer shown.
            Xamarin.Forms.MessagingCenter.Unsubscribe<CALTANOR.Services.DeviceService, DeviceUserData>(this,
                Entities.ValueObjects.DeviceResponseType.ON_BARCODE_SCAN.ToString());
        }

        /// <summary>
        /// This overload neither subscribes to barcode scans nor wires the About tap; it only sets
        /// the background and stores the status.
        /// </summary>
        public KioskQrCodeScanPage(OnboardingStatus onboardingStatus)
        {
            InitializeComponent();
            BackgroundColor = Color.White;
            _onboardingStatus = onboardingStatus;
        }

        void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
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
