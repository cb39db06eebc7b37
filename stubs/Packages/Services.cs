// Stand-ins for Microsoft.AppCenter (analytics and crash reporting, a service this machine
// can't reach: events go to the log) and for the SQLite.Net types the app still names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
            => Android.Util.Log.Info("AppCenter", "started " + string.Join(", ", services.Select(s => s.Name)));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => Android.Util.Log.Info("AppCenterAnalytics", name + (properties == null ? "" : " " + string.Join(" ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes { }
}

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }
}

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform { }
}
