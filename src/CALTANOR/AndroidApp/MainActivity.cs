using Android.App;
using Android.OS;
using CALTANOR.Shared;

namespace CALTANOR.AndroidApp
{
    /// <summary>
    /// The activity SplashActivity starts: it hosts the shared Xamarin.Forms application.
    /// </summary>
    [Activity(Label = "vACS")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
