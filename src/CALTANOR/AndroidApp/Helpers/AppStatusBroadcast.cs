/*
 * Reports app status by sending an explicit broadcast, with a fixed action string, to one named
 * receiver class in a separate package. It is registered as a Xamarin.Forms dependency for
 * IAppStatus.
 */
using CALTANOR.Interfaces;
using Android.Content;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.Helpers.AppStatusBroadcast))]
namespace CALTANOR.AndroidApp.Helpers
{
    public class AppStatusBroadcast : IAppStatus
    {
        public void ReportStatus()
        {
            Intent intent = new Intent("com.cytezo.vacs.STATUS");
            // Setting the component makes the broadcast explicit, so only that one receiver class
            // is targeted.
            intent.SetComponent(new ComponentName("com.cytezo.heartbeatservice",
                "com.cytezo.heartbeatservice.VacsStatusReceiver"));
            Application.Context.SendBroadcast(intent);
        }
    }
}
