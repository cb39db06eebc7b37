// Stand-in for Mono.Android's Android.App types: the activities, the application context and the
// manifest attributes the app uses. Activities are run by ActivityThread, the stand-in OS.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Activity : Context
    {
        internal bool NoHistory => ((ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)))?.NoHistory == true;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>
        /// This stub destroys the activity at once, whereas Android runs OnDestroy later, after the
        /// current callback returns.
        /// </summary>
        public virtual void Finish() => ActivityThread.Finish(this);

        /// <summary>
        /// OnCreate always gets a null bundle here, unlike Android, which passes the saved state on
        /// recreation.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public class Application : Context
    {
        internal static readonly Application Instance = new Application();

        public static Context Context => Instance;
    }
}
