// Stand-ins for Plugin.Connectivity and Plugin.Geolocator, which read the phone's network and
// GPS: here they read the Android stand-in's ConnectivityManager (this machine's network unless
// switched off with `network off`) and LocationManager (a position only once `gps` gave one).
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.Net;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> Implementation = new Lazy<IConnectivity>(() => new ConnectivityImplementation());

        public static IConnectivity Current => Implementation.Value;

        sealed class ConnectivityImplementation : BroadcastReceiver, IConnectivity
        {
            bool _wasConnected;

            public ConnectivityImplementation()
            {
                _wasConnected = IsConnected;
                Android.App.Application.Context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
            }

            public bool IsConnected
                => ((ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo?.IsConnected == true;

            public event ConnectivityChangedEventHandler ConnectivityChanged;

            public override void OnReceive(Context context, Intent intent)
            {
                var connected = IsConnected;
                if (connected == _wasConnected)
                    return;
                _wasConnected = connected;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
            }
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static IGeolocator Current { get; } = new GeolocatorImplementation();

        sealed class GeolocatorImplementation : IGeolocator
        {
            static LocationManager Manager => (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

            public bool IsGeolocationAvailable => Manager.IsProviderEnabled(LocationManager.GpsProvider);

            public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                // This stub returns only the last known GPS fix and ignores includeHeading; with
                // no fix it waits out the timeout (one second by default) and then throws. The
                // Geolocator plugin instead requests a fresh position from the device's location
                // providers.
                var fix = Manager.GetLastKnownLocation(LocationManager.GpsProvider);
                if (fix != null)
                    return new Position { Latitude = fix.Latitude, Longitude = fix.Longitude };
                await Task.Delay(timeout ?? TimeSpan.FromSeconds(1), token ?? CancellationToken.None).ConfigureAwait(false);
                throw new TaskCanceledException("No GPS fix.");
            }
        }
    }
}
