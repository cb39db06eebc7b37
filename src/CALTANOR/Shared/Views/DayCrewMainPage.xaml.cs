/*
 * Shows a foreman's day-crew dashboard: a greeting, a status line, badge buttons, the foreman's
 * own latest activity and a list of selected crew members with their latest IN/OUT event. The
 * constructor loads crew data through App repositories and fills dayCrewList, which the ListView
 * shows as a sorted copy. A day-crew badge first checks the location setting and token, gets
 * coordinates on a worker thread, then has BadgeManager write one activity for the foreman and one
 * per listed member with a shared timestamp. BadgeManager then flips App's ready-to-badge-in flag,
 * and UpdateList redraws the rows and buttons. UI changes made from background threads go through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.Content;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using FentaZa.Core.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    public partial class DayCrewMainPage : ContentPage
    {
        /// <summary>
        /// Row models for the list. It is filled once by LoadList and changed in place by
        /// BadgeManager and UpdateList. The ListView is only ever given sorted copies, so each
        /// change needs ItemsSource to be reassigned before it shows.
        /// </summary>
        private ObservableCollection<DayCrewView> dayCrewList { get; set; }

        /// <summary>
        /// Crew members of the current foreman, loaded in LoadList. They are used only to match
        /// names to DayCrew entries.
        /// </summary>
        private IEnumerable<CrewMember> crewMemberListTemp { get; set; }
        /// <summary>
        /// DayCrew entities behind dayCrewList. BadgeManager writes new Details and LastUpdate
        /// values into them and saves them back through the repository.
        /// </summary>
        private IEnumerable<DayCrew> dayCrewListTemp { get; set; }

        public DayCrewMainPage()
        {
            // Must run first, because every named control used below is created by the XAML load.
            InitializeComponent();

            String welcomeText = L10N.Localize("Hi") + " ";
            // Falls back to "Unknown" when no user name has been stored.
            labelUser.Text = welcomeText + (App.settingRepository().Get("UserName", "Unknown"));
            // This plain text is replaced by the formatted text that ManageBadgeScreen assigns
            // shortly after.
            labelInfo.Text = L10N.Localize("StartToTrackDayCrewActivity");
            btnBadgeInDayCrew.Text = L10N.Localize("BADGEINDAYCREW");
            btnBadgeIndividualWorker.Text = L10N.Localize("BADGEINDIVIDUALWORKER");
            btnEditDayCrew.Text = L10N.Localize("EDITDAYCREW");
            labelAlphabetical.Text = L10N.Localize("Alphabetical");
            labelLastActions.Text = L10N.Localize("LastActions");
            labelYourselfName.Text = L10N.Localize("Yourself");
            labelYourselfActivity.Text = L10N.Localize("PleaseWait") + "...";
            buttonBackToTop.Text = L10N.Localize("BACKTOTOP");

            var context = Forms.Context;
            // Reads the app version name from the Android package manager through the Forms
            // context.
            labelVersion.Text = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

            ManageBadgeScreen();
            // The collection must exist before LoadList, which adds rows to it.
            dayCrewList = new ObservableCollection<DayCrewView>();
            LoadList();

            ((App)Application.Current).dayCrewMainPage = this;
        }

        /// <summary>
        /// Sets the badge button caption and colours and the three-span status line from two App
        /// flags. When the crew is ready to badge in, the button offers badge-in; otherwise it
        /// offers badge-out. The status line says "start to track" before any day badge, "tracking"
        /// while badged in, and "continue to track" after a badge-out. In each case the middle "Day
        /// Crew" span is bold. It is called again from UpdateButtonStatus after every badge.
        /// </summary>
        private void ManageBadgeScreen()
        {
            String badgeInIntDayCrewext = L10N.Localize("BADGEINDAYCREW");
            String badgeOutIntDayCrewText = L10N.Localize("BADGEOUTDAYCREW");

            String startToTrackText = L10N.Localize("StartToTrack");
            // The spaces around the localized word keep it apart from the spans on either side.
            String dayCrewText = " " + L10N.Localize("DayCrew") + " ";
            String activityText = L10N.Localize("activity");

            String trackingText = L10N.Localize("Tracking");

            String dayCrewText2 = " " + L10N.Localize("DayCrew") + " ";
            String continueTotrackText = L10N.Localize("ContinueToTrack") + " ";

            // The two branches use different colours, so badge-in and badge-out look different.
            if (App.IsReadyToBadgeIn())
            {
                btnBadgeInDayCrew.Text = badgeInIntDayCrewext;
                btnBadgeInDayCrew.BackgroundColor = Color.FromHex("#14C190");
                btnBadgeInDayCrew.TextColor = Color.White;
            }
            else
            {
                btnBadgeInDayCrew.Text = badgeOutIntDayCrewText;
                btnBadgeInDayCrew.BackgroundColor = Color.FromHex("#DC6D0E");
                btnBadgeInDayCrew.TextColor = Color.White;
            }

            FormattedString formattedString = new FormattedString();
            // Not yet activated means no day-crew badge has been made. BadgeManager sets this flag
            // on its first run.
            if (!App.IsDayBadgeActivated())
            {
                // Start to track Day Crew activity.
                formattedString.Spans.Add(new Span
                {
                    Text = startToTrackText,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = dayCrewText,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = activityText,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
            }
            else if (!App.IsReadyToBadgeIn())
            {
                // Tracking Day Crew activity.
                formattedString.Spans.Add(new Span
                {
                    Text = trackingText,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = dayCrewText2,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = activityText + "...",
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
            }
            else
            {
                // Continue to track Day Crew activity.
                formattedString.Spans.Add(new Span
                {
                    Text = continueTotrackText,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = dayCrewText2,
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = activityText + "...",
                    FontFamily = "Open Sans",
                    FontSize = 16,
                    ForegroundColor = Color.FromHex("#FFFFFF")
                });
            }
            // Setting FormattedText overrides any plain Text on the label.
            labelInfo.FormattedText = formattedString;
        }

        /// <summary>
        /// Clears the sync service data and all stored settings, resets the token, and persists the
        /// cleared settings before sending the user to the PIN page. On iOS the PIN page is shown
        /// directly; on other platforms it is wrapped in a NavigationPage.
        /// </summary>
        private void btnOut_Clicked(object sender, System.EventArgs e)
        {
            App.activitySyncService().ClearData();
            App.settingRepository().ClearData();

            App.TokenService().Reset();
            App.settingRepository().SaveChanges();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Application.Current.MainPage = new PinPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new PinPage());
            }
        }

        /// <summary>
        /// The two switches are kept opposite. Changing one here raises the other's Toggled
        /// handler, so both handlers can run. Each passes the alphabetical switch's state, so the
        /// sort chosen is the same either way.
        /// </summary>
        private void HandleAlphabetical_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                checkLastActions.IsToggled = !checkAlphabetical.IsToggled;
                TogleFilters(checkAlphabetical.IsToggled);
            }
            catch (Exception error)
            {
                // Any failure is shown in the info label rather than thrown out of the event
                // handler.
                labelInfo.Text = error.ToString();
            }
        }

        private void HandleLastActions_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                checkAlphabetical.IsToggled = !checkLastActions.IsToggled;
                // Passes the alphabetical state, not the last-actions state: last-actions on means
                // the alphabetical switch is off, so sorting goes by date.
                TogleFilters(checkAlphabetical.IsToggled);
            }
            catch (Exception error)
            {
                labelInfo.Text = error.ToString();
            }
        }

        /// <summary>
        /// Hides the list and starts the spinner right away. The actual re-sort is posted back to
        /// the main thread from a new thread.
        /// </summary>
        private void TogleFilters(bool orderByName)
        {
            listData.IsVisible = false;
            actIndicator.IsVisible = true;
            actIndicator.IsRunning = true;

            Thread toggleThread = new Thread(new ParameterizedThreadStart((user) =>
            {
                PerformFilter(orderByName);
            }));

            toggleThread.Start("");
        }

        /// <summary>
        /// Rebinds the list as a sorted copy: by CrewMemberName ascending, or by LastUpdate with
        /// the newest first. It then collapses the header rows so the list sits at the top of the
        /// page.
        /// </summary>
        private void PerformFilter(bool orderByName)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing ItemsSource first makes the ListView rebuild from the new list even
                // when the rows are the same objects.
                listData.ItemsSource = null;

                if (orderByName)
                {
                    dayCrewList.OrderBy(x => x.CrewMemberName).ToList();
                }
                else
                {
                    dayCrewList.OrderByDescending(x => x.LastUpdate).ToList();
                }

                if (orderByName)
                {
                    listData.ItemsSource = dayCrewList.OrderBy(x => x.CrewMemberName).ToList();
                }
                else
                {
                    listData.ItemsSource = dayCrewList.OrderByDescending(x => x.LastUpdate).ToList();
                }

                actIndicator.IsVisible = false;
                actIndicator.IsRunning = false;

                listData.IsVisible = true;

                // Deleting rows in grid for set this position on top always.
                labelInfo.IsVisible = false;
                // Rows are set to height 1 rather than 0. BackToTop_Clicked restores their
                // heights.
                rowBadgeStatus.Height = new GridLength(1);
                btnBadgeInDayCrew.IsVisible = false;
                rowBadgeInOut.Height = new GridLength(1);
                btnBadgeIndividualWorker.IsVisible = false;
                rowIndividualBadgeIn.Height = new GridLength(1);
                btnEditDayCrew.IsVisible = false;
                rowEditDayCrew.Height = new GridLength(1);
                boxTopCheck.IsVisible = false;
                rowTopCheck.Height = new GridLength(1);
                buttonBackToTop.IsVisible = true;
                rowBackToTop.Height = new GridLength(65);
            });
        }

        /// <summary>
        /// Builds "&lt;date&gt; &lt;event&gt; &lt;time&gt;" using US formats fixed regardless of
        /// device culture. The date is month/day/four-digit year with no leading zeros, and the
        /// time is a 12-hour clock with minutes and AM/PM. An IN event at quarter past two in the
        /// afternoon ends in "IN 2:15 PM".
        /// </summary>
        private string GetFormatedDate(string eventText, DateTime time)
        {
            String dateText = time.ToString("M/d/yyyy ", System.Globalization.CultureInfo.CreateSpecificCulture("en-us"));
            String timeText = time.ToString(" h:mm tt", System.Globalization.CultureInfo.CreateSpecificCulture("en-us"));

            return dateText + eventText + timeText;
        }

        /// <summary>
        /// Builds one row per selected DayCrew whose crew member is found; entries with no match
        /// are skipped. Each row's status and sync flag come from that member's newest activity. If
        /// App has a pending confirmed badge-out, it runs BadgeManager on a background thread
        /// instead of binding the list directly. In that case the list is bound later through
        /// UpdateList.
        /// </summary>
        private void LoadList()
        {
            DisplyYourSelf();
            crewMemberListTemp = LoadCrewMemberList();
            dayCrewListTemp = LoadDayCrewList();

            bool thereAreActivitiesNotSync = false;

            var noActivitiesYetText = L10N.Localize("NoActivitiesYet");
            var eventIn = L10N.Localize("IN");
            var eventOut = L10N.Localize("OUT");

            // All activities are read once and then filtered per member in the loop below.
            var activities = App.ActivityRepository().GetAll();

            foreach (DayCrew dayCrew in dayCrewListTemp)
            {
                var crewMember = crewMemberListTemp.FirstOrDefault(x => x.Id == dayCrew.CrewMemberId);

                if (crewMember != null)
                {
                    // Activities store the user id as a string, so the numeric id is converted
                    // before comparing. The newest activity by Time wins.
                    var activityCrewMember = activities.Where(x => x.UserId == dayCrew.CrewMemberId.ToString()).OrderByDescending(x => x.Time).FirstOrDefault();
                    string activityDateText = null;

                    if (activityCrewMember != null)
                    {
                        if (activityCrewMember.Event.Equals(Event.In))
                        {
                            activityDateText = GetFormatedDate(eventIn, activityCrewMember.Time);
                        } else
                        {
                            activityDateText = GetFormatedDate(eventOut, activityCrewMember.Time);
                        }
                    }

                    // A name with exactly two space-separated parts is shown surname first: "First
                    // Last" becomes "Last, First". Any other name is shown unchanged. The status
                    // uses the localized "no activities" text when Details holds that literal
                    // English text; otherwise it uses the newest activity text, and failing that
                    // the stored Details. A member with no activity counts as synchronized.
                    dayCrewList.Add(new DayCrewView
                    {
                        Id = dayCrew.Id,
                        VendorForemanId = dayCrew.VendorForemanId,
                        CrewMemberId = dayCrew.CrewMemberId,
                        CrewMemberName = (crewMember.Name.Split(" ").Length == 2) ? crewMember.Name.Split(" ")[1] + ", " + crewMember.Name.Split(" ")[0] : crewMember.Name,
                        CrewMemberStatus = (dayCrew.Details.Equals("No activities yet"))? noActivitiesYetText: ((activityDateText != null)? activityDateText : dayCrew.Details),
                        IsCrewMemberSelected = dayCrew.IsCrewMemberSelected,
                        CreatedOn = dayCrew.CreatedOn,
                        LastUpdate = dayCrew.LastUpdate,
                        Synchronized = (activityCrewMember == null || activityCrewMember.Synchronized)
                    });

                    if (activityCrewMember != null && !activityCrewMember.Synchronized)
                    {
                        thereAreActivitiesNotSync = true;
                    }
                }
            }

            // The foreman's own newest activity is checked as well, since the foreman is badged
            // along with the crew.
            var activityYourSelf = App.ActivityRepository().GetByUserId(App.UserInfo().Id.ToString()).OrderByDescending(x => x.Time).FirstOrDefault();

            if (activityYourSelf != null && !activityYourSelf.Synchronized)
            {
                thereAreActivitiesNotSync = true;
            }

            if (App.IsConfirmedBadgeOut)
            {
                // The flag is cleared before the thread starts, so the pending badge-out runs only
                // once.
                App.IsConfirmedBadgeOut = false;

                Thread newThread = new Thread(new ParameterizedThreadStart((t) =>
                {
                    // Getting coordinates runs off the UI thread. The current "yourself" label
                    // text is passed as the thread argument.
                    var location = App._geoLocationHelper.GetCoordinatesXY(App.IsFirstTimeGeoLocation());
                    BadgeManager(t.ToString(), location);
                }));

                newThread.Start(labelYourselfActivity.Text);
            }else
            {
                // Without a pending badge-out, the list is simply shown sorted by name.
                Device.BeginInvokeOnMainThread(() =>
                {
                    listData.ItemsSource = null;
                    listData.ItemsSource = dayCrewList.OrderBy(x => x.CrewMemberName).ToList();
                    listData.IsVisible = true;
                });
            }
        }

        private IEnumerable<CrewMember> LoadCrewMemberList()
        {
            // Loads crew members by the current user's id as vendor foreman.
            return App.DayCrewService().CrewMemberRepository.GetByVendorForemanId(App.UserInfo().Id);
        }

        private IEnumerable<DayCrew> LoadDayCrewList()
        {
            // Only DayCrew entries marked as selected for this foreman are returned.
            return App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id);
        }

        /// <summary>
        /// Badging out the whole crew needs a confirmation from the user. Badging in goes straight
        /// through, because badgeAction proceeds whenever App is ready to badge in.
        /// </summary>
        public async void BadgeInDayCrew_Clicked(object sender, System.EventArgs e)
        {
            var iamSureText = L10N.Localize("AreYouSure");
            var yesText = L10N.Localize("Yes");
            var noText = L10N.Localize("No");
            var text = L10N.Localize("DoYouWantToBadgeOutTheEntireDayCrew");

            if (!App.IsReadyToBadgeIn())
            {
                bool answer = await DisplayAlert(iamSureText, text, yesText, noText);
                badgeAction(answer);
            }
            else
            {
                badgeAction(false);
            }
        }
        /// <summary>
        /// Runs when badging in, or when badging out was confirmed. It disables the controls and
        /// keeps the current button caption so ShowWarning can restore it. After checking the
        /// location setting, it fetches coordinates on a BackgroundWorker and then calls
        /// BadgeManager or ShowWarning.
        /// </summary>
        public void badgeAction(bool answer)
        {
            if ((App.IsReadyToBadgeIn()) || answer)
            {
                // Starts as a default Coordinates value, which is what reaches BadgeManager if the
                // worker does not replace it.
                Coordinates location = new Coordinates();
                btnBadgeInDayCrew.IsEnabled = false;
                btnBadgeIndividualWorker.IsEnabled = false;
                btnEditDayCrew.IsEnabled = false;

                var actionText = btnBadgeInDayCrew.Text;
                // This makes the service call that refreshes the LocationServiceMandatory setting,
                // so it must come before IsUserExist, which reads that setting.
                var islocationServiceIsMandatory = CheckLocationServiceMandatory();
                if (!IsUserExist()){
                    // When IsUserExist returns false it has already replaced the main page with
                    // the PIN page, so nothing further is done here.
                    return;
                }

                checkAlphabetical.IsEnabled = false;
                checkLastActions.IsEnabled = false;

                btnBadgeInDayCrew.Text = L10N.Localize("Sending");


                var worker = new BackgroundWorker();

                worker.DoWork += (sender, args) =>
                {
                    location = App._geoLocationHelper.GetCoordinatesXY(App.IsFirstTimeGeoLocation());
                };

                worker.RunWorkerCompleted += (sender, args) =>
                {
                    if (islocationServiceIsMandatory)
                    {
                        // Uses the non-short-circuit & operator, so both coordinates must be
                        // nonzero for the badge to go ahead; otherwise the warning is shown.
                        if (location.X != 0 & location.Y != 0)
                        {
                            BadgeManager(labelYourselfActivity.Text, location);
                        }
                        else
                        {
                            ShowWarning(location, actionText);
                        }
                    }else
                    {
                        // When location is not required, the badge goes ahead with whatever
                        // coordinates the worker returned.
                        BadgeManager(labelYourselfActivity.Text, location);
                    }
                };

                worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Returns false, resets the token and switches to the PIN page when the stored
        /// LocationServiceMandatory setting is "0". For any other value, including the "Unknown"
        /// fallback, it returns true.
        /// </summary>
        private bool IsUserExist() { 
            bool response = true;
            var locationStatus = App.settingRepository().Get("LocationServiceMandatory", "Unknown");
            if (locationStatus == "0")
            {
                response = false;
              
                    App.TokenService().Reset();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Application.Current.MainPage = new PinPage();
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new PinPage());
                        }
                    });
            }
            
            return response;
        }
        /// <summary>
        /// Asks the user-info service to check the setting for this device token, then reads the
        /// stored LocationServiceMandatory value. Only "100" makes location required.
        /// </summary>
        private bool CheckLocationServiceMandatory()
        {
            bool LocationServiceMandatory = false;

            App.userInfoService().CheckLocationServiceMandatory(App.TokenService(), App.DeviceId());

            var respValidation = App.settingRepository().Get("LocationServiceMandatory", "Unknown");

            if (respValidation == "100")
            {
                LocationServiceMandatory = true;
            }

            return LocationServiceMandatory;
        }

        /// <summary>
        /// Re-enables the controls and restores the original button caption. If the user agrees, it
        /// opens the platform location settings. This happens when either coordinate is 0.
        /// </summary>
        private async void ShowWarning(Coordinates location, string text)
        {
            var cannotPerformAction = L10N.Localize("PleaseEnableLocationServiceToPerformThisAction");
            var yesText = L10N.Localize("Yes");
            var noText = L10N.Localize("No");
            var warningText = L10N.Localize("Warning");

            // Restores the controls only when a coordinate is zero. Without that, the disabled
            // state set by badgeAction stays.
            if (location.X == 0 || location.Y == 0)
            {
                bool answer = await DisplayAlert(warningText, cannotPerformAction, yesText, noText);

                btnBadgeInDayCrew.IsEnabled = true;
                btnBadgeIndividualWorker.IsEnabled = true;
                btnEditDayCrew.IsEnabled = true;

                btnBadgeInDayCrew.Text = text;

                checkAlphabetical.IsEnabled = true;
                checkLastActions.IsEnabled = true;

                if (answer)
                {
                    if (Device.RuntimePlatform == Device.iOS)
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
        /// Checks the stored token for this device. Only a result of Invalid resets it and sends
        /// the user to the PIN page, returning false.
        /// </summary>
        private bool CheckPinValidation()
        {
            bool response = true;
            if (App.TokenService().CheckToken(App.DeviceId()) == TokenRequestStatus.Invalid)
            {
                response = false;
                App.TokenService().Reset();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Application.Current.MainPage = new PinPage();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PinPage());
                    }
                });    
            }
            return response;
        }

        /// <summary>
        /// Performs the badge for the foreman and every row in dayCrewList, all with the same
        /// timestamp and coordinates. The direction is read from IsReadyToBadgeIn, and the flag is
        /// flipped only after all inserts so every record gets the same event. It saves the updated
        /// DayCrew entities, marks the day badge as active, and refreshes the page through
        /// UpdateList. It does nothing if the token check fails.
        /// </summary>
        private void BadgeManager(String yourself, Coordinates location)
        {
            var badgeINDayCrew = L10N.Localize("IN");
            var badgeOutDayCrew = L10N.Localize("OUT");

            bool response = CheckPinValidation();

            if (response)
            {
                DateTime dateTime = DateTime.Now;

                if (!App.IsReadyToBadgeIn())
                {
                    // The crew badge-out time is recorded only when going out.
                    App.SetLastCrewBadgeOut(dateTime);
                }

                if (App.IsReadyToBadgeIn())
                {
                    App.ActivityRepository().InsertDefault(Event.In, dateTime, App.UserInfo().Id.ToString(), location.X, location.Y);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        yourself = GetFormatedDate(badgeINDayCrew, dateTime);
                    });
                }
                else
                {
                    App.ActivityRepository().InsertDefault(Event.Out, dateTime, App.UserInfo().Id.ToString(), location.X, location.Y);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        yourself = GetFormatedDate(badgeOutDayCrew, dateTime);
                    });
                }


                // Reads back the newest activity for the foreman to colour the labels: yellow when
                // it is not yet synchronized, white otherwise.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var activity = App.ActivityRepository().GetByUserId(App.UserInfo().Id.ToString()).OrderByDescending(x => x.Time).FirstOrDefault();
                    labelYourselfActivity.Text = yourself;

                    if (activity != null)
                    {
                        labelYourselfActivity.TextColor = (activity.Synchronized) ? Color.White : Color.Yellow;
                        labelYourselfName.TextColor = (activity.Synchronized) ? Color.White : Color.Yellow;
                    }
                    else
                    {
                        labelYourselfActivity.TextColor = Color.White;
                        labelYourselfName.TextColor = Color.White;
                    }
                });

                foreach (var dayCrew in dayCrewList)
                {
                    if (App.IsReadyToBadgeIn())
                    {
                        App.ActivityRepository().InsertDefault(Event.In, dateTime, dayCrew.CrewMemberId.ToString(), location.X, location.Y);
                        dayCrew.CrewMemberStatus = GetFormatedDate(badgeINDayCrew, dateTime);
                        dayCrew.LastUpdate = dateTime;

                        // Copies the new status and time onto the matching DayCrew entity, so the
                        // change is stored by SaveDayCrewList.
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).Details = dayCrew.CrewMemberStatus;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).LastUpdate = dayCrew.LastUpdate;
                    }
                    else
                    {
                        App.ActivityRepository().InsertDefault(Event.Out, dateTime, dayCrew.CrewMemberId.ToString(), location.X, location.Y);
                        dayCrew.CrewMemberStatus = GetFormatedDate(badgeOutDayCrew, dateTime);
                        dayCrew.LastUpdate = dateTime;

                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).Details = dayCrew.CrewMemberStatus;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).LastUpdate = dayCrew.LastUpdate;
                    }
                }

                // Save changes in dayCrewListTemp
                App.DayCrewService().DayCrewRepository.SaveDayCrewList(dayCrewListTemp);

                App.SetIsDayBadgeActivated(true);
                // Must stay after the loop: every insert above decides IN or OUT by reading this
                // flag.
                App.SetIsReadyToBadgeIn(!App.IsReadyToBadgeIn());
                UpdateList();
            }
        }

        /// <summary>
        /// Opens the individual-worker page, wrapped in a NavigationPage except on iOS.
        /// </summary>
        public void BadgeIndividualWorker_Clicked(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Application.Current.MainPage = new DayCrewIndividualPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new DayCrewIndividualPage());
            }
        }

        /// <summary>
        /// Opens the DayCrewListPage, wrapped in a NavigationPage except on iOS.
        /// </summary>
        void EditDayCrewHandle_Clicked(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Application.Current.MainPage = new DayCrewListPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new DayCrewListPage());
            }
        }

        /// <summary>
        /// Undoes the collapsing done in PerformFilter by restoring the header row heights and
        /// controls and hiding this button again.
        /// </summary>
        void BackToTop_Clicked(object sender, System.EventArgs e)
        {
            labelInfo.IsVisible = true;
            rowBadgeStatus.Height = new GridLength(50);
            btnBadgeInDayCrew.IsVisible = true;
            rowBadgeInOut.Height = new GridLength(65);
            btnBadgeIndividualWorker.IsVisible = true;
            rowIndividualBadgeIn.Height = new GridLength(65);
            btnEditDayCrew.IsVisible = true;
            rowEditDayCrew.Height = new GridLength(65);
            boxTopCheck.IsVisible = true;
            rowTopCheck.Height = new GridLength(40);
            buttonBackToTop.IsVisible = false;
            rowBackToTop.Height = new GridLength(1);
        }

        /// <summary>
        /// Stops and hides the spinner on the main thread, so it can be called from any thread.
        /// </summary>
        public void UpdateLoadIndicatior()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                actIndicator.IsRunning = false;
                actIndicator.IsVisible = false;
            });
        }

        /// <summary>
        /// Refreshes each row's status, CreatedOn and Synchronized values from the member's newest
        /// activity. It then rebinds the list and re-enables the controls through
        /// UpdateButtonStatus. Rows with no activity keep their existing status.
        /// </summary>
        public void UpdateList()
        {
            var eventIn = L10N.Localize("IN");
            var eventOut = L10N.Localize("OUT");

            DisplyYourSelf();
            var activities = App.ActivityRepository().GetAll();

            foreach (DayCrewView dayCrew in dayCrewList)
            {
                var activityCrewMember = activities.Where(x => x.UserId == dayCrew.CrewMemberId.ToString()).OrderByDescending(x => x.Time).FirstOrDefault();
                if (activityCrewMember != null)
                {
                    // CreatedOn is overwritten with the time of the newest activity.
                    dayCrew.CreatedOn = activityCrewMember.Time;
                    dayCrew.Synchronized = activityCrewMember.Synchronized;

                    if (activityCrewMember.Event.Equals(Event.In))
                    {
                        dayCrew.CrewMemberStatus = GetFormatedDate(eventIn, activityCrewMember.Time);
                    }
                    else
                    {
                        dayCrew.CrewMemberStatus = GetFormatedDate(eventOut, activityCrewMember.Time); 
                    }

                }else
                {
                    labelYourselfActivity.Text = L10N.Localize("NoActivitiesYet");
                }
            }
            UpdateButtonStatus();
        }

        /// <summary>
        /// Shows the foreman's own newest activity in the "yourself" labels, coloured yellow while
        /// unsynchronized. The query itself runs inside the main-thread callback.
        /// </summary>
        private void DisplyYourSelf()
        {
            var eventIn = L10N.Localize("IN");
            var eventOut = L10N.Localize("OUT");
            Device.BeginInvokeOnMainThread(() =>
            {
                var activityCrewMember = App.ActivityRepository().GetByUserId(App.UserInfo().Id.ToString()).OrderByDescending(x => x.Time).FirstOrDefault();
                if (activityCrewMember != null)
                {
                    labelYourselfActivity.TextColor = (activityCrewMember.Synchronized) ? Color.White : Color.Yellow;
                    labelYourselfName.TextColor = (activityCrewMember.Synchronized) ? Color.White : Color.Yellow;

                    if (activityCrewMember.Event.Equals(Event.In))
                    {
                        labelYourselfActivity.Text = GetFormatedDate(eventIn, activityCrewMember.Time);
                    }
                    else
                    {
                        labelYourselfActivity.Text = GetFormatedDate(eventOut, activityCrewMember.Time);
                    }

                }
                else
                {
                    labelYourselfActivity.Text = L10N.Localize("NoActivitiesYet");
                    labelYourselfActivity.TextColor = Color.White;
                    labelYourselfName.TextColor = Color.White;
                }
            });
        }

        /// <summary>
        /// Rebinds the list sorted by name, redraws the badge caption and status line for the new
        /// flag values, and re-enables every control disabled by badgeAction.
        /// </summary>
        private void UpdateButtonStatus()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                dayCrewList.OrderBy(x => x.CrewMemberName).ToList();
                listData.ItemsSource = null;
                // Resetting to null first forces the ListView to redraw rows whose properties
                // changed in place.
                listData.ItemsSource = dayCrewList.OrderBy(x => x.CrewMemberName).ToList();
                listData.IsVisible = true;

                ManageBadgeScreen();
                btnBadgeInDayCrew.IsEnabled = true;
                btnBadgeIndividualWorker.IsEnabled = true;
                btnEditDayCrew.IsEnabled = true;

                checkAlphabetical.IsEnabled = true;
                checkLastActions.IsEnabled = true;
            });
        }
    }
}
