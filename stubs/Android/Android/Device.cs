// Stand-in for the rest of Mono.Android that the app touches: processes, location and network
// state, settings actions, logcat, and the drawing types the app's entry renderer names.
// The location and network state are set from the text screen (gps, network commands).
using System;
using System.Net.NetworkInformation;

namespace Android.OS
{
    /// <summary>
    /// Each of the location and connectivity managers is one process-wide Instance. Bundle carries
    /// nothing, and the drawable and EditText setters ignore their arguments, so nothing changes
    /// how anything looks.
    /// </summary>
    public class Bundle { }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => Android.App.ActivityThread.Kill(pid);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Locations
{
    public class Location
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        internal static readonly LocationManager Instance = new LocationManager();
        Location _fix;
        bool _enabled;

        /// <summary>
        /// Only the "gps" provider can ever be enabled or have a last fix here; any other provider
        /// name gives false or null.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && _enabled;

        public Location GetLastKnownLocation(string provider) => provider == GpsProvider ? _fix : null;

        // The gps command: a position (GPS on), or GPS on without a position yet, or GPS off.
        internal void SetFix(double latitude, double longitude)
        {
            _fix = new Location { Latitude = latitude, Longitude = longitude };
            _enabled = true;
        }

        internal void Switch(bool on)
        {
            _fix = null;
            _enabled = on;
        }
    }
}

namespace Android.Net
{
    public class NetworkInfo
    {
        public bool IsConnected { get; internal set; }
    }

    /// <summary>
    /// This machine's network state, unless the network command switched it off.
    /// </summary>
    public class ConnectivityManager
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        bool _switchedOff;

        ConnectivityManager()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, args) => Notify();
        }

        public NetworkInfo ActiveNetworkInfo
            => !_switchedOff && NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo { IsConnected = true } : null;

        internal void Switch(bool on)
        {
            _switchedOff = !on;
            Notify();
        }

        static void Notify() => Android.App.ActivityThread.SendBroadcast(new Content.Intent(ConnectivityAction));
    }
}

namespace Android.Util
{
    /// <summary>Logcat: standard error.</summary>
    public static class Log
    {
        /// <summary>
        /// Writes to standard error and returns 0, where Android's Log.i returns the number of
        /// bytes written.
        /// </summary>
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine($"I/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Silver = new Color(unchecked((int)0xFFC0C0C0));
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));

        readonly int _argb;

        public Color(int argb) => _argb = argb;

        public static implicit operator int(Color color) => color._argb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
        public void SetStroke(int width, Android.Graphics.Color color) { }
    }
}

namespace Android.Views
{
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
}

namespace Android.Widget
{
    public class EditText
    {
        public Android.Views.TextAlignment TextAlignment { get; set; }
        public void SetBackground(Android.Graphics.Drawables.Drawable background) { }
    }
}

namespace Java.IO
{
    public class File
    {
        /// <summary>
        /// GetFullPath also collapses "." and ".." segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Locale
    {
        Locale(string language, string country) { Language = language; Country = country; }
        public string Language { get; }
        public string Country { get; }

        /// <summary>The phone's locale: this machine's culture, en_US when it has none.</summary>
        public static Locale Default
        {
            get
            {
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(culture.Name))
                    return new Locale("en", "US");
                var parts = culture.Name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
        }

        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
    }
}
