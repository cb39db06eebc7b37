using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Entities;
using System.Collections.ObjectModel;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Services;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using Android.Content.PM;

namespace CALTANOR.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KioskSelectVendorPage : ContentPage
    {
        private static ILogger logger = DependencyService.Get<ILogManager>().GetLogger();
        /// <summary>
        /// Bound to ListVendor as its ItemsSource, so filling it in load updates the list on
        /// screen.
        /// </summary>
        private ObservableCollection<OrganizationWorkerKiosk> ListButton = new ObservableCollection<OrganizationWorkerKiosk>();
        private bool _isOK;
        private DateTime _now;
        private string _userName;
        private string _profileManageId;
        
		public KioskSelectVendorPage (DateTime now, string userName, string profileManageId, UserKiosk worker)
		{
            logger.Info("KioskSelectVendorPage.ctor  ENTRY");
            this.InitializeComponent ();

            aboutList.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    DisplayAlert("About", App.GetAboutInfo(), "Close");
                })
            });

            App.AllowSyncing = false;
            _now = now;
            _userName = userName;
            _profileManageId = profileManageId;
            BackgroundColor = Color.White;

            ListVendor.ItemsSource = ListButton;

            // Runs before the selection handler is attached, so filling the list cannot trigger
            // navigation.
            load(worker);

            ListVendor.ItemSelected += (sender, e) =>
            {
                var item = e.SelectedItem as OrganizationWorkerKiosk;

                if (item != null)
                {
                    // Sets a new root NavigationPage rather than pushing, so this page is not kept
                    // on a back stack.
                    Application.Current.MainPage = new NavigationPage(new KioskRfidInOutPage(_profileManageId, _userName, item.OrganizationId, item.Name));                   
                }
            };

            // Starts with no row selected, so the first tap on any row raises ItemSelected.
            ListVendor.SelectedItem = null;
        }

        /// <summary>
        /// Copies worker.Organizations into ListButton. A null collection leaves the current list
        /// as it is, while an empty one clears it.
        /// </summary>
        public void load(UserKiosk worker)
        {
            var organizations = worker.Organizations;
            if (organizations != null)
            {
                ListButton.Clear();
                foreach (var item in organizations)
                {
                    ListButton.Add(item);
                }
            }
        }

        private void bntCancel_Clicked(object sender, EventArgs e)
        {
            GoToScanScreen();
        }

        private void GoToScanScreen()
        {
            Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
        }

        private void bntIamNew_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new KioskQrCodeScanPage());
        }
    }
}
