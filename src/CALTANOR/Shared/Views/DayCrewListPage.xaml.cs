/*
 * Lets the signed-in foreman choose which crew members make up the day crew, and stores those
 * choices in the local repositories. The sync button clears the bound list and starts a worker
 * thread that runs ForceSync and then LoadData. LoadData reads the foreman's crew members and
 * day-crew rows, writes both back, builds sorted display rows and binds them on the main thread.
 * The three fields are shared by these steps: dayCrewList must hold a fresh collection before
 * LoadData adds to it, and SaveHandle_Clicked copies each row's selection back into
 * dayCrewListTemp by Id before saving and leaving the page.
 */
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using FentaZa.Core.Locale;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
	public partial class DayCrewListPage : ContentPage
	{
		/// <summary>
		/// Crew members of the current foreman, kept so CreateDayCrewListTemp and the name lookup
		/// in LoadData can reuse them.
		/// </summary>
		private IEnumerable<CrewMember> crewMemberListTemp;
		/// <summary>
		/// The stored day-crew rows that SaveHandle_Clicked updates and writes back.
		/// </summary>
		private IEnumerable<DayCrew> dayCrewListTemp;
		/// <summary>
		/// Display rows bound to the list; LoadData rebuilds them and the select-all switch edits
		/// them in place.
		/// </summary>
		private ObservableCollection<DayCrewView> dayCrewList;

		public DayCrewListPage()
		{
			InitializeComponent();

			LblDayCrew.Text = L10N.Localize("DayCrew");
			btnForceSync.Text = L10N.Localize("SYNCLIST");
			labelForceSync.Text = L10N.Localize("SyncFailedCheckYourConnectionAndTryAgain");

			string yourself = " " + L10N.Localize("Yourself");
			btnCancel.Text = L10N.Localize("Cancel").ToUpper();
			btnSave.Text = L10N.Localize("Save").ToUpper();

			// The header shows the user name, or "Unknown" when the setting is absent, followed by
			// a smaller italic localized "Yourself" suffix.
			var formattedText = new FormattedString();
			formattedText.Spans.Add(new Span
			{
				Text = App.settingRepository().Get("UserName", "Unknown"),
				FontFamily = "Open Sans",
				FontSize = 16,
				ForegroundColor = Color.FromHex("#FFFFFF")
			});
			formattedText.Spans.Add(new Span
			{
				Text = yourself,
				FontFamily = "Open Sans",
				FontSize = 14,
				FontAttributes = FontAttributes.Italic,
				ForegroundColor = Color.FromHex("#FFFFFF")
			});

			labelYourself.FormattedText = formattedText;
			// Save, Cancel and select-all stay unavailable until LoadData has bound a list.
			btnSave.IsVisible = false;
			btnCancel.IsVisible = false;
			checkSelectAll.IsEnabled = false;

			if (Device.RuntimePlatform == "iOS")
			{
				btnSave.WidthRequest = 125;
				btnCancel.WidthRequest = 125;
			}

			App.SetIsFirstTimeInSetDayCrewList(false);
		}

		void LoadData()
		{
			crewMemberListTemp = LoadCrewMemberList();

			App.DayCrewService().CrewMemberRepository.SaveCrewMemberList(crewMemberListTemp);

			// Must run after crewMemberListTemp is set, because CreateDayCrewListTemp builds its
			// rows from that list.
			dayCrewListTemp = LoadDayCrewList();

			// Saving right after loading also stores the default rows that CreateDayCrewListTemp
			// builds when the repository had none.
			App.DayCrewService().DayCrewRepository.SaveDayCrewList(dayCrewListTemp);

			// True when every row is selected; with no rows both counts are zero, so the
			// select-all switch is turned on as well.
			var allSelected = dayCrewListTemp.Count() == dayCrewListTemp.Where(x => x.IsCrewMemberSelected).Count();

			var activityList = App.ActivityRepository().GetAll();

			foreach (var dayCrew in dayCrewListTemp)
			{
				#region Build CrewMember Detail

				// Day-crew rows whose crew member is not in the loaded list are left out of the
				// display.
				var crewMember = crewMemberListTemp.FirstOrDefault(x => x.Id == dayCrew.CrewMemberId);

				if (crewMember != null)
				{
					// A name of exactly two words is shown surname first, so "Ana Ruiz" becomes
					// "Ruiz, Ana"; names with one or three words stay as they are.
					dayCrewList.Add(new DayCrewView
					{
						Id = dayCrew.Id,
						VendorForemanId = dayCrew.VendorForemanId,
						CrewMemberId = dayCrew.CrewMemberId,
						CrewMemberName = crewMember.Name.Split(" ").Length == 2 ? crewMember.Name.Split(" ")[1] + ", " + crewMember.Name.Split(" ")[0] : crewMember.Name,
						IsCrewMemberSelected = dayCrew.IsCrewMemberSelected,
						CreatedOn = dayCrew.CreatedOn,
						LastUpdate = dayCrew.LastUpdate
					});
				}

				#endregion
			}

			// Sorting on the displayed name orders two-word names by surname.
			dayCrewList = new ObservableCollection<DayCrewView>(dayCrewList.OrderBy(a => a.CrewMemberName).ToList());

			// Controls may only be changed on the main thread, and LoadData runs on the worker
			// thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				listData.ItemTapped += (sender, e) =>
				{
					if (e.Item == null)
						return;

					//Don't highlight Item after Itap
					((ListView)sender).SelectedItem = null;
				};

				checkSelectAll.IsEnabled = true;

				btnSave.IsVisible = true;
				btnCancel.IsVisible = true;
				labelYourself.IsVisible = true;

				if (allSelected)
				{
					checkSelectAll.IsToggled = true;
				}

				btnForceSync.Text = L10N.Localize("SYNCLIST");
				btnForceSync.IsEnabled = true;

				WorkHistoryAndSettings.toolbarEnableDisable(true);

				LblDayCrew.IsVisible = false;

				// The collection is bound only after it has been filled and sorted.
				listData.ItemsSource = dayCrewList;
				listData.IsVisible = true;
				actIndicator.IsVisible = false;
				actIndicatorFoceSync.IsRunning = false;
				btnForceSync.Text = L10N.Localize("SYNCLIST");
				btnForceSync.IsEnabled = true;
			});
		}

		private IEnumerable<CrewMember> LoadCrewMemberList()
		{
			return App.DayCrewService().CrewMemberRepository.GetByVendorForemanId(App.UserInfo().Id);
		}

		private IEnumerable<DayCrew> LoadDayCrewList()
		{
			var dayCrewList = App.DayCrewService().DayCrewRepository.GetByVendorForemanId(App.UserInfo().Id);

			// When the foreman has no stored rows, one unselected row is created per crew member,
			// each carrying the localized no-activities text.
			return dayCrewList.Any()
				? dayCrewList
				: CreateDayCrewListTemp();
		}

		private IEnumerable<DayCrew> CreateDayCrewListTemp()
		{
			IList<DayCrew> dayCrewListTemp = new List<DayCrew>();

			string details = L10N.Localize("NoActivitiesYet");

			foreach (var crewMember in crewMemberListTemp)
			{
				dayCrewListTemp.Add(new DayCrew
				{
					VendorForemanId = crewMember.VendorForemanId,
					CrewMemberId = crewMember.Id,
					IsCrewMemberSelected = false,
					Details = details,
					CreatedOn = DateTime.Now,
					LastUpdate = DateTime.Now
				});
			}

			return dayCrewListTemp;
		}

		private void CancelHandle_Clicked(object sender, EventArgs e)
		{
			Redirect();
		}

		void Handle_Toggled(object sender, ToggledEventArgs e)
		{
			if (e.Value)
            {
                foreach (var row in dayCrewList)
				{
					row.IsCrewMemberSelected = true;
				}
			}
			else
			{
                foreach (var row in dayCrewList)
				{
					row.IsCrewMemberSelected = false;
				}
			}

			// Setting ItemsSource to null and back makes the list redraw every row with the
			// changed selection values.
			listData.ItemsSource = null;
			listData.ItemsSource = dayCrewList;
		}

		void SaveHandle_Clicked(object sender, EventArgs e)
		{
			//Set labelForceSync to False.. Allow to user ForceSync again
			labelForceSync.IsVisible = false;
			btnForceSync.Text = L10N.Localize("SYNCLIST");

			// Each display row is matched to its stored row by Id, and only IsCrewMemberSelected
			// is copied back.
			foreach (var dayCrew in dayCrewList)
			{
				var dayCrewTemp = dayCrewListTemp.FirstOrDefault(x => x.Id == dayCrew.Id);

				dayCrewTemp.IsCrewMemberSelected = dayCrew.IsCrewMemberSelected;
			}

			App.DayCrewService().DayCrewRepository.SaveDayCrewList(dayCrewListTemp);

			Redirect();
		}

		void Redirect()
		{
			// iOS gets the page directly; other platforms get it wrapped in a NavigationPage.
			Application.Current.MainPage = Device.RuntimePlatform == "iOS"
				? new DayCrewMainPage()
				: new NavigationPage(new DayCrewMainPage());
		}

		void ForceSyncHandle_Clicked(object sender, EventArgs e)
		{
			// The button stays disabled until LoadData or a failure message re-enables it.
			actIndicatorFoceSync.IsRunning = true;
			btnForceSync.Text = L10N.Localize("SYNCING");
			btnForceSync.IsEnabled = false;

			labelForceSync.IsVisible = false;
			labelForceSync.Text = string.Empty;

			listData.IsVisible = false;
			btnSave.IsVisible = false;
			btnCancel.IsVisible = false;
			checkSelectAll.IsEnabled = false;

			// The new collection stays unbound while LoadData fills it on the worker thread.
			dayCrewList = new ObservableCollection<DayCrewView>();
			listData.ItemsSource = null;

			// The sync and the reload block, so they run on a separate thread to keep the UI
			// responsive. LoadData still runs after a failed sync or a page redirect, and then it
			// reloads from the local repositories, leaving a failure message shown.
			var thread = new Thread(t =>
			{
				ForceSync().Wait();
				LoadData();
			});

			thread.Start();
		}

		private async Task ForceSync()
		{
			try
			{
				// An invalid token for this device sends the user to the PIN page and skips the
				// sync entirely.
				if (App.TokenService().CheckToken(App.DeviceId()) == TokenRequestStatus.Invalid)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage = Device.RuntimePlatform == "iOS"
						? new PinPage()
						: new NavigationPage(new PinPage());
					});

					return;
				}

				if (App.RestService().VerifyServer())
				{
					// Activities are synced before the user name and the crew data are fetched
					// again.
					await App.activitySyncService().TriggerSyncData(null, null);

					await App.userInfoService().GetUserName(App.TokenService(), App.DeviceId());

					App.userInfoService().GetUserData(App.TokenService(), App.DayCrewService().CrewMemberRepository, App.DayCrewService().DayCrewRepository, App.DeviceId());

					// Individual employees are sent to their own badge page instead of the crew
					// list.
					if (App.UserInfo().WorkerTagResult.Equals(WorkerTag.IndividualEmployee))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							Application.Current.MainPage = Device.RuntimePlatform == "iOS"
							? new OwnBadge()
							: new NavigationPage(new OwnBadge());
						});

						return;
					}
				}
				else
				{
					// VerifyServer returning false shows the connection message, while an
					// exception shows the server-not-responding message instead.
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
	}
}
