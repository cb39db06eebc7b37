/*
 * Shows a greeting and a prompt, and on button press decides on a background thread whether the
 * user must pick a day crew or can go straight to the day crew main page. Handle_Clicked shows a
 * busy indicator and starts LoadNextScreen on its own thread. LoadNextScreen checks badge,
 * first-use and selection state through App, then calls GoToDayCrewListPage or switches pages
 * itself. Every later UI change is posted back to the main thread, and only non-iOS platforms wrap
 * the new page in a NavigationPage.
 */
using System;
using System.Linq;
using System.Threading;

using FentaZa.Core.Locale;
using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
    public partial class DayCrewStartPage : ContentPage
    {
        public DayCrewStartPage()
        {
            InitializeComponent();

            var status = L10N.Localize("StartToTrack");
            var statusSpan = " " + L10N.Localize("DayCrew") + " ";
            var statusSpanTwo = L10N.Localize("activity");
            var locationstatus = L10N.Localize("Hi");

            var actionStartWork = new FormattedString();

            actionStartWork.Spans.Add(new Span() { Text = status, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF") });

            actionStartWork.Spans.Add(new Span() { Text = statusSpan, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF"), FontAttributes = FontAttributes.Bold });

            actionStartWork.Spans.Add(new Span() { Text = statusSpanTwo, FontFamily = "Open Sans", FontSize = 16, ForegroundColor = Color.FromHex("#FFFFFF") });

            labelInfo.FormattedText = actionStartWork;
            // Falls back to "Unknown" when no user name is stored, so the greeting is the
            // localized "Hi" text followed by that word.
            labelUser.Text =  locationstatus + " " + App.settingRepository().Get("UserName", "Unknown");
            btnSelectDayCrew.Text = L10N.Localize("SELECTDAYCREW");
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            actIndicator.IsVisible = true;
            actIndicator.IsRunning = true;
            btnSelectDayCrew.IsVisible = false;
            // The lambda ignores its argument, so the empty string passed to Start has no effect;
            // the checks run off the UI thread, which is why the callees marshal their UI changes
            // back.
            Thread loadScreenThread = new Thread(t => LoadNextScreen());
            loadScreenThread.Start("");
        }

        /// <summary>
        /// Stamps the last access time on the way in, which is what lets the date check in
        /// LoadNextScreen send the user here only once per calendar day.
        /// </summary>
        private void GoToDayCrewListPage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                actIndicator.IsRunning = false;
                actIndicator.IsVisible = false;
                App.SetLastAccessDayCrewList(DateTime.Now);
                if (Device.RuntimePlatform == Device.iOS)
                    Application.Current.MainPage = new DayCrewListPage();
                else
                    Application.Current.MainPage = new NavigationPage(new DayCrewListPage());
            });
        }

        /// <summary>
        /// Branches are tested in order and the first match wins; the first two both need the
        /// current foreman to have no selected day crews, and only the first also clears the day
        /// badge flag.
        /// </summary>
        private void LoadNextScreen()
        {
            if (App.IsReadyToBadgeIn() && !App.IsLastCrewBadgeOutExist() && !App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id).Any())
            {
                App.SetIsDayBadgeActivated(false);
                GoToDayCrewListPage();
            }
            else if (App.IsFirstTimeInSetDayCrewList() && !App.DayCrewService().DayCrewRepository.GetSelectedByVendorForemanId(App.UserInfo().Id).Any())
            {
                GoToDayCrewListPage();
            }
            else if (Convert.ToInt32(App.LastAccessDayCrewList().ToString("yyyyMMdd")) < Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")))
            {
                GoToDayCrewListPage();
            }
            else
            {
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

        async void BtnLocation_OnClicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new FentaZa.Core.Views.LocationListPage());
        }
    }
}
