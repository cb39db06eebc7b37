/*
 * A footer view for kiosk screens that shows connectivity and sync state as icons, plus the app
 * version. The constructor sets both icons once from the shared App's online and sync flags.
 * Callers can then use ChangeWifiIcon and ChangeSyncIcon to swap the image files later.
 */
using System;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Shared.Views;
using FentaZa.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using android = Android.App;
using Android.Content;
using Device = Xamarin.Forms.Device;

namespace FentaZa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFooterViewPage : ContentView
    {
        /// <summary>
        /// A single static logger, created through the dependency service when the type is first
        /// used.
        /// </summary>
        private static ILogger logger =
            DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskFooterViewPage.xaml.cs");

        public string Version;
        public KioskFooterViewPage()
        {
            InitializeComponent();
            // These calls must follow InitializeComponent, because iconWifi, iconSync and
            // lblVersion are created from the XAML.
            ChangeWifiIcon(global::CALTANOR.Shared.App.isOnline);
            ChangeSyncIcon(global::CALTANOR.Shared.App.IsSyncWorkers);
            var context = Forms.Context;
            lblVersion.Text = "Version " + global::CALTANOR.Shared.App.Version;
        }

        /// <summary>
        /// True shows the connected icon; false shows the crossed-out one.
        /// </summary>
        public void ChangeWifiIcon(bool wifi)
        {
            if (wifi)
                iconWifi.Source = "baseline_wifi_black_48.png"; 
            else
                iconWifi.Source = "baseline_wifi_off_black_48.png"; 
        }
        public void ChangeSyncIcon(bool sync)
        {
            if (sync)
                iconSync.Source = "baseline_sync_black_48.png";
            else
                iconSync.Source = "baseline_sync_disabled_black_48.png";
        }
    }
}
