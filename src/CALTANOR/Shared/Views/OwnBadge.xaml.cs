/*
 * Shows the user's ten latest badge activities above two buttons that store a badge-in or
 * badge-out in the local activity repository. A press locks both buttons, checks the stored
 * LocationServiceMandatory setting and probes the server. A BackgroundWorker then refreshes that
 * setting and reads coordinates, and its completion handler stores the badge, stores it without a
 * location, or shows a warning. The setting value also acts as status: "0" blocks the user, "100"
 * makes location mandatory and "300" keeps an optional fix. The page registers itself on App, so
 * other code can call UpdateList.
 */
using FentaZa.Core.Entities;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Locale;
using FentaZa.Core.Services;
using CALTANOR.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestSharp;
using CALTANOR.Entities.ValueObjects;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RestSharp.Extensions;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnBadge : ContentPage
    {
        /// <summary>
        /// Bound to listData and rebuilt on the main thread by UpdateList.
        /// </summary>
        private ObservableCollection<ListItem> UserActivity;
        /// <summary>
        /// Set by PerformAction before the worker starts and read later by PerformBadge to decide
        /// whether the token must be checked.
        /// </summary>
        private bool _isServerOnline;
        /// <summary>
        /// Read and written only by ActionIsReady.
        /// </summary>
        private DateTime LastActionTime { get; set; }
        private ILogService logService = DependencyService.Get<ILogService>();

        public OwnBadge()
        {
            InitializeComponent();
            UserActivity = new ObservableCollection<ListItem>();
            listData.ItemsSource = UserActivity;
            lbWellcome.Text = L10N.Localize("Hi") + " " + App.settingRepository().Get("UserName", "Unknown");
            btnIn.Text = L10N.Localize("BADGEIN");
            btnIn.BackgroundColor = Color.FromHex("#DC6D0E");
            btnOut.BackgroundColor = Color.FromHex("#14C190");
            btnOut.Text = L10N.Localize("BADGEOUT");
            lbYla.Text = L10N.Localize("YourLatestActivities");

            var context = Xamarin.Forms.Forms.Context;
            // Reads the version name from the Android package manager, through the Forms context.
            labelVersion.Text = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;


            var formattedString = new FormattedString();
            string your = L10N.Localize("Your");
            string latestActivities = L10N.Localize("LatestActivities");

            formattedString.Spans.Add(new Span { Text = your + " " });
            formattedString.Spans.Add(new Span { Text = latestActivities, FontAttributes = FontAttributes.Bold });
            // Replaces the plain caption set above with two spans, "Your" and a bold
            // "LatestActivities".
            lbYla.FormattedText = formattedString;

            string startToTrack = L10N.Localize("StartToTrack");

            listData.IsPullToRefreshEnabled = true;

            // Clears every selection straight away, so rows only display data and show no lasting
            // highlight.
            this.listData.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            this.listData.Refreshing += ListData_Refreshing;

            UpdateList();
            UpdateButtonStatus();
            ((App)Application.Current).ownBadge = this;
        }

        private void ListData_Refreshing(object sender, EventArgs e)
        {
            // Syncs activities and passes UpdateList as the callback; UpdateList clears
            // IsRefreshing, which ends the pull-to-refresh spinner.
            App.activitySyncService().TriggerSyncData(UpdateList);
        }

        public void btnIn_Clicked(object sender, EventArgs e)
        {
                // The caption is read before PerformAction overwrites it with "Sending...".
                // InsertBadgeLocal later matches this text against the localized BADGEIN to choose
                // In or Out.
                PerformAction(btnIn.Text);
        }

        public void btnOut_Clicked(object sender, EventArgs e)
        {
                PerformAction(btnOut.Text);
        }

        private void PerformAction(string btnText)
        {
            // Both buttons stay locked until UpdateButtonStatus runs, either through UpdateList
            // after a stored badge or through ShowWarning.
            btnIn.IsEnabled = false;
            btnOut.IsEnabled = false;
            btnIn.Text = L10N.Localize("Sending") + "...";
            btnOut.Text = L10N.Localize("Sending") + "...";
            Coordinates location = new Coordinates();

            // When the user is blocked, IsUserExist has already queued the switch to the PIN page,
            // so the locked buttons go away with this page.
            if (!IsUserExist())
            {
                return;
            }
            
            BackgroundWorker worker = new BackgroundWorker();

            bool islocationServiceIsMandatory = false;

            // The server probe runs on the calling thread before the worker starts; PerformBadge
            // reads the result later.
            _isServerOnline = App.RestService().VerifyServer();

            worker.DoWork += (object sender, DoWorkEventArgs args) => {
                islocationServiceIsMandatory = CheckLocationServiceMandatory();
                // Both calls run off the UI thread. A call that throws leaves location at its
                // default of (0, 0).
                location = App._geoLocationHelper.GetCoordinatesXY(App.IsFirstTimeGeoLocation());
            };

            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) => {
                // A check that threw counts as mandatory with no fix, so the badge is not recorded.
                if (islocationServiceIsMandatory || args.Error != null)
                {
                    // Mandatory mode needs both coordinates to be non-zero. For example, (0, 5)
                    // leads to the warning and nothing is stored.
                    if (location.X != 0 && location.Y != 0)
                        this.PerformBadge(btnText, location);
                    else
                        this.ShowWarning(location, btnText);
                }
                else
                {
                    // Not mandatory: unless the setting is "300", the fix is dropped and the badge
                    // is stored with default Coordinates.
                    if (!IsLocationOptional())
                        location = new Coordinates();

                    this.PerformBadge(btnText, location);
                }
            };
            // Starts the application log on the thread pool, in parallel with the worker and
            // without awaiting it.
            Task.Run(() => logService.StartAppLog());
            worker.RunWorkerAsync();
        }

        private bool CheckLocationServiceMandatory()
        {
            var locationServiceMandatory = false;

            // The return value of this service call is ignored; the decision is read back from the
            // stored setting afterwards.
            App.userInfoService().CheckLocationServiceMandatory(App.TokenService(), App.DeviceId());
            var LocationServiceMandatory = App.settingRepository().Get("LocationServiceMandatory", "Unknown");
            // Only "100" counts as mandatory. A missing key reads as "Unknown" and gives false.
            if (LocationServiceMandatory == "100")
            {
                locationServiceMandatory = true;
            };

            return locationServiceMandatory;
        }

        private bool IsLocationOptional()
        {
            var locationOptional = false;

            var LocationServiceMandatory = App.settingRepository().Get("LocationServiceMandatory", "Unknown");
            // Only "300" keeps the coordinates when location is not mandatory.
            if (LocationServiceMandatory == "300")
            {
                locationOptional = true;
            };

            return locationOptional;
        }

        /// <summary>
        /// Async void, so the caller continues without waiting for the dialog. Whether or not the
        /// user agrees to open settings, no badge is stored for this press.
        /// </summary>
        private async void ShowWarning(Coordinates location, string text)
        {

            var warning = L10N.Localize("Warning");
            var description = L10N.Localize("PleaseEnableLocationServiceToPerformThisAction");
            var yes = L10N.Localize("Yes");
            var no = L10N.Localize("No");

            if (location.X == 0 || location.Y == 0)
            {
                // The buttons, with their captions, come back only after the user answers.
                var answer = await this.DisplayAlert(warning, description, yes, no);
                btnIn.IsEnabled = true;
                btnOut.IsEnabled = true;
                UpdateButtonStatus();

                if (answer)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {

                        DependencyService.Get<IGeoLocationHelper>().OpenSettings();
                    }
                    else
                    {
                        DependencyService.Get<IGeoLocationHelper>().OpenSettings();
                    }

                }
            }

        }

        /// <summary>
        /// With the server reachable, an invalid token stops the badge and CheckValidation shows
        /// the PIN page. With the server unreachable, the badge is stored without any token check.
        /// </summary>
        private void PerformBadge(string text, Coordinates location)
        {
            if (_isServerOnline)
            {
                var validAuth = CheckValidation();

                if (!validAuth)
                {
                    return;
                }

                InsertBadgeLocal(text, location);
            }
            else
            {
                InsertBadgeLocal(text, location);
            }
        }

        private void InsertBadgeLocal(string text, Coordinates location)
        {
            // Any caption other than the localized BADGEIN is stored as Out. Each record holds
            // DateTime.Now, the user id and the coordinates, which are (0, 0) when no location is
            // kept.
            if (text == L10N.Localize("BADGEIN"))
                App.ActivityRepository().InsertDefault(CALTANOR.Entities.Enums.Event.In, DateTime.Now, App.UserInfo().Id.ToString(), location.X, location.Y);
            else
                App.ActivityRepository().InsertDefault(CALTANOR.Entities.Enums.Event.Out, DateTime.Now, App.UserInfo().Id.ToString(), location.X, location.Y);

            UpdateList();
        }

        /// <summary>
        /// Returns false only when the token service reports Invalid. In that case the token is
        /// reset and the main page becomes the PIN page, wrapped in a NavigationPage on every
        /// platform except iOS.
        /// </summary>
        private bool CheckValidation()
        {
            var valid = true;
            if (App.TokenService().CheckToken(App.DeviceId()) == TokenRequestStatus.Invalid)
            {
                valid = false;
                App.TokenService().Reset();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new PinPage();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PinPage());
                    }
                });
            }
            return valid;
        }

        #region Utils
        /// <summary>
        /// An unreachable server or an empty or whitespace message counts as valid. Otherwise the
        /// method returns false at once, while the warning is queued on the main thread and the
        /// buttons are restored only after it is dismissed.
        /// </summary>
        private bool IsWorkerStatusValid()
        {
            if (!(App.RestService()).VerifyServer())
            {
                return true;
            }

            //Vefify worker status
            var workerStatusMessage = App.KioskWorkerService().VerifyWorkerStatus();

            if (string.IsNullOrWhiteSpace(workerStatusMessage) || string.IsNullOrEmpty(workerStatusMessage))
            {
                return true;
            }

            Device.BeginInvokeOnMainThread(async () => {

                await DisplayAlert(L10N.Localize("Warning"), workerStatusMessage, "Ok");

                UpdateButtonStatus();
            });

            return false;
        }

        public void UpdateList()
        {
            // All work runs on the main thread, because UserActivity is bound to the list view.
            // Take(10) keeps the first ten items in whatever order GetAll returns them.
            Device.BeginInvokeOnMainThread(() => {
                var list = App.ActivityRepository().GetAll().Take(10);
                UserActivity.Clear();
                foreach (var activity in list)
                    UserActivity.Add(new ListItem() { Event = (int)activity.Event, Time = activity.Time, Synchronized = activity.Synchronized });
                // Restoring the buttons here is what unlocks them after a badge has been stored.
                UpdateButtonStatus();
                listData.IsRefreshing = false;
            });
        }

        /// <summary>
        /// The strings are localized on the calling thread, and the button properties are set on
        /// the main thread. Captions, colors and the enabled state all go back to their defaults.
        /// </summary>
        private void UpdateButtonStatus()
        {
            string tracking = L10N.Localize("Tracking");
            string l10Nbadgeout = L10N.Localize("BADGEOUT");
            string l10Nbadgein = L10N.Localize("BADGEIN");
            string startToTrack = L10N.Localize("StartToTrack");

            Device.BeginInvokeOnMainThread(() =>
            {
                btnIn.Text = l10Nbadgein;
                btnIn.BackgroundColor = Color.FromHex("#DC6D0E");
                btnIn.TextColor = Color.White;
                btnIn.IsEnabled = true;

                btnOut.Text = l10Nbadgeout;
                btnOut.BackgroundColor = Color.FromHex("#14C190");
                btnOut.TextColor = Color.White;
                btnOut.IsEnabled = true;
            });
        }

        private bool IsUserExist()
        {
            var valid = true;
            var locationStatus = App.settingRepository().Get("LocationServiceMandatory", "Unknown");
            // A setting of "0" marks the user as not allowed. The token is reset and the main page
            // is swapped to the PIN page in the same way as CheckValidation does.
            if (locationStatus == "0")
            {
                valid = false;
                App.TokenService().Reset();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new PinPage();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PinPage());
                    }
                });
            }
            return valid;
        }
        //true no delay
        private bool ActionIsReady()
        {
            var lastActionInMinutes = 0;
            var lastActionInSeconds = 0;
            if (LastActionTime.TimeOfDay.Minutes == 0)
            {
                LastActionTime = DateTime.Now;
                lastActionInMinutes = 4;
            }
            else
            {
                lastActionInMinutes = DateTime.Now.TimeOfDay.Minutes - LastActionTime.TimeOfDay.Minutes;
                var secondsSpan = DateTime.Now.TimeOfDay - LastActionTime.TimeOfDay;
                var seconds = secondsSpan.TotalSeconds;
                lastActionInSeconds = (int)seconds;
            }

            if (lastActionInMinutes < 2)
            {
                if (Math.Abs(lastActionInSeconds) > 16)
                {
                    LastActionTime = DateTime.Now;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                LastActionTime = DateTime.Now;
            }
            return true;
        }
        #endregion

        private async void BtnLocation_OnClicked(object sender, EventArgs e)
        {
            // Pushes onto this page's own navigation stack, so the back button returns here.
            await Navigation.PushAsync(new FentaZa.Core.Views.LocationListPage());
        }
    }
}
