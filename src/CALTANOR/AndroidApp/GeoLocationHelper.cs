/*
 * Reads the device's position for shared code through the Geolocator plugin and can send the user
 * to the system location settings. GetCoordinatesXY blocks until a one-second position request
 * finishes and returns longitude as X and latitude as Y. Any unsupported platform, unavailable
 * geolocation or exception gives (0, 0). The class is registered as a Xamarin.Forms dependency, so
 * callers get it through IGeoLocationHelper.
 */
using Android.Content;
using Android.Locations;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using Plugin.Geolocator;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.GeoLocationHelper))]
namespace CALTANOR.AndroidApp
{
    public class GeoLocationHelper : IGeoLocationHelper
    {
        public Coordinates GetCoordinatesXY(bool isFirstTime)
        {
            // (0, 0) is the "no position" result for both early exits below.
            var finalPosition = new Coordinates {X = 0, Y = 0};

            try
            {
                if (!CrossGeolocator.IsSupported)
                    return finalPosition;

                if (!CrossGeolocator.Current.IsGeolocationAvailable)
                    return finalPosition;

                // The one-second timeout bounds how long the blocking Wait below can hold the
                // calling thread.
                Task<Plugin.Geolocator.Abstractions.Position> getCoordinates = CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(1.0));

                // A timeout or plugin error surfaces here as an exception and falls through to the
                // catch, which returns (0, 0).
                getCoordinates.Wait();

                // Axes are mapped as X = longitude and Y = latitude, so a fix at latitude 45,
                // longitude 10 becomes X = 10, Y = 45.
                return new Coordinates {X = getCoordinates.Result.Longitude, Y = getCoordinates.Result.Latitude};
            }
            catch
            {
                return new Coordinates {X = 0, Y = 0};
            }
        }
        public void OpenSettings()
        {
            var locationManager = (LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.LocationService);
            // The settings screen opens only when the GPS provider is off; with GPS already on the
            // method does nothing.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
                Xamarin.Forms.Forms.Context.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
