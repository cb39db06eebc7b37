// Stand-in for Mono.Android's Android.Content types: contexts, intents and broadcast receivers.
// Starting activities and delivering broadcasts is done by ActivityThread, the stand-in OS.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";

        public PackageManager PackageManager => ActivityThread.PackageManager;
        public string PackageName => ActivityThread.PackageManager.PackageName;
        public Java.IO.File FilesDir => new Java.IO.File(ActivityThread.FilesDir);

        public void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void SendBroadcast(Intent intent) => ActivityThread.SendBroadcast(intent);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            ActivityThread.RegisterReceiver(receiver, filter);
            return null;
        }

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService: return Locations.LocationManager.Instance;
                case ConnectivityService: return Net.ConnectivityManager.Instance;
                default: return null;
            }
        }
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class IntentFilter
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal Type ActivityType { get; }

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type)
        {
            ActivityType = type;
            Component = new ComponentName(context.PackageName, type.FullName);
        }

        public string Action { get; set; }
        public string Package { get; set; }
        public ComponentName Component { get; private set; }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, byte[] value) { Extras[name] = value; return this; }

        public bool GetBooleanExtra(string name, bool defaultValue)
            => Extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public byte[] GetByteArrayExtra(string name)
            => Extras.TryGetValue(name, out var value) ? value as byte[] : null;

        /// <summary>
        /// Android's Intent.ToString prints a braced summary and only notes that extras exist. This
        /// stub prints the action, class or package followed by each extra's key and value.
        /// </summary>
        public override string ToString()
        {
            var text = Action ?? Component?.ClassName ?? Package;
            foreach (var extra in Extras)
                text += " " + extra.Key + "=" + (extra.Value is byte[] bytes ? "<" + bytes.Length + " bytes>" : extra.Value);
            return text;
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        internal PackageManager(string packageName, string versionName)
        {
            PackageName = packageName;
            VersionName = versionName;
        }

        internal string PackageName { get; }
        internal string VersionName { get; }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == PackageName)
                return new PackageInfo { PackageName = PackageName, VersionName = VersionName };
            // In this stub any companion package reports VersionName "1.0", whereas Android
            // returns the version actually installed.
            if (ActivityThread.IsInstalled(packageName))
                return new PackageInfo { PackageName = packageName, VersionName = "1.0" };
            throw new NameNotFoundException(packageName);
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!ActivityThread.IsInstalled(packageName))
                return null;
            return new Intent(Intent.ActionMain) { Package = packageName };
        }
    }
}
