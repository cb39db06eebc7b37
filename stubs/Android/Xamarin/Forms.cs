// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, ExportRenderer, the Forms activity and
// the entry renderer base. Nothing is drawn: Forms.Init installs headless platform services (one main
// thread, timers, named sizes) and the activity hands the application to the text screen.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init records the activity as Context on every call but installs the headless services only
    /// on the first. The activity turns its start, pause and resume into the application's
    /// lifecycle signals.
    /// </summary>
    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
            Ticker.SetDefault(new HeadlessTicker());
            // As on Android: the app's [assembly: ExportRenderer] entries are registered, though
            // nothing here draws them.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    sealed class HeadlessResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class HeadlessTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
            => _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !ActivityThread.Looper.IsMainThread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ActivityThread.Looper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => ActivityThread.Looper.StartTimer(interval, callback);

        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => await new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws NotSupportedException, where Android's Forms returns an isolated storage file, so
        /// any use of isolated storage fails here.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Prints the address instead of starting an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => ActivityThread.Screen.Print("[android] open " + uri);
        public void QuitApplication() => ActivityThread.Kill(Android.OS.Process.MyPid());
        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, where Android measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 20));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started, _sleeping;

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
            ActivityThread.Screen.Attach(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_sleeping)
            {
                _sleeping = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            _sleeping = true;
            _application?.SendSleep();
            base.OnPause();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }
        /// <summary>
        /// No constructor sets OldElement or NewElement, so both are always null here.
        /// </summary>
        public TElement NewElement { get; }
    }

    /// <summary>Never attached: nothing is drawn here.</summary>
    public class EntryRenderer
    {
        protected global::Android.Widget.EditText Control { get; } = new global::Android.Widget.EditText();

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e) { }
    }
}
