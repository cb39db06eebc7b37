/*
 * Drives the fingerprint reader screen in three modes, each chosen by a constructor. The
 * identification mode turns a READ_END profile id into a user lookup and sends the kiosk to the
 * in/out, vendor-selection, inactive or error page. The enrollment mode waits for lift-finger
 * feedback and rebuilds KioskFingerScanWelcomePage to advance the step, then starts the camera
 * when enrollment ends. The registration mode only stores an onboarding status. Every path posts
 * UI work to the main thread through Device.BeginInvokeOnMainThread, and OnDisappearing tears down
 * the subscriptions of both messaging modes.
 */
using System;
using System.Linq;
using CALTANOR.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Locale;

namespace CALTANOR.Shared.Views
{
    using FentaZa.Core.Entities;
    using FentaZa.Core.Utilities;
    using Newtonsoft.Json;


    using CALTANOR.Entities;
    using CALTANOR.Entities.ValueObjects;
    using CALTANOR.Services;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFingerScanningPage : ContentPage
    {
        private static readonly ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskFingerScanningPage.xaml.cs");

        /// <summary>
        /// Only the registration constructor sets this.
        /// </summary>
        private OnboardingStatus _onboardingStatus;
        ImageSource image;

        /// <summary>
        /// Set only by the enrollment constructor. In the other modes it is null, which is why the
        /// code that reads _userData.id checks isOnboarding or belongs to the enrollment flow.
        /// </summary>
        DeviceUserData _userData;
        bool isOnboarding;

        #region Constructor
        /// <summary>
        /// This is the identification mode. enabledDevices is passed to every error screen it
        /// opens.
        /// </summary>
        public KioskFingerScanningPage(string headerText, bool enabledDevices)
        {
            InitializeComponent();
            isOnboarding = false;

            aboutList.GestureRecognizers.Add(new TapGestureRecognizer
                                                 {
                                                     Command = new Command(() =>
                                                                 {
                                                                     DisplayAlert("About", App.GetAboutInfo(), "Close");
                                                                 })
                                                 });
            lblHeader.Text = headerText;

            // READ_END carries the matched template's profile-manage id. The reader is disabled
            // before anything else, so no second read can arrive while the next page is built.
            MessagingCenter.Subscribe<DeviceService, string>(
                this,
                "READ_END",
                (sender, arg) =>
                    {
                        Device.BeginInvokeOnMainThread
                            (
                                () =>
                                    {
                                        App.DeviceService().DisableFingerPrint();
                                        logger.Info("KioskFingerScanningPage  READ_END   arg=" + arg);
                                        UserKiosk user = App.UserKioskRepository().GetByProfileManageId(arg);
                                        
                                        if (user != null)
                                        {
                                            // The routing checks run in order: inactive first,
                                            // then no organizations, then exactly one, then
                                            // several. An inactive user with organizations
                                            // therefore still gets the inactive page, which shows
                                            // user.Message.
                                            if (!user.Active)
                                            {
                                                Application.Current.MainPage =
                                                    new NavigationPage(new KioskInactiveUserErrorPage(user.Message));
                                            }
                                            else if (user.Organizations == null || user.Organizations.Count() == 0)
                                            {

                                                Application.Current.MainPage =
                                                     new NavigationPage(new KioskErrorScreen("Company not found!", true, false));
                                            }
                                            else if (user.Organizations.Count() <= 1)
                                            {

                                                // With one organization there is no choice to make,
                                                // so the in/out page gets that organization's id and
                                                // name directly.
                                                Application.Current.MainPage =
                                                    new NavigationPage(new KioskRfidInOutPage(user.Id.ToString(), user.FirstName + " " + user.LastName, user.Organizations.First().OrganizationId, user.Organizations.First().Name));

                                            }
                                            else
                                            {
                                                Application.Current.MainPage =
                                                    new NavigationPage(new KioskSelectVendorPage(System.DateTime.Now, user.FirstName + " " + user.LastName, user.Id.ToString(), user));

                                            }
                                        }
                                        else
                                        {
                                            // A template matched on the reader but no local user
                                            // has that id. The template is deleted from the
                                            // reader, so it will not match again.
                                            logger.Info("KioskFingerScanningPage  READ_END   USER IS NULL");
                                            App.DeviceService().DeleteFingerPrint(arg);
                                            Application.Current.MainPage = new NavigationPage(new KioskErrorScreen(L10N.Localize("WorkerNotFound"), true, enabledDevices));
                                        }
                                    });
                    });

            // Identify failures and no-match results go to the same error screen with the reader's
            // message. The reader is disabled first.
            MessagingCenter.Subscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.FINGERPRINT_IDENTIFY_FAILED.ToString(),
                (sender, arg) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            App.DeviceService().DisableFingerPrint();
                            Application.Current.MainPage =
                                new NavigationPage(new KioskErrorScreen(arg.Message, true, enabledDevices));
                        });
                });
            MessagingCenter.Subscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.NO_TEMPLATE_MATCH_FOUND.ToString(),
                (sender, arg) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            App.DeviceService().DisableFingerPrint();
                            Application.Current.MainPage =
                                new NavigationPage(new KioskErrorScreen(arg.Message, true, enabledDevices));
                        });
                });


        }

   

        /// <summary>
        /// This is the enrollment mode. isOnboarding marks that a template for _userData.id exists
        /// on the reader and must be deleted on cancel.
        /// </summary>
        public KioskFingerScanningPage(DeviceUserData userData)
        {
            InitializeComponent();
            BackgroundColor = Color.White;
            _userData = userData;
            isOnboarding = true;

            // The message name matches the welcome page's subscription, but MessagingCenter keys
            // on the argument type too, so this DeviceResponseFeedback subscription is separate.
            // Only REMOVE_FINGER acts, and it rebuilds the welcome page with isNotFirstTime true
            // so the step counter advances instead of resetting.
            MessagingCenter.Subscribe<DeviceService, DeviceResponseFeedback>(
                this,
                DeviceResponseType.ON_FINGERPRINT_ENROLL.ToString(),
                (sender, arg) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                if (arg == DeviceResponseFeedback.REMOVE_FINGER)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage =
                                                new NavigationPage(new KioskFingerScanWelcomePage(userData, true));
                                        });
                                }
                            });
                    });

            // Stores the reader's identity on the user and starts the camera. It passes this page
            // as the first argument, where the welcome page passes itself as the second.
            MessagingCenter.Subscribe<DeviceService, string>(
                this,
                "ENROLL_END",
                (sender, arg) =>
                    {
                        logger.Info("KioskFingerScanningPage .ctor   ENROLL_END  arg=" + arg);
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                userData.FingerPrintIdentity = arg;
                                App._cameraHelper.StartCamera(this, null);
                            });
                    });

            // Failure clears the reader state for this user so a later enrollment starts fresh,
            // then shows an error with devices disabled.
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
        }

        /// <summary>
        /// One teardown serves every mode. It covers the message names of both the identification
        /// and enrollment constructors, so whichever set was subscribed is removed once the page
        /// leaves.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<DeviceService, string>(this, "ENROLL_END");
            MessagingCenter.Unsubscribe<DeviceService, string>(this, DeviceResponseType.ERROR.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseFeedback>(
                this,
                DeviceResponseType.ON_FINGERPRINT_ENROLL.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.FINGERPRINT_ENROLLMENT_FAILED.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.FINGERPRINT_IDENTIFY_FAILED.ToString());
            MessagingCenter.Unsubscribe<DeviceService, DeviceResponseData>(
                this,
                DeviceResponseErrorType.NO_TEMPLATE_MATCH_FOUND.ToString());
            MessagingCenter.Unsubscribe<DeviceService, string>(
                this,
                "READ_END");
        }

        
        #endregion
        #region Registration constructor

        /// <summary>
        /// Only stores the status. No subscriptions are made and isOnboarding stays false, so
        /// cancel here deletes nothing.
        /// </summary>
        public KioskFingerScanningPage(OnboardingStatus onboardingStatus)
        {
            InitializeComponent();
            BackgroundColor = Color.White;
            _onboardingStatus = onboardingStatus;
        }
        #endregion

        #region events
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Fills the progress bar linearly over 900 ms each time the page appears.
            await this.scanProgressBar.ProgressTo(1, 900, Easing.Linear);
        }

        private void UpdateImage(ImageSource fingerImageSource)
        {
            ImageFinger.Source = fingerImageSource;
        }


        /// <summary>
        /// The template is deleted only in enrollment mode, since _userData is null in the other
        /// modes.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    if (isOnboarding)
                    {
                        App.DeviceService().DeleteFingerPrint(_userData.id);
                    }

                    Application.Current.MainPage =
                        new NavigationPage(new KioskScanScreen());
                });
        }

        /// <summary>
        /// The null check runs before dispatching, so a missing image queues no work. The reader is
        /// disabled after the finished page is set.
        /// </summary>
        public void FinishOnboarding(byte[] imageData)
        {
            if (imageData != null)
            {
                Device.BeginInvokeOnMainThread(() =>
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
                        App.DeviceService().DisableFingerPrint();
                    });
            }
        }

        /// <summary>
        /// Unlike the welcome page, this deletes the template on every platform and dispatches to
        /// the main thread.
        /// </summary>
        public void ReturnToScanScreen()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    App.DeviceService().DeleteFingerPrint(_userData.id);
                    Application.Current.MainPage =
                        new NavigationPage(new KioskScanScreen());
                });
        }

        #endregion
    }
}
