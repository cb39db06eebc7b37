/*
 * Lets the signed-in foreman badge themselves and the day's crew in or out, and choose which
 * available crew members are on the day crew. The constructor starts a thread that runs LoadList.
 * LoadList reads crew members, selected and available day-crew rows and the user's latest
 * activity, builds two sorted view collections, then binds them and turns the controls back on
 * from the main thread. Save runs a BackgroundWorker that may ask whether location is required and
 * reads coordinates, after which PerformBadge writes In/Out activities, saves the rows and
 * replaces the page. Handle_Toggled and PerformBadge both depend on dayCrewList and
 * dayCrewListTemp holding rows with matching Ids.
 */
using CALTANOR.Entities.ValueObjects;
using FentaZa.Core.Locale;
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using System.Linq;
using System.ComponentModel;
using CALTANOR.Interfaces;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Resources;
using Plugin.Connectivity;

namespace CALTANOR.Shared.Views
{
    public partial class DayCrewIndividualPage : ContentPage
    {
        /// <summary>
        /// View rows for crew already on the day crew, bound to listSelected. LoadList swaps this
        /// field for a sorted copy, and that copy is the instance that gets bound and edited.
        /// </summary>
        ObservableCollection<DayCrewView> dayCrewList;
        /// <summary>
        /// View rows for crew not yet on the day crew, bound to listData. Their toggles drive
        /// Handle_Toggled.
        /// </summary>
        ObservableCollection<DayCrewView> dayCrewAvailableList;
        /// <summary>
        /// Crew member records for the foreman, used only to look up names by CrewMemberId.
        /// </summary>
        IEnumerable<CrewMember> crewMemberListTemp;
        /// <summary>
        /// Entity rows for the selected crew. PerformBadge changes Details and LastUpdate here and
        /// saves the whole list, and Handle_Toggled adds and removes rows, so it is a mutable List
        /// rather than a query.
        /// </summary>
        List<DayCrew> dayCrewListTemp;
        /// <summary>
        /// Every day-crew row for the foreman, the source LoadList uses for the available list.
        /// </summary>
        IEnumerable<DayCrew> dayCrewAvailableListTemp;

        /// <summary>
        /// Set by VerifyServer at the start of each save. The worker reads it to decide whether to
        /// ask the server about location, and PerformBadge reads it to decide whether to check the
        /// PIN token.
        /// </summary>
        bool _isServerOnline;

        public DayCrewIndividualPage()
        {
            InitializeComponent();
            labelUser.Text = L10N.Localize("DayCrew");
            btnForceSync.Text = L10N.Localize("SYNCLIST");
            labelForceSync.Text = L10N.Localize("SyncFailedCheckYourConnectionAndTryAgain");

            labelYourselfName.Text = L10N.Localize("Yourself");
            labelYourselfBadge.Text = L10N.Localize("OUT");
            LabelAvailableWorkers.Text = L10N.Localize("AvailableWorkers");
            btnCancel.Text = L10N.Localize("Cancel");
            btnSave.Text = L10N.Localize("Save");
            // The leading space separates the two spans, so a user named Ana shows as "Ana
            // Yourself".
            var vYourself = " " + L10N.Localize("Yourself");
            var formattedString = new FormattedString();
            // The first span is the stored user name, or "Unknown" when no name is stored.
            formattedString.Spans.Add(new Span
            {
                Text = App.settingRepository().Get("UserName", "Unknown"),
                FontFamily = "Open Sans",
                FontSize = 14,
                ForegroundColor = Color.FromHex("#FFFFFF"),
            });
            formattedString.Spans.Add(new Span
            {
                Text = vYourself,
                FontFamily = "Open Sans",
                FontSize = 14,
                ForegroundColor = Color.FromHex("#FFFFFF"),
                FontAttributes = FontAttributes.Bold
            });

            labelYourselfName.FormattedText = formattedString;

            // Sync, Save and Cancel stay off or hidden until LoadList finishes and turns them on
            // from the main thread.
            btnForceSync.IsEnabled = false;
            btnSave.IsVisible = false;
            btnCancel.IsVisible = false;

            if (Device.RuntimePlatform == "iOS")
            {
                btnSave.WidthRequest = 125;
                btnCancel.WidthRequest = 125;
            }

            // Both collections must exist before the thread starts, because LoadList only appends
            // to them.
            dayCrewList = new ObservableCollection<DayCrewView>();
            dayCrewAvailableList = new ObservableCollection<DayCrewView>();
            // tw ignores its argument and just calls LoadList, so repository reads run off the UI
            // thread.
            new Thread(new ParameterizedThreadStart(tw)).Start(string.Empty);
        }

