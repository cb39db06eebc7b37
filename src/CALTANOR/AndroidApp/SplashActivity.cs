/*
 * Launcher activity that shows the splash theme, waits three seconds and then starts MainActivity.
 * NoHistory keeps it out of the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace CALTANOR.AndroidApp
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Blocks the UI thread for 3000 ms inside OnCreate before MainActivity is started.
            System.Threading.Thread.Sleep(3000);

            StartActivity(typeof(MainActivity));
        }
    }
}
