/*
 * Login screen that either resumes a stored PIN session at construction or validates a newly
 * entered PIN, then routes to the agreement, badge, day-crew or kiosk screens. At startup,
 * CheckActivation checks the stored token online or falls back to LoadOfflineMode. The validate
 * button runs Handle_Clicked on a worker thread, which looks up the server endpoint for the PIN,
 * activates the token and passes the status to ActivateToken. Both paths set the static PinService
 * flags before replacing Application.Current.MainPage, and they do their UI work through
 * BeginInvokeOnMainThread. Twenty quick taps on a gesture target open EEPasswordPage.
 */
using System;
using System.Linq;
using System.Threading;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Services;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Locale;
using FentaZa.Core.Utilities;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
    public partial class PinPage : ContentPage
    {
        private static readonly ILogger logger =
            DependencyService.Get<ILogManager>()
                .GetLogger(
                    "/Users/runner/work/1/s/FentaZa.Core/Views/PinPage.xaml.cs");

        private readonly ILogService logService = DependencyService.Get<ILogService>();
        /// <summary>
        /// Time of the previous counted tap. It is null until the first tap and again after a
        /// completed run.
        /// </summary>
        private DateTime? LastTap;
        /// <summary>
        /// Taps counted in the current run. A late tap resets the count to 1.
        /// </summary>
        private byte NumberOfTaps;
        /// <summary>
        /// The count reaches 19 before the final tap, so the 20th quick tap is the one that opens
        /// the password page.
        /// </summary>
        private const int NumberOfTapsRequired = 20;
        /// <summary>
        /// Maximum gap in milliseconds for taps to belong to one run. A gap of exactly 1000 ms
        /// already breaks the run.
        /// </summary>
        private const int ToleranceInMs = 1000;

        public string deviceID;

        public PinPage()
        {
            InitializeComponent();
            // Stores a fresh random session id every time this page is constructed. The
            // asynchronous set is not awaited.
            PreferencesHelper<Guid>.SetAsync("SESSION_ID", System.Guid.NewGuid());

            // Looks up the stored PIN synchronously inside the constructor, including any server
            // check. The resulting screen change is queued to the main thread.
            CheckActivation();


            textPinCode.HeightRequest = 50;
            textUserName.HeightRequest = 50;
        }

        /// <summary>
        /// Opens EEPasswordPage after 20 taps that are each less than ToleranceInMs apart. Taps 1
        /// to 19 raise NumberOfTaps from 0 to 19. Tap 20 finds 19, replaces the main page and
        /// resets both the counter and the timestamp.
        /// </summary>
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // A late tap restarts the count at 1 rather than 0, because that tap is itself the
            // first of the new run.
            if (LastTap != null && (DateTime.Now - LastTap.Value).TotalMilliseconds >= ToleranceInMs)
            {
                NumberOfTaps = 1;
                LastTap = DateTime.Now;
                return;
            }

            if (NumberOfTaps == NumberOfTapsRequired - 1)
            {
                Application.Current.MainPage = new NavigationPage(new EEPasswordPage());
                NumberOfTaps = 0;
                LastTap = null;
            }
            else
            {
                // Byte addition yields an int, hence the cast. The value stays at 19 or below
                // because it is reset when 19 is reached.
                NumberOfTaps = (byte) (NumberOfTaps + 1);
                LastTap = DateTime.Now;
            }
        }

        /// <summary>
        /// Restores the idle look each time the page appears: the spinner is hidden and the PIN
        /// entry is visible.
        /// </summary>
        protected override void OnAppearing()
        {
            actIndicator.IsVisible = false;
            actIndicator.IsRunning = false;
            textPinCode.IsVisible = true;
        }

        /// <summary>
        /// Decides at startup whether a previously activated PIN can skip the login form. Without a
        /// stored API endpoint, the stored PIN is dropped and the form is shown. Otherwise the
        /// server is probed. When it is reachable, the token status chooses between the user flow,
        /// the kiosk flow and offline mode; when it is not, offline mode runs directly.
        /// </summary>
        private void CheckActivation()
        {
            var lastPin = App.TokenService().GetLastActivatedPin();
            var isOnline = false;

            // Blocks on the asynchronous preference read with .Result. Handle_Clicked writes this
            // key after an endpoint lookup.
            if (string.IsNullOrEmpty(PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result))
            {
                lastPin = null;
            }
            else
            {
                isOnline = App.RestService().VerifyServer();
            }


            if (!string.IsNullOrEmpty(deviceID))
            {
                App.settingRepository().Set("DeviceId", deviceID);
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null PIN means nothing to resume, so only the spinner reset below runs and the
                // form stays.
                if (lastPin != null)
                {
                    if (isOnline)
                    {
                        // Statuses other than these three, such as Invalid or Expired, cause no
                        // navigation and leave the PIN form in place.
                        switch (App.TokenService().CheckToken(App.DeviceId()))
                        {
                            case TokenRequestStatus.Valid:
                                // The resume path forces a data sync before loading user details,
                                // whereas a fresh login in ActivateToken clears the sync data
                                // instead.
                                App.activitySyncService().ForceSyncData();

                                //GET USER NAME
                                App.userInfoService().GetUserName(App.TokenService(), App.DeviceId());
                                App.userInfoService()
                                    .GetUserData(App.TokenService(), App.DayCrewService().CrewMemberRepository,
                                        App.DayCrewService().DayCrewRepository, App.DeviceId());

                                // A first login with this PIN goes to the agreement page. iOS gets
                                // the page directly, while other platforms wrap it in a
                                // NavigationPage; the same split recurs throughout this class.
                                if (App.IsFirstTimePinCodeLogin(lastPin.PinCode))
                                {
                                    if (Device.RuntimePlatform == Device.iOS)
                                        Application.Current.MainPage = new AgreementPage();
                                    else
                                        Application.Current.MainPage = new NavigationPage(new AgreementPage());

                                    PinService.IsKiosk = false;
                                    PinService.IsAutenticated = true;
                                    PinService.IsVendorForeman =
                                        App.UserInfo().WorkerTagResult.Equals(WorkerTag.VendorForeman);
                                    // Leaves the lambda early, so the spinner reset below is
                                    // skipped because the page has already been replaced.
                                    return;
                                }
                                else
                                {
                                    //CHECK FORCE LOCATION SERVICE
                                    App.userInfoService()
                                        .CheckLocationServiceMandatory(App.TokenService(), App.DeviceId());
                                    OpenVacs();
                                }

                                break;

                            case TokenRequestStatus.ValidKiosk:
                                OpenKiosk();
                                // Awaited only after the kiosk screen has been set.
                                await logService.StartAppLog();
                                break;

                            // The server answered the probe but the token check reports a broken
                            // connection, so this is handled the same way as an unreachable
                            // server.
                            case TokenRequestStatus.ConnectionBroken:
                                LoadOfflineMode(lastPin);
                                break;
                        }
                    }
                    else
                    {
                        LoadOfflineMode(lastPin);
                    }
                }

                actIndicator.IsVisible = false;
                actIndicator.IsRunning = false;
                textPinCode.IsVisible = true;
            });
        }

        /// <summary>
        /// Chooses a flow from the stored PIN alone, without contacting the server. It sets the
        /// session flags itself only on the agreement branch, since OpenKiosk and OpenVacs set
        /// their own.
        /// </summary>
        private void LoadOfflineMode(Pin lastPin)
        {
            // PINs of 8 characters or fewer are treated as kiosk PINs. For example, an 8-character
            // PIN opens the kiosk, while a 9-character one goes to the agreement page on first
            // login and to OpenVacs otherwise.
            if (lastPin.PinCode.Length <= 8)
            {
                OpenKiosk();
                return;
            }


            if (App.IsFirstTimePinCodeLogin(lastPin.PinCode))
            {
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new AgreementPage();
                else
                    Application.Current.MainPage = new NavigationPage(new AgreementPage());

                PinService.IsKiosk = false;
                PinService.IsAutenticated = true;
                PinService.IsVendorForeman = App.UserInfo().WorkerTagResult.Equals(WorkerTag.VendorForeman);
            }
            else
            {
                OpenVacs();
            }
        }

        /// <summary>
        /// Sets the non-kiosk session flags and routes by worker tag. Vendor foremen continue to
        /// LoadNextScreen for the day-crew decision, and everyone else lands on OwnBadge.
        /// </summary>
        private void OpenVacs()
        {
            if (App.UserInfo().WorkerTagResult.Equals(WorkerTag.VendorForeman))
            {
                PinService.IsKiosk = false;
                PinService.IsAutenticated = true;
                PinService.IsVendorForeman = true;
                LoadNextScreen();
            }
            else
            {
                PinService.IsKiosk = false;
                PinService.IsAutenticated = true;
                PinService.IsVendorForeman = false;

                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new OwnBadge();
                else
                    Application.Current.MainPage = new NavigationPage(new OwnBadge());
            }
        }

        /// <summary>
        /// Marks the session as an authenticated kiosk, starts App's main timer, shows the kiosk
        /// scan screen and then enables the device's barcode reader.
        /// </summary>
        private void OpenKiosk()
        {
            PinService.IsKiosk = true;
            PinService.IsAutenticated = true;
            PinService.IsVendorForeman = false;

            App.StartMainTimer();
            if (Device.RuntimePlatform == Device.iOS)
            {
                Application.Current.MainPage = new KioskScanScreen(false, false);
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
            }


            App.DeviceService().EnableBarCodeReader();
        }

        private void GoToDayCrewListPage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                actIndicator.IsRunning = false;
                actIndicator.IsVisible = false;

                // This timestamp is what LoadNextScreen compares by calendar day. Once the list
                // has been opened today, the date branch there stops matching until the next day.
                App.SetLastAccessDayCrewList(DateTime.Now);

                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new DayCrewStartPage();
                else
                    Application.Current.MainPage = new NavigationPage(new DayCrewStartPage());
            });
        }


        /// <summary>
        /// Picks the vendor foreman's start screen. The day-crew list opens when no crew is
        /// selected for this foreman and either the foreman is ready to badge in with no crew
        /// badge-out recorded, or is setting the list for the first time. The list also opens when
        /// it was last accessed on an earlier calendar day. In every other case the day-crew main
        /// page opens.
        /// </summary>
        private void LoadNextScreen()
        {
            // clock in but not badge in
            if (App.IsReadyToBadgeIn() && !App.IsLastCrewBadgeOutExist() &&
                !App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id).Any())
            {
                //IF APP WAS CLOSED AFTER CLOCK-IN
                App.SetIsDayBadgeActivated(false);
                GoToDayCrewListPage();
            }
            else if (App.IsFirstTimeInSetDayCrewList() &&
                     !App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id).Any())
            {
                //IF USER IS LOGGING IN VENDOR FOREMAN APP FOR THE FIRST TIME
                GoToDayCrewListPage();
            }
            else if (Convert.ToInt32(App.LastAccessDayCrewList().ToString("yyyyMMdd")) <
                     Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")))
            {
                //IF APP WAS OPENED ON THE NEXT DAY AND WASN*T CLOCKED IN YET
                GoToDayCrewListPage();
            }
            else
            {
                //TO DAY-CREW APP
                Device.BeginInvokeOnMainThread(() =>
                {
                    actIndicator.IsRunning = false;
                    actIndicator.IsVisible = false;

                    if (Device.RuntimePlatform == Device.iOS)
                        Application.Current.MainPage = new DayCrewMainPage();
                    else
                        Application.Current.MainPage = new NavigationPage(new DayCrewMainPage());
                });
            }
        }


        /// <summary>
        /// Clears the previous result and enables the validate button only when the PIN field holds
        /// non-whitespace text.
        /// </summary>
        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            imageStatus.IsVisible = false;
            labelPinStatusOne.IsVisible = false;
            labelPinStatusTwo.IsVisible = false;


            if (string.IsNullOrWhiteSpace(textPinCode.Text))
            {
                buttonValidatePin.IsEnabled = false;
            }
            else
            {
                buttonValidatePin.IsEnabled = true;
            }

            var pinCodeEntry = this.FindByName<Entry>("textPinCode");
        }

        /// <summary>
        /// Puts the UI into a validating state and disables the button so the PIN cannot be
        /// submitted twice; ActivateToken re-enables it at the end. The endpoint lookup and token
        /// activation run on a separate thread.
        /// </summary>
        void Handle_Clicked(object sender, EventArgs e)
        {
            labelValidating.IsVisible = true;
            actIndicator.IsVisible = true;
            actIndicator.IsRunning = true;
            buttonValidatePin.IsEnabled = false;
            imageStatus.IsVisible = false;
            labelPinStatusOne.IsVisible = false;
            labelPinStatusTwo.IsVisible = false;

            // Because the lambda is async, the Thread itself ends at the first await and the rest
            // runs wherever the awaited task resumes. The PIN arrives as the start argument, read
            // from textPinCode on the calling thread.
            var pinThread = new Thread(async pin =>
            {
                // Stored settings are wiped before every attempt, including attempts that later
                // fail.
                App.settingRepository().ClearData();

                TokenRequestStatus RequestStatus;

                var resultService = await App.PinManagementService().GetServiceByPinCode((string) pin);
                var endPoint = resultService;

                // An empty endpoint result is reported as Invalid and stops here, so the endpoint
                // preference keeps its previous value.
                if (endPoint == "")
                {
                    ActivateToken(TokenRequestStatus.Invalid);
                    return;
                }

                // Saved before validation, whatever its outcome. CheckActivation reads this key on
                // later starts.
                await PreferencesHelper<string>.SetAsync("API_ENDPOINT", endPoint);

                // iOS skips the connectivity check and always attempts activation. Other platforms
                // report ConnectionBroken without trying when they are offline.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The user-name field's text is passed as the email argument.
                    RequestStatus = ValidatePin((string) pin, textUserName.Text);
                }
                else
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        RequestStatus = TokenRequestStatus.ConnectionBroken;
                    }
                    else
                    {
                        RequestStatus = ValidatePin((string) pin, textUserName.Text);
                    }
                }

                logger.Info("PinPage.Handle_Clicked   status=" + RequestStatus);

                ActivateToken(RequestStatus);
            });
            pinThread.Start(textPinCode.Text);
        }

        /// <summary>
        /// Wraps the raw PIN in a Pin and asks the token service to activate it for this device.
        /// ActivateToken branches on the returned status.
        /// </summary>
        public TokenRequestStatus ValidatePin(string pin, string email)
        {
            var pinToken = new Pin {PinCode = pin};
            var validatePin = App.TokenService().ActivatePin(pinToken, App.DeviceId(), email);

            return validatePin;
        }


        /// <summary>
        /// Shows the outcome of a PIN attempt. Control references are copied into locals, and
        /// coordinates are fetched on the calling thread before the UI work is queued. The status
        /// widgets are shown first and hidden again only for the two success statuses. Error
        /// statuses fill both labels with localized text, and every path ends by logging the status
        /// and restoring the idle controls.
        /// </summary>
        private void ActivateToken(TokenRequestStatus status)
        {
            var pin = textPinCode;
            var b = labelError;
            var imgStatus = imageStatus;
            var statusOne = labelPinStatusOne;
            var statusTwo = labelPinStatusTwo;
            var isFirstTimeGeoLocalion = App.IsFirstTimeGeoLocation();
            // Queried with App's first-time geolocation flag before any UI work is queued.
            Coordinates coordinates = App._geoLocationHelper.GetCoordinatesXY(isFirstTimeGeoLocalion);

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    imgStatus.IsVisible = true;
                    statusOne.IsVisible = true;
                    statusTwo.IsVisible = true;

                    switch (status)
                    {
                        case TokenRequestStatus.Valid:
                            imgStatus.IsVisible = false;
                            statusOne.IsVisible = false;
                            statusTwo.IsVisible = false;

                            PinService.IsAutenticated = true;

                            App.activitySyncService().ClearData();

                            //GET USER NAME
                            App.userInfoService().GetUserName(App.TokenService(), App.DeviceId());
                            App.userInfoService()
                                .GetUserData(App.TokenService(), App.DayCrewService().CrewMemberRepository,
                                    App.DayCrewService().DayCrewRepository, App.DeviceId());
                            App.RefreshUserInfo();


                            PinService.IsKiosk = false;
                            PinService.IsAutenticated = true;
                            PinService.IsVendorForeman = App.UserInfo().WorkerTagResult
                                .Equals(WorkerTag.VendorForeman);

                            // The first-login branch and the returning branch both continue to the
                            // mandatory-location check after the page switch.
                            if (App.IsFirstTimePinCodeLogin(pin.Text))
                            {
                                if (Device.RuntimePlatform == Device.iOS)
                                    Application.Current.MainPage = new AgreementPage();
                                else
                                    Application.Current.MainPage = new NavigationPage(new AgreementPage());
                            }

                            else
                            {
                                // Unlike CheckActivation, this sends vendor foremen straight to
                                // DayCrewStartPage rather than through LoadNextScreen.
                                if (App.UserInfo().WorkerTagResult.Equals(WorkerTag.VendorForeman))
                                {
                                    if (Device.RuntimePlatform == Device.iOS)
                                        Application.Current.MainPage = new DayCrewStartPage();
                                    else
                                        Application.Current.MainPage = new NavigationPage(new DayCrewStartPage());
                                }
                                else
                                {
                                    if (Device.RuntimePlatform == Device.iOS)
                                        Application.Current.MainPage = new OwnBadge();
                                    else
                                        Application.Current.MainPage = new NavigationPage(new OwnBadge());
                                }

                                // Within the Valid case, only returning logins start the app log
                                // here, and the returned task is not awaited.
                                logService.StartAppLog();
                            }


                            //Check if geolocation is mandatory to proceed
                            App.userInfoService().CheckLocationServiceMandatory(App.TokenService(), App.DeviceId());


                            break;

                        case TokenRequestStatus.ValidKiosk:
                            imgStatus.IsVisible = false;
                            statusOne.IsVisible = false;
                            statusTwo.IsVisible = false;
                            // The kiosk flag is saved without awaiting. The page switch is queued
                            // as a further main-thread item, so it runs after this pass, including
                            // the idle reset below. The kiosk screen is wrapped in a
                            // NavigationPage on every platform.
                            PreferencesHelper<bool>.SetAsync("KioskEnabled", true);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.StartMainTimer();
                                Application.Current.MainPage =
                                    new NavigationPage(new KioskScanScreen(false, false));
                                App.DeviceService().EnableBarCodeReader();

                                logService.StartAppLog();
                            });
                            break;
                        // Invalid and Expired show the same pair of messages.
                        case TokenRequestStatus.Invalid:
                            statusOne.Text = L10N.Localize("LoginPasswordInvalid");
                            statusTwo.Text = L10N.Localize("PleaseCheckUserNamePassword");
                            break;
                        case TokenRequestStatus.Expired:
                            statusOne.Text = L10N.Localize("LoginPasswordInvalid");
                            statusTwo.Text = L10N.Localize("PleaseCheckUserNamePassword");
                            break;
                        case TokenRequestStatus.ConnectionBroken:
                            statusOne.Text = L10N.Localize("VerifyYourConnection");
                            statusTwo.Text = L10N.Localize("PleaseCheckUserNamePassword");
                            break;
                        case TokenRequestStatus.Error:
                            statusOne.Text = L10N.Localize("ThereIsAnError");
                            statusTwo.Text = L10N.Localize("TryAgainAndCallFentaZaAdminsIfTheIssuePersists");
                            break;
                        case TokenRequestStatus.InvalidUserNameOrPassword:
                            statusOne.Text = L10N.Localize("InvalidUserNameOrPassword");
                            statusTwo.Text = L10N.Localize("TryAgainAndCallFentaZaAdminsIfTheIssuePersists");
                            break;
                        default:
                            statusOne.Text = L10N.Localize("UnknowStatus");
                            statusTwo.Text = L10N.Localize("DevOnly");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception shows its full text in the second label and is logged with its
                    // message. The status log and the reset below still run.
                    statusOne.Text = L10N.Localize("CriticalError");
                    statusTwo.Text = ex.ToString();
                    logService.SaveLog(App.defaulDbPath,
                        "[PinPage] Error ActivateToken with message " + ex.Message);
                }

                //INSERT LOG
                logService.SaveLog(App.defaulDbPath,
                    "[PinPage][ActivateToken] Pin Status: " + status);

                // Always runs after the switch and re-enables the button disabled in
                // Handle_Clicked, even when the page has already been replaced.
                labelValidating.IsVisible = false;
                actIndicator.IsVisible = false;
                actIndicator.IsRunning = false;
                buttonValidatePin.IsEnabled = true;
            });
        }
    }
}