        /// <summary>
        /// Fixes the format to en-US so the text does not change with device culture. The event
        /// word sits between date and time, for example "&lt;month&gt;/&lt;day&gt;/&lt;year&gt; IN
        /// 2:05 PM". That whole string is stored in Details, which LoadList and PerformBadge later
        /// search for "IN" or "OUT".
        /// </summary>
        private string GetFormatedDate(string eventText, DateTime time)
        {
            return time.ToString("M/d/yyyy ", CultureInfo.CreateSpecificCulture("en-us")) + eventText + time.ToString(" h:mm tt", CultureInfo.CreateSpecificCulture("en-us"));
        }

        /// <summary>
        /// Runs on a worker thread. Every control change inside it goes through
        /// BeginInvokeOnMainThread, and the two lists are only bound once both are built.
        /// </summary>
        private void LoadList()
        {
            crewMemberListTemp = LoadCrewMemberList();
            dayCrewListTemp = LoadDayCrewList().ToList();
            dayCrewAvailableListTemp = LoadDayCrewAvailableList();

            // The user's own toggle follows the latest activity by Time. An In event sets it to
            // IN. An Out event or no activity at all sets it to OUT.
            var vendor = App.ActivityRepository().GetByUserId(App.UserInfo().Id.ToString())
                .OrderByDescending(x => x.Time).FirstOrDefault();

            Device.BeginInvokeOnMainThread(() =>
            {
                if (vendor != null)
                {
                    if (vendor.Event.Equals(Event.In))
                    {
                        labelYourselfBadge.Text = L10N.Localize("IN");
                        checkYourselfBadge.IsToggled = true;
                    }
                    else
                    {
                        labelYourselfBadge.Text = L10N.Localize("OUT");
                        checkYourselfBadge.IsToggled = false;
                    }
                }
                else
                {
                    labelYourselfBadge.Text = L10N.Localize("OUT");
                    checkYourselfBadge.IsToggled = false;
                }
            });

            List<Activity> activityListLocal = App.ActivityRepository().GetAll();
            foreach (var dayCrew in dayCrewListTemp)
            {
                var crewMember = crewMemberListTemp
                    .FirstOrDefault(x => x.Id == dayCrew.CrewMemberId);

                if (crewMember != null)
                {
                    string displayText = string.Empty;
                    bool checkStatus = false;
                    // Details holds text such as "<date> IN 2:05 PM", so the state is found by
                    // looking for the substring "IN" rather than by comparing the whole value.
                    if (dayCrew.Details.Contains("IN"))
                    {
                        displayText = L10N.Localize("IN");
                        checkStatus = true;
                    }
                    else
                    {
                        displayText = L10N.Localize("OUT");
                        checkStatus = false;
                    }
                    // Rows with no matching crew member are skipped. Names made of exactly two
                    // words are shown reversed, so "Ana Lopez" becomes "Lopez, Ana". Names with
                    // one word or three or more words are kept as they are.
                    dayCrewList.Add(new DayCrewView
                    {
                        Id = dayCrew.Id,
                        VendorForemanId = dayCrew.VendorForemanId,
                        CrewMemberId = dayCrew.CrewMemberId,
                        CrewMemberName = crewMember.Name.Split(" ").Count() == 2 ? crewMember.Name.Split(" ")[1] + ", " + crewMember.Name.Split(" ")[0] : crewMember.Name,
                        CrewMemberStatus = displayText,
                        IsCrewMemberSelected = checkStatus,
                        CreatedOn = dayCrew.CreatedOn,
                        LastUpdate = dayCrew.LastUpdate,
                    });
                }
            }

            // Sorting by the shown name builds a new collection. This is safe here because nothing
            // is bound until the main-thread block below runs.
            dayCrewList = new ObservableCollection<DayCrewView>(dayCrewList.OrderBy(a => a.CrewMemberName).ToList());
            foreach (var dayCrew in dayCrewAvailableListTemp)
            {
                var crewMember = crewMemberListTemp
                    .FirstOrDefault(x => x.Id == dayCrew.CrewMemberId);

                // Crew already selected are left out, so a member never shows in both lists. The
                // raw Details text becomes the status shown.
                if (crewMember != null && !dayCrew.IsCrewMemberSelected)
                {
                    dayCrewAvailableList.Add(new DayCrewView
                    {
                        Id = dayCrew.Id,
                        VendorForemanId = dayCrew.VendorForemanId,
                        CrewMemberId = dayCrew.CrewMemberId,
                        CrewMemberName = crewMember.Name.Split(" ").Count() == 2 ? crewMember.Name.Split(" ")[1] + ", " + crewMember.Name.Split(" ")[0] : crewMember.Name,
                        CrewMemberStatus = dayCrew.Details,
                        IsCrewMemberSelected = dayCrew.IsCrewMemberSelected,
                        CreatedOn = dayCrew.CreatedOn,
                        LastUpdate = dayCrew.LastUpdate,
                    });
                }
            }
            dayCrewAvailableList = new ObservableCollection<DayCrewView>(dayCrewAvailableList.OrderBy(a => a.CrewMemberName).ToList());

            // Binding and re-enabling both happen here, after both lists are complete. This block
            // also puts the sync button's label back after a force sync, whether or not the sync
            // succeeded.
            Device.BeginInvokeOnMainThread(() =>
            {
                listSelected.ItemsSource = dayCrewList;
                listData.ItemsSource = dayCrewAvailableList;

                actIndicatorFoceSync.IsRunning = false;
                btnForceSync.Text = L10N.Localize("BtnForceSync");

                btnForceSync.IsEnabled = true;
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = true;
                checkYourselfBadge.IsEnabled = true;

                actIndicator.IsVisible = false;
                actIndicator.IsRunning = false;

                listSelected.IsVisible = true;
                listData.IsVisible = true;
                btnSave.IsVisible = true;
                btnCancel.IsVisible = true;
            });
        }

