/*
 * Asks a kiosk user whether to tag in or out, records the choice, and hands off to the
 * confirmation screen. The constructor stores the user and organization details, turns off app
 * syncing and starts a 7-second timer that returns to the scan screen unless a button was pressed
 * first. The In and Out buttons go through PerformAction, which blocks repeat taps and cancels the
 * timeout, then PerformBadge writes an In or Out kiosk activity and shows KioskRfidConfirmation.
 * Cancel returns to the scan screen at once.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Locale;

namespace CALTANOR.Shared.Views
{
    public partial class KioskRfidInOutPage : ContentPage
    {
		string _profileManageId;
		string _userName;
		/// <summary>
		/// Set once an In or Out tap is accepted, so further taps are ignored.
		/// </summary>
		bool _isSaving;
		long _organizationId;
		string _organizationName;
		/// <summary>
		/// Cleared by any button so the 7-second timer does not also navigate.
		/// </summary>
		bool _goToScanScreen;
		public KioskRfidInOutPage(string profileManageId, string userName, long organizationId, string organizationName)
		{
			InitializeComponent();

			lblInOto.Text = L10N.Localize("TagInOrOut") + " ?";

			App.AllowSyncing = false;
			aboutList.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					DisplayAlert("About", App.GetAboutInfo(), "Close");
				}),
			});

			_profileManageId = profileManageId;
			_userName = userName;
			_organizationId = organizationId;
			_organizationName = organizationName;
			_goToScanScreen = true;

			// One-shot timer: returning false stops it after the first tick.
			Device.StartTimer(TimeSpan.FromSeconds(7), () =>
			{
				if (_goToScanScreen)
				{
					GoToScanScreen();
				}
				return false;
			});
		}

		void bntIn_Clicked(object sender, System.EventArgs e)
		{
			if (!_isSaving)
			{
				PerformAction(true);
			}
		}

		void bntOut_Clicked(object sender, System.EventArgs e)
		{
			if (!_isSaving)
			{
				PerformAction(false);
			}
		}

		void PerformAction(bool isIn)
		{
			_isSaving = true;

			_goToScanScreen = false;

			// The worker has no DoWork handler, so its completion callback is what runs
			// PerformBadge.
			BackgroundWorker bw = new BackgroundWorker();
			bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
			{
				PerformBadge(isIn);
			};
			bw.RunWorkerAsync();
		}

		bool CheckLocationServiceMandatory()
		{
			return true;
		}

		void PerformBadge(bool isIN)
		{
			// The same timestamp is stored and passed to the confirmation page, so the displayed
			// time matches the saved record.
			DateTime localTime = DateTime.Now;
			if (isIN)
			{
				App.ActivityKioskRepository().InsertDefault(CALTANOR.Entities.Enums.Event.In, localTime, 0, 0, "", _profileManageId, _organizationId);
				// The page swap is posted to the UI thread because this runs from the worker
				// callback.
				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage = new NavigationPage(new KioskRfidConfirmation(true, localTime, true, _userName, _organizationName));
				});
			}
			else
			{
				App.ActivityKioskRepository().InsertDefault(CALTANOR.Entities.Enums.Event.Out, localTime, 0, 0, "", _profileManageId, _organizationId);
				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage = new NavigationPage(new KioskRfidConfirmation(true, localTime, false, _userName, _organizationName));
				});
			}
		}

		void bntCancel_Clicked(object sender, System.EventArgs e)
		{
			// Clearing the flag first stops the pending timer from replacing the page a second
			// time.
			_goToScanScreen = false;
			GoToScanScreen();
		}

		void GoToScanScreen()
		{
			Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false,false)); 
		}
    }
}
