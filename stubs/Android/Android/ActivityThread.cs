// Stand-in for the Android OS around the app: the app process's main thread (Looper), launching
// the manifest's MainLauncher activity, the activity stack (NoHistory honoured), broadcasts to
// the receivers whose [IntentFilter] or [BroadcastReceiver(Name)] match, Process.KillProcess,
// and the companion apps the app talks to (camera, heartbeat service), which print what they get.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public static class ActivityThread
    {
        const string CameraPackage = "com.cytezo.camera";
        const string HeartbeatPackage = "com.cytezo.heartbeatservice";
        static readonly string[] Companions = { CameraPackage, HeartbeatPackage };

        static Assembly _app;
        static readonly List<Activity> Stack = new List<Activity>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Registered = new List<(BroadcastReceiver, IntentFilter)>();
        static string _foregroundCompanion;

        internal static Looper Looper { get; private set; }
        internal static Xamarin.Forms.Platform.Android.TextScreen Screen { get; private set; }
        internal static PackageManager PackageManager { get; private set; }
        internal static string FilesDir { get; private set; }

        /// <summary>
        /// Runs the app process: reads the manifest packed in the app assembly, launches its
        /// MainLauncher activity on the main thread, and runs each line of <paramref name="commands"/>
        /// on the text screen until the input ends or the app is killed.
        /// </summary>
        public static int Main(Assembly app, string filesDir, TextWriter screen, TextReader commands)
        {
            _app = app;
            FilesDir = Directory.CreateDirectory(filesDir).FullName;
            // As on a phone, what the app writes to standard output goes to the log (standard error).
            Console.SetOut(Console.Error);
            using (var stream = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                var manifest = XDocument.Load(stream).Root;
                PackageManager = new PackageManager((string)manifest.Attribute("package"),
                    (string)manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")));
            }
            Screen = new Xamarin.Forms.Platform.Android.TextScreen(screen);
            Looper = new Looper(Screen);

            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Looper.Post(() => Launch(launcher));

            var input = new Thread(() =>
            {
                string line;
                while ((line = commands.ReadLine()) != null)
                    Looper.Invoke(() => Screen.Execute(line));
                Looper.Quit();
            }) { IsBackground = true };
            input.Start();
            return Looper.Loop();
        }

        internal static bool IsInstalled(string packageName) => Companions.Contains(packageName);

        static void Launch(Type type)
        {
            var previous = Stack.LastOrDefault();
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            Stack.Add(activity);
            Screen.Print("[android] start " + type.Name);
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null)
            {
                previous.PerformStop();
                if (previous.NoHistory)
                    Finish(previous);
            }
        }

        internal static void Finish(Activity activity)
        {
            if (!Stack.Remove(activity))
                return;
            activity.PerformDestroy();
        }

        internal static void StartActivity(Intent intent)
        {
            if (intent.ActivityType != null)
            {
                // Activities start after the caller's callback returns, as on Android.
                Looper.Post(() => Launch(intent.ActivityType));
                return;
            }
            if (intent.Package == CameraPackage)
            {
                Looper.Post(() =>
                {
                    Stack.LastOrDefault()?.PerformPause();
                    _foregroundCompanion = CameraPackage;
                    Screen.Print("[camera] opened for " + PackageManager.PackageName +
                                 "; when the photo is taken it sends: broadcast com.cytezo.camera.FINISHED imageData=@FILE (without imageData: cancelled)");
                });
                return;
            }
            Screen.Print("[android] opened " + intent);
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Registered)
                Registered.Add((receiver, filter));
        }

        /// <summary>
        /// Delivers on the main thread to every app receiver whose [IntentFilter] names the action or
        /// whose [BroadcastReceiver(Name)] the intent's component names, and to registered receivers.
        /// </summary>
        internal static void SendBroadcast(Intent intent)
        {
            if (Looper == null)
                return;
            if (intent.Component?.PackageName == HeartbeatPackage)
            {
                Screen.Print("[heartbeat] " + intent.Component.ClassName + " got " + intent);
                return;
            }
            Looper.Post(() =>
            {
                var receivers = _app.GetTypes()
                    .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && Matches(t, intent))
                    .Select(t => (BroadcastReceiver)Activator.CreateInstance(t)).ToList();
                lock (Registered)
                    receivers.AddRange(Registered.Where(r => r.Filter.Action == intent.Action).Select(r => r.Receiver));
                foreach (var receiver in receivers)
                    receiver.OnReceive(Application.Context, intent);
            });
        }

        static bool Matches(Type receiver, Intent intent)
        {
            if (intent.Component != null)
                return receiver.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name == intent.Component.ClassName;
            return intent.Action != null && receiver.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action));
        }

        /// <summary>A broadcast typed on the screen while a companion app is in front is that app's
        /// answer: it closes and the app's activity resumes.</summary>
        internal static void BroadcastFromScreen(Intent intent)
        {
            SendBroadcast(intent);
            if (_foregroundCompanion == null)
                return;
            _foregroundCompanion = null;
            Looper.Post(() => Stack.LastOrDefault()?.PerformResume());
        }

        internal static void Kill(int pid)
        {
            if (pid != Android.OS.Process.MyPid())
                return;
            Screen.Print("[android] process " + pid + " killed");
            Console.Error.Flush();
            Environment.Exit(0);
        }
    }

    /// <summary>The main thread: one queue of work that BeginInvokeOnMainThread, timers, async
    /// continuations and screen commands feed. An exception escaping it ends the app, as on Android.</summary>
    sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> _timers = new HashSet<Timer>();
        readonly Xamarin.Forms.Platform.Android.TextScreen _screen;
        Thread _thread;

        public Looper(Xamarin.Forms.Platform.Android.TextScreen screen) { _screen = screen; }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (_timers) { _timers.Remove(timer); timer.Dispose(); }
            }));
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void Quit() => _queue.CompleteAdding();

        public int Loop()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _screen.Print("[android] FATAL EXCEPTION in main thread: " + ex.GetType().Name + ": " + ex.Message);
                    Console.Error.WriteLine(ex);
                    return 1;
                }
            }
            return 0;
        }
    }
}