        /// <summary>
        /// The three loaders are all keyed by the current user's Id and read only from local
        /// repositories.
        /// </summary>
        private IEnumerable<CrewMember> LoadCrewMemberList()
        {
            return App.DayCrewService().CrewMemberRepository.GetByVendorForemanId(App.UserInfo().Id);
        }

        /// <summary>
        /// Returns only the rows already marked as selected.
        /// </summary>
        private IEnumerable<DayCrew> LoadDayCrewList()
        {
            return App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id);
        }

        /// <summary>
        /// Returns every row for the foreman. LoadList drops the selected ones.
        /// </summary>
        private IEnumerable<DayCrew> LoadDayCrewAvailableList()
        {
            return App.DayCrewService().DayCrewRepository.GetByVendorForemanId(App.UserInfo().Id);
        }

        /// <summary>
        /// Changes made on this page are written only by PerformBadge through SaveDayCrewList, and
        /// Cancel leaves without making that call.
        /// </summary>
        void CancelHandle_Clicked(object sender, EventArgs e)
        {
            Redirect();
        }

        /// <summary>
        /// The buttons are disabled first so that repeated taps cannot start a second save. Only
        /// ShowWarning turns them back on. Every other path replaces the page.
        /// </summary>
        void SaveHandle_Clicked(object sender, EventArgs e)
        {
            var location = new Coordinates();

            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;
            btnForceSync.IsEnabled = false;
            bool islocationServiceIsMandatory = false;

            // If the settings store holds the locked value, IsUserExist has already sent the app
            // to the PIN page, so nothing more runs.
            if (!IsUserExist())
                return;
            BackgroundWorker worker = new BackgroundWorker();
            // This runs before RunWorkerAsync, so DoWork and PerformBadge both see this save's
            // server state.
            _isServerOnline = App.RestService().VerifyServer();
            // DoWork runs on a pool thread. Coordinates are always read, but whether location is
            // required is only asked when the server answered.
            worker.DoWork += (object snder, DoWorkEventArgs args) =>
            {
                if (_isServerOnline)
                {
                    islocationServiceIsMandatory = CheckLocationServiceMandatory();
                }
                location = App._geoLocationHelper.GetCoordinatesXY(App.IsFirstTimeGeoLocation());
            };

            // BackgroundWorker raises this event on the thread that started it, the UI thread
            // here, so PerformBadge and ShowWarning can touch controls.
            worker.RunWorkerCompleted += (object snder, RunWorkerCompletedEventArgs args) =>
            {
                // A check that threw counts as mandatory with no fix, so no badge is saved.
                if (islocationServiceIsMandatory || args.Error != null)
                {
                    // A coordinate of exactly zero on either axis counts as "no fix"; both must be
                    // nonzero for the badge to be saved.
                    if (location.X != 0 && location.Y != 0)
                    {
                        PerformBadge(location);
                    }
                    else
                    {
                        ShowWarning(location);
                    }
                }
                else
                {
                    // When location is not required, the badge is saved with whatever coordinates
                    // were read, zeros included.
                    PerformBadge(location);
                }
            };
            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Reads the stored "LocationServiceMandatory" value. "0" resets the token, opens the PIN
        /// page and returns false. Any other value, including the "Unknown" default, returns true.
        /// </summary>
        private bool IsUserExist()
        {
            var IsPinvalid = true;
            string LocationServiceMandatory = App.settingRepository().Get("LocationServiceMandatory", "Unknown");

            if (LocationServiceMandatory == "0")//Locked the app
            {
                IsPinvalid = false;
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
            return IsPinvalid;
        }

        /// <summary>
        /// Calls the user info service first, then reads the setting. Only "100" counts as
        /// mandatory. The "0" value is handled by IsUserExist on the next save.
        /// </summary>
        private bool CheckLocationServiceMandatory()
        {
            bool islocationServiceIsMandatory = false;
            App.userInfoService().CheckLocationServiceMandatory(App.TokenService(), App.DeviceId());
            string LocationServiceMandatory = App.settingRepository().Get("LocationServiceMandatory", "Unknown");

            if (LocationServiceMandatory == "100")
            {
                islocationServiceIsMandatory = true;
            }
            return islocationServiceIsMandatory;
        }
    
        /// <summary>
        /// After the dialog closes, the buttons come back on whatever the answer, so the user can
        /// save again. Yes opens location settings through the platform helper. The call is the
        /// same on both platforms.
        /// </summary>
        private async void ShowWarning(Coordinates location)
        {
            if(location.X == 0 || location.Y == 0)
            {
                var CancelText = L10N.Localize("Warning");
                var actionBtn1 = L10N.Localize("Yes");
                var actionBtn2 = L10N.Localize("No");
                var LocationServiceMessage = L10N.Localize("PleaseEnableLocationServiceToPerformThisAction");

                var AnswerValidation = await DisplayAlert(CancelText, LocationServiceMessage, actionBtn1, actionBtn2);
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnForceSync.IsEnabled = true;

                if (AnswerValidation)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        DependencyService.Get<IGeoLocationHelper>().OpenSettings();
                        return;
                    }
                    else
                    {
                        DependencyService.Get<IGeoLocationHelper>().OpenSettings();
                        return;
                    }
                }
            }     
        }

