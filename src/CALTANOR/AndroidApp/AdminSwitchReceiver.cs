/*
 * Ends the app's own process when a broadcast arrives whose boolean extra
 * "showAndroidThingsSettings" is true; any other broadcast matching its filters is ignored.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace CALTANOR.AndroidApp
{
    [BroadcastReceiver(Enabled = true, Exported = true, Name = "com.cytezo.vacs.AdminSwitchReceiver")]
    [IntentFilter(new[]
    {
        Intent.ActionMain
    }, Categories = new[]
    {
        Intent.CategoryDefault
    })]
    [IntentFilter(new[]
    {
        "com.cytezo.bootstrap.ANDROID_THINGS_SETTINGS_REQUEST"
    })]
    public class AdminSwitchReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // A missing extra reads as false, so only an explicit true leads to the process being
            // killed.
            var openSettings = intent.GetBooleanExtra("showAndroidThingsSettings", false);
            if (openSettings)
            {
                Process.KillProcess(Process.MyPid());
            }
        }
    }
}
