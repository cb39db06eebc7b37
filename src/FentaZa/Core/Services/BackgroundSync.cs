/*
 * Runs an endless polling loop that waits the given interval, then starts a data sync only if an
 * API endpoint is stored in secure preferences, the device reports a connection and the REST
 * service verifies the server.
 */
using System;
using System.Threading.Tasks;
using CALTANOR.Shared;
using FentaZa.Core.Utilities;
using Plugin.Connectivity;

namespace FentaZa.Core.Services
{
    public class BackgroundSync
    {
        public static async Task AutoBackgorundSync(int timeInMilliSeconds, Action action)
        {
            while (true)
            {
                // The delay comes before each check, so the first sync attempt waits a full
                // interval. The loop has no exit, so the returned task only ends if a call inside
                // it throws.
                await Task.Delay(timeInMilliSeconds);

                var apiEndPont = await PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty);
                if (!string.IsNullOrEmpty(apiEndPont) && CrossConnectivity.Current.IsConnected)
                {
                    if(App.RestService().VerifyServer())
                        await App.activitySyncService().TriggerSyncData(action);
                }
            }
        }
    }
}
