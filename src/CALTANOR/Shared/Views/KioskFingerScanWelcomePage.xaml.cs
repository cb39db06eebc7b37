/*
 * Runs the progress screen for fingerprint enrollment. It follows the reader through repeated
 * scans of one finger, then hands off to the camera for the worker photo. On a first visit it
 * starts enrollment for the user and resets the step counter. KioskFingerScanningPage rebuilds
 * this page with isNotFirstTime set each time the reader asks for the finger to be lifted, and the
 * shared static counter picks which step to draw. Subscriptions made in the constructor are
 * removed in OnDisappearing.
 */
using System;

using CALTANOR.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    using CALTANOR.Entities.ValueObjects;
    using CALTANOR.Services;
    using FentaZa.Core.Locale;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFingerScanWelcomePage : ContentPage
    {
        private static readonly ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskFingerScanWelcomePage.xaml.cs");

        private DeviceUserData _userData;

        /// <summary>
        /// Static, so the step survives each time the page is rebuilt. The first construction
        /// resets it to 0, and each later construction advances it.
        /// </summary>
        private static int counter = 0;
        public KioskFingerScanWelcomePage(DeviceUserData userData, bool isNotFirstTime = false)
        {
            InitializeComponent();
            BackgroundColor = Color.White;
            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
                                                 {
                                                     Command = new Command(() =>
                                                                 {
                                                                     DisplayAlert("About", App.GetAboutInfo(), "Close");
                                                                 })
                                                 });

            _userData = userData;

            // Only a first visit re-enables enrollment and resets the counter. Rebuilds keep both,
            // so the reader's session and the shown step carry on.
            if (!isNotFirstTime)
            {
                App.DeviceService().EnableFingerPrintEnroll(userData.id);
                counter = 0;

            }

            // A new enrollment event swaps in the scanning page for the next touch. That page is
            // the one that rebuilds this page when the finger must be lifted.
            MessagingCenter.Subscribe<DeviceService, string>(
                this,
                DeviceResponseType.ON_FINGERPRINT_ENROLL.ToString(),
                (sender, arg) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage =
                           new NavigationPage(new KioskFingerScanningPage(userData));
                    });
                });

            // The reader's end-of-enrollment payload becomes the user's fingerprint identity
            // before the camera starts. This page goes in the camera call's second argument.
            MessagingCenter.Subscribe<DeviceService, string>(
                this,
                "ENROLL_END",
                (sender, arg) =>
                {
                    logger.Info("KioskFingerScanWelcomePage .ctor   ENROLL_END  arg=" + arg);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        userData.FingerPrintIdentity = arg;
                        App._cameraHelper.StartCamera(null, this);
                    });
                });

            // On failure the partial template for this user is deleted before the error screen is
            // shown, so a retry starts from nothing.
            MessagingCenter.Subscribe<DeviceService, DeviceResponseData>(
               this,
               DeviceResponseErrorType.FINGERPRINT_ENROLLMENT_FAILED.ToString(),
               (sender, arg) =>
               {
                   Device.BeginInvokeOnMainThread(() =>
                   {
                       App.DeviceService().DisableFingerPrint();
                       App.DeviceService().DeleteFingerPrint(_userData.id);
                       Application.Current.MainPage =
                           new NavigationPage(new KioskErrorScreen(arg.Message, true, false));
                   });
               });


            // Images are cleared first, so counter values with no matching case show no marks. The
            // trace runs like this: the first build goes 0→1 with no marks, the second build calls
            // StepOne (1→2), the third calls StepTwo (2→3), and the fourth calls StepTree (3→4).
            // Later builds match no case and stay at 4.
            Img01.Source = "";
            Img02.Source = "";
            Img03.Source = "";
            switch (counter)
            {
                case 0:
                    counter++;
                    break;
                case 1:
                    StepOne();
                    break;
                case 2:
                    StepTwo();
                    break;
                case 3:
                    StepTree();
                    break;

            }
        }

        /// <summary>
        /// The handlers capture this page, so leaving without unsubscribing would let them keep
        /// replacing MainPage.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<DeviceService, string>(this, "ENROLL_END");
            MessagingCenter.Unsubscribe<DeviceService, string>(this, DeviceResponseType.ON_FINGERPRINT_ENROLL.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.FINGERPRINT_ENROLLMENT_FAILED.ToString());
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    App.DeviceService().DisableFingerPrint();
                    App.DeviceService().DeleteFingerPrint(_userData.id);

                    Application.Current.MainPage =
                        new NavigationPage(new KioskScanScreen());
                });
        }

        /// <summary>
        /// Each step fills in one more fingerprint mark and sets its prompt. It then advances the
        /// counter so the next rebuild shows the following step.
        /// </summary>
        public void StepOne()
        {
            lblStatus.Text = L10N.Localize("PleaseScanSameFinger2"); 
            Img01.Source = "fingerprint.png";
            Img02.Source = "";
            Img03.Source = "";
            counter++;
        }

        public void StepTwo()
        {
            lblStatus.Text = L10N.Localize("PleaseScanSameFinger");
            Img01.Source = "fingerprint.png";
            Img02.Source = "fingerprint.png";
            Img03.Source = "";
            counter++;
        }

        public void StepTree()
        {
            lblStatus.Text = L10N.Localize("FinishScanThanks"); 
            Img01.Source = "fingerprint.png";
            Img02.Source = "fingerprint.png";
            Img03.Source = "fingerprint.png";
            counter++;
        }
        /// <summary>
        /// A null image does nothing, and the user stays on this page. On iOS the finished page is
        /// set without a NavigationPage wrapper, and other platforms wrap it.
        /// </summary>
        public void FinishOnboarding(byte[] imageData)
        {

            Device.BeginInvokeOnMainThread(() =>
                {
                    if (imageData != null)
                    {
                        _userData.imageData = imageData;
                        App.KioskWorkerService().CreateKioskWorker(_userData);

                        if (Device.RuntimePlatform == "iOS")
                        {
                            Application.Current.MainPage =
                                new KioskOnboardingFinishedPage(_userData);
                        }
                        else
                        {
                            Application.Current.MainPage =
                                new NavigationPage(new KioskOnboardingFinishedPage(_userData));
                        }
                    }
                });

        }

        /// <summary>
        /// The enrolled template is deleted only on platforms other than iOS before returning to
        /// the scan screen.
        /// </summary>
        public void ReturnToScanScreen()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage =
                    new KioskScanScreen();
            }
            else
            {
                App.DeviceService().DeleteFingerPrint(_userData.id);

                Application.Current.MainPage =
                    new NavigationPage(new KioskScanScreen());
            }
        }
    }
}