        /// <summary>
        /// An Invalid token resets the token service, opens the PIN page and returns false, and
        /// PerformBadge then writes nothing. PerformBadge only calls this when the server was
        /// online.
        /// </summary>
        private bool CheckPinValidation()
        {
            var IsPinvalid = true;
            if (App.TokenService().CheckToken(App.DeviceId()) == TokenRequestStatus.Invalid)
            {
                IsPinvalid = false;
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
            return IsPinvalid;
        }

        /// <summary>
        /// Runs on the UI thread from RunWorkerCompleted. It writes activities for the user and for
        /// crew whose toggle differs from their stored state, saves the rows, sets app flags and
        /// returns to DayCrewMainPage.
        /// </summary>
        private void PerformBadge(Coordinates location)
        {
            if (_isServerOnline)
            {
                if (!CheckPinValidation())
                {
                    return;
                }
            }

            // One timestamp is shared by every activity and status text written in this save.
            var newDate = DateTime.Now;
            var isBadgedOut = false; //Checks if yourself badged out
            var isBadgedAllCrewOut = false; //Checks if all crew badged out
            var isBadgedIn = false; //Checks if yourself badged in
            var isAllCrewBadgedIn = false; //Checks if all crew badged in
            string yourself = string.Empty;

            // An activity is written only when the state changes. Latest In with the toggle off
            // writes Out. Latest Out with the toggle on writes In. No history with the toggle on
            // writes In. No history with the toggle off writes nothing.
            var usercheck = App.ActivityRepository().GetByUserId(App.UserInfo().Id.ToString())
                .OrderByDescending(x => x.Time).FirstOrDefault();

            if (usercheck != null)
            {
                if (usercheck.Event.Equals(Event.In) && !checkYourselfBadge.IsToggled)
                {
                    App.ActivityRepository().InsertDefault(Event.Out, newDate, App.UserInfo().Id.ToString(), location.X, location.Y);
                    yourself = GetFormatedDate("OUT", newDate);
                    isBadgedOut = true;
                }
                else if (usercheck.Event.Equals(Event.Out) && checkYourselfBadge.IsToggled)
                {
                    App.ActivityRepository().InsertDefault(Event.In, newDate, App.UserInfo().Id.ToString(), location.X, location.Y);
                    yourself = GetFormatedDate("IN", newDate);
                    isBadgedIn = true;
                }
            }
            else
            {
                if (checkYourselfBadge.IsToggled)
                {
                    App.ActivityRepository().InsertDefault(Event.In, newDate, App.UserInfo().Id.ToString(), location.X, location.Y);
                    yourself = GetFormatedDate("IN", newDate);
                    isBadgedIn = true;
                }
            }
            // Both flags are then set from the toggle alone, so they match the toggle even when no
            // activity was written above.
            if(checkYourselfBadge.IsToggled)
            {
                isBadgedIn = true;
            }
            else
            {
                isBadgedOut = true;
            }

            // If nothing changed, yourself is still empty and the badge label goes blank until the
            // page is replaced.
            Device.BeginInvokeOnMainThread(() =>
            {
                labelYourselfBadge.Text = yourself;
            });

            // Each row is compared with its dayCrewListTemp entry of the same Id. A row toggled on
            // whose Details lacks "IN" gets an In activity. A row toggled off whose Details has
            // "IN" gets an Out activity. The view and the entity both receive the new formatted
            // text.
            foreach (var dayCrew in dayCrewList)
            {
                if (dayCrew.IsCrewMemberSelected)
                {
                    if (!dayCrewListTemp
                    .FirstOrDefault(x => x.Id == dayCrew.Id).Details.Contains("IN"))
                    {
                        App.ActivityRepository().InsertDefault(Event.In, newDate, dayCrew.CrewMemberId.ToString(), location.X, location.Y);
                        dayCrew.CrewMemberStatus = GetFormatedDate("IN", newDate);
                        dayCrew.LastUpdate = newDate;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).Details = dayCrew.CrewMemberStatus;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).LastUpdate = dayCrew.LastUpdate;
                        // This flag is set only when at least one crew activity was actually
                        // written.
                        App.SetIsDayBadgeActivated(true);
                    }
                }
                else
                {
                    if (dayCrewListTemp
                    .FirstOrDefault(x => x.Id == dayCrew.Id).Details.Contains("IN"))
                    {
                        App.ActivityRepository().InsertDefault(Event.Out, newDate, dayCrew.CrewMemberId.ToString(), location.X, location.Y);
                        dayCrew.CrewMemberStatus = GetFormatedDate("OUT", newDate);
                        dayCrew.LastUpdate = newDate;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).Details = dayCrew.CrewMemberStatus;
                        dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id).LastUpdate = dayCrew.LastUpdate;
                        App.SetIsDayBadgeActivated(true);
                    }
                }
            }
            // The whole list is saved, including rows added or removed by Handle_Toggled during
            // this visit.
            App.DayCrewService().DayCrewRepository.SaveDayCrewList(dayCrewListTemp);
            // Counts selected rows and rows whose Details contain "OUT". For example, three
            // selected rows with three "OUT" texts means the whole crew is out.
            if (dayCrewListTemp.Where(x => x.IsCrewMemberSelected).Count() == dayCrewListTemp.Where(x => x.Details.Contains("OUT")).Count())
            {
                isBadgedAllCrewOut = true;
            }
            // Only when both the user and the whole crew are out is the time stored and badge-in
            // readiness set to true.
            if (isBadgedOut && isBadgedAllCrewOut)
            {
                App.SetLastCrewBadgeOut(newDate);
                App.SetIsReadyToBadgeIn(true);
            }

            // Uses the same count test with "IN". Readiness is cleared only when the user and the
            // whole crew are in.
            if (dayCrewListTemp.Where(x => x.IsCrewMemberSelected).Count() == dayCrewListTemp.Where(x => x.Details.Contains("IN")).Count())
            {
                isAllCrewBadgedIn = true;
            }
            if (isBadgedIn && isAllCrewBadgedIn)
            {
                App.SetIsReadyToBadgeIn(false);
            }

            // Leaving the page discards both view collections. On iOS the next page is set
            // directly, elsewhere it is wrapped in a NavigationPage.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Application.Current.MainPage = new DayCrewMainPage();
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new DayCrewMainPage());
                }
            });
        }

        /// <summary>
        /// Scans the whole available list on each toggle rather than using the sender. Selected
        /// rows get added to both lists, and unselected rows get removed from both by Id.
        /// </summary>
        void Handle_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            List<DayCrewView> dayCrewListToRemove = new List<DayCrewView>();
            List<Activity> activityListLocal = App.ActivityRepository().GetAll();
            foreach (var dayCrewAvailable in dayCrewAvailableList)
            {
                if (dayCrewAvailable.IsCrewMemberSelected)
                {
                    // This Id check stops duplicates in both lists, because the dayCrewListTemp
                    // append below is covered by the same test.
                    if (!dayCrewList.Any(x => x.Id == dayCrewAvailable.Id))
                    {
                        // A new row shows the raw name, not reversed, with status "OUT" and its
                        // toggle off. PerformBadge therefore treats it as out until it is toggled
                        // on.
                        dayCrewList.Add(new DayCrewView
                        {
                            Id = dayCrewAvailable.Id,
                            VendorForemanId = dayCrewAvailable.VendorForemanId,
                            CrewMemberId = dayCrewAvailable.CrewMemberId,
                            CrewMemberName = crewMemberListTemp
                        .FirstOrDefault(x => x.Id == dayCrewAvailable.CrewMemberId).Name,
                            CrewMemberStatus = "OUT",
                            IsCrewMemberSelected = false,
                            CreatedOn = dayCrewAvailable.CreatedOn,
                            LastUpdate = dayCrewAvailable.LastUpdate
                        });

                        // The entity is fetched again and marked as selected in memory. It is
                        // written only if PerformBadge later saves dayCrewListTemp.
                        var itemForeman = App.DayCrewService().DayCrewRepository.GetById(dayCrewAvailable.Id);
                        itemForeman.IsCrewMemberSelected = true;
                        dayCrewListTemp.Add(itemForeman);
                    }
                }
                else
                {
                    var tempDayCrewList = dayCrewList.Where(x => x.Id == dayCrewAvailable.Id)
                    .FirstOrDefault();

                    if (tempDayCrewList != null)
                    {
                        dayCrewList.Remove(tempDayCrewList);
                    }

                    var tempDayCrewListTemp = dayCrewListTemp.Where(x => x.Id == dayCrewAvailable.Id)
                    .FirstOrDefault();

                    if (tempDayCrewListTemp != null)
                    {
                        dayCrewListTemp.Remove(tempDayCrewListTemp);
                    }
                }

            }
        }

        /// <summary>
        /// Replaces the main page with DayCrewMainPage, directly on iOS and wrapped in a
        /// NavigationPage elsewhere, without saving anything.
        /// </summary>
        void Redirect()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Application.Current.MainPage = new DayCrewMainPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new DayCrewMainPage());
            }
        }

        /// <summary>
        /// Sync runs on its own thread so the server calls stay off the UI thread. Both lists are
        /// replaced with new empty collections first: LoadList only appends, so reusing them would
        /// add every row twice. They are unbound while LoadList fills them off the UI thread.
        /// Sync, Save and Cancel stay disabled until LoadList turns them back on.
        /// </summary>
        private void ForceSyncHandle_Clicked(object sender, EventArgs e)
        {
            btnForceSync.Text = L10N.Localize("SYNCING");
            btnForceSync.IsEnabled = false;
            labelForceSync.IsVisible = false;
            labelForceSync.Text = string.Empty;
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;

            dayCrewList = new ObservableCollection<DayCrewView>();
            listSelected.ItemsSource = null;
            dayCrewAvailableList = new ObservableCollection<DayCrewView>();
            listData.ItemsSource = null;

            // ForceSync and LoadList run one after the other on the same thread. The lists are
            // rebuilt from whatever the repositories hold even when the sync failed, and LoadList
            // re-enables the buttons.
            Thread thread = new Thread(new ParameterizedThreadStart(
                (t) =>
                {
                    ForceSync();
                    LoadList();
                }));
            thread.Start(string.Empty);
        }

        /// <summary>
        /// An Invalid token resets it and opens the PIN page. With a connection, local activities
        /// are synced and the user name and crew data are fetched again. With no connection, a
        /// retry message is shown. Any exception shows a server-not-responding message and brings
        /// the sync button back.
        /// </summary>
        private void ForceSync()
        {
            try
            {
                if (App.TokenService().CheckToken(App.DeviceId()) == TokenRequestStatus.Invalid)
                {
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
                else if (CrossConnectivity.Current.IsConnected)
                {
                    App.activitySyncService().ForceSyncData();
                    App.userInfoService().GetUserName(App.TokenService(), App.DeviceId());
                    App.userInfoService().GetUserData(App.TokenService(), App.DayCrewService().CrewMemberRepository, App.DayCrewService().DayCrewRepository, App.DeviceId());
                    // After the data is refreshed, an individual employee is sent to OwnBadge
                    // instead of staying on this crew page.
                    if (App.UserInfo().WorkerTagResult.Equals(WorkerTag.IndividualEmployee))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                Application.Current.MainPage = new OwnBadge();
                            }
                            else
                            {
                                Application.Current.MainPage = new NavigationPage(new OwnBadge());
                            }
                        });
                    }
                    
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        labelForceSync.IsVisible = true;
                        labelForceSync.Text = L10N.Localize("SyncFailedCheckYourConnectionAndTryAgain");
                        btnForceSync.Text = L10N.Localize("SYNCLIST");
                        btnForceSync.IsEnabled = true;
                    });
                }
            }
            catch 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    labelForceSync.IsVisible = true;
                    labelForceSync.Text = L10N.Localize("SyncFailedServerIsNotResponding");
                    btnForceSync.Text = L10N.Localize("SYNCLIST");
                    btnForceSync.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Thread entry used by the constructor. The argument is not used.
        /// </summary>
        void tw(object t)
        {
            LoadList();
        }
    }
}
