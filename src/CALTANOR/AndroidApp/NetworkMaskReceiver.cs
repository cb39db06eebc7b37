/*
 * Logs network-validity broadcasts and takes no other action. It compares the "isNetworkValid"
 * extra with a local current state and writes one log line naming that combination.
 */
using Android.App;
using Android.Content;
using CALTANOR.Interfaces;
using Xamarin.Forms;

namespace CALTANOR.AndroidApp
{
    [BroadcastReceiver(Enabled = true, Exported = true, Name = "com.cytezo.vacs.NetworkMaskReceiver")]
    public class NetworkMaskReceiver : BroadcastReceiver
    {
        private static readonly CALTANOR.Interfaces.ILogger logger =
            DependencyService.Get<ILogManager>()
                .GetLogger("/Users/runner/work/1/s/FentaZa.Mobile/CALTANOR.AndroidApp/NetworkMaskReceiver.cs");

        public override void OnReceive(Context context, Intent intent)
        {
            logger.Info("NetworkMaskReceiver.OnReceive  ENTRY");

            // A missing extra counts as valid.
            var isNetworkValid = intent.GetBooleanExtra("isNetworkValid", true);
            // Because this is fixed at true, the result depends only on the extra. A true extra
            // writes the valid-to-valid line, and a false extra writes the valid-to-invalid line.
            var currentNetworkValid = true;
            if (currentNetworkValid == false && isNetworkValid == true)
            {
                logger.Info(
                    "NetworkMaskReceiver.OnReceive  !currentNetworkValid && newNetworkValid   Load Pin or main Scan");
            }
            else if (currentNetworkValid == false && isNetworkValid == false)
            {
                logger.Info("NetworkMaskReceiver.OnReceive  !currentNetworkValid && !newNetworkValid do nothing");
            }
            else if (currentNetworkValid == true && isNetworkValid == true)
            {
                logger.Info("NetworkMaskReceiver.OnReceive  currentNetworkValid && newNetworkValid do nothing");
            }
            else if (currentNetworkValid == true && isNetworkValid == false)
            {
                logger.Info("NetworkMaskReceiver.OnReceive  currentNetworkValid && !newNetworkValid do nothing");
            }
        }
    }
}
