/*
 * Uploads locally stored Activity rows whose Synchronized flag is false to the activity endpoint
 * as JSON, in chunks, and marks each accepted chunk synchronized. ForceSyncData and
 * TriggerSyncData both wait on the shared App._SyncProcessSemaphore before reading rows and
 * release it in finally. TriggerSyncData also prunes older synchronized rows first and then runs
 * the caller's callbacks. ForceSyncData pushes only when a connection is reported. ClearData
 * deletes every row, whatever its flag.
 */
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Shared;
using FentaZa.Core.Constants;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Services;
using FentaZa.Core.Utilities;
using Newtonsoft.Json;
using Plugin.Connectivity;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALTANOR.Services
{
    public class ActivitySyncService
    {
        private const string activitiesRequest = "api/badge/activity";
        private ActivityRepository _activityRepository;
        private TokenService _tokenService;
        private string _deviceId = string.Empty;
        private ILogService logService = DependencyService.Get<ILogService>();

        public ActivitySyncService(TokenService tokenService, ActivityRepository activityRepository, string deviceId)
        {
            _activityRepository = activityRepository;
            _tokenService = tokenService;
            _deviceId = deviceId;
        }

        /// <summary>
        /// Posts one chunk as a JSON array and returns true only for a 200 response. The renewal
        /// status is ignored and the last active token is used as is; if none exists, .Hash throws,
        /// and the catch turns that into a logged false, like any other exception here. A null
        /// response returns false without logging.
        /// </summary>
        private async Task<bool> Push(List<Activity> data)
        {
            try
            {
                _tokenService.RenewToken(_deviceId);
                var tokenHast = _tokenService.GetLastActivateToken().Hash;
                var ApiEndpoint = PreferencesHelper<string>.GetAsync(AppConstants.API_ENDPOINT, "").Result;
                var client = new RestClient(ApiEndpoint);
                var request = new RestRequest(activitiesRequest, Method.POST);
                request.AddHeader("Authorization", $"Bearer {tokenHast}");

                // Only writes each Time to the console; the request body comes from the serialized
                // list below.
                foreach (Activity activity in data)
                {
                    string _time = activity.Time.ToString();
                    Console.WriteLine(_time);
                }

                var dataAsJson = JsonConvert.SerializeObject(data);

                // With ParameterType.RequestBody, RestSharp uses the parameter name as the body's
                // content type.
                request.AddParameter("application/json; charset=utf-8", dataAsJson, ParameterType.RequestBody);


                var response = await client.ExecuteTaskAsync(request);

                if (response != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        logService.SaveLog(App.defaulDbPath, "[20][ActivitySyncService] PUSH - Unauthorized");
                        return false;
                    }

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        logService.SaveLog(App.defaulDbPath, "[20][ActivitySyncService] PUSH - " + response.ErrorMessage + " ");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[20][ActivitySyncService] PUSH Exception - " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each row is removed and then one SaveChanges commits them all; a failure is logged and
        /// ends the loop early.
        /// </summary>
        public void ClearData()
        {
            try
            {
                foreach (var item in _activityRepository.GetAll())
                {
                    _activityRepository.Remove(item);
                }

                _activityRepository.SaveChanges();
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[21][ActivitySyncService][ClearData] There is an error on Worker Clear data Error: " + ex.ToString());
            }
        }


        /// <summary>
        /// Waiting on the semaphore means a call made during TriggerSyncData starts only after that
        /// call releases it. Errors from pushing and from reading rows are logged under different
        /// codes, and the semaphore is released in every case.
        /// </summary>
        public async Task ForceSyncData()
        {
            await App._SyncProcessSemaphore.WaitAsync();

            try
            {
                // Evaluated only by ToList below, after the connectivity check.
                var ActivitiesToSync = _activityRepository.GetAll().Where(x => x.Synchronized == false);

                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        // Awaited, so the semaphore is released only after the uploads finish.
                        await PushActivities(ActivitiesToSync.ToList());
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[22][ActivitySyncService][ForceSyncData] There is an error on Force Sync Data Error: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[23][ActivitySyncService][ForceSyncData] There is an error on Force Sync Data Error: " + ex.ToString());
            }
            finally
            {
                App._SyncProcessSemaphore.Release();
            }
        }

        /// <summary>
        /// Passes DAYS_FOR_REMOVING_SYNCED_ACTIVITIES (30) to
        /// RemoveSyncedActivitiesOlderThanGivenDays, then pushes what is still unsynchronized
        /// without checking connectivity; failed chunks simply stay unsynchronized. loadIndication
        /// and then action run once per call. On the early path they run inside the try, so their
        /// exceptions are logged; on the normal path their exceptions reach the caller.
        /// </summary>
        public async Task TriggerSyncData(Action action, Action loadIndication = null)
        {
            await App._SyncProcessSemaphore.WaitAsync();
            try
            {
                _activityRepository.RemoveSyncedActivitiesOlderThanGivenDays(AppConstants.DAYS_FOR_REMOVING_SYNCED_ACTIVITIES);

                IEnumerable<Activity> ActivitiesToSync = _activityRepository.GetAll().Where(x => x.Synchronized == false);

                // With nothing to push, the callbacks run here and return skips the ones at the
                // end; finally still releases the semaphore.
                if (ActivitiesToSync.Any() == false)
                {
                    if (loadIndication != null) loadIndication();
                    if (action != null) action();
                    return;
                }

                try
                {
                    await PushActivities(ActivitiesToSync.ToList());
                }
                catch (Exception ex)
                {
                    logService.SaveLog(App.defaulDbPath, "[21][ActivitySyncService][TriggerSyncData] There is an error on Triger Sync Data Error: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[25][ActivitySyncService][TriggerSyncData] There is an error on Triger Sync Data Error: " + ex.ToString());
            }
            finally
            {
                App._SyncProcessSemaphore.Release();
            }


            // The callbacks run after release, once the uploads have finished.
            if (loadIndication != null) loadIndication();
            if (action != null) action();
        }

        /// <summary>
        /// SplitListHelper is given RECORDS_TO_SYNC (50). Chunks are pushed one after another, and
        /// a rejected chunk stays unsynchronized while the next one is still tried. An exception
        /// from saving stops the loop and goes to the caller's catch.
        /// </summary>
        private async Task PushActivities(List<Activity> activites)
        {
            var chunks = SplitListHelper.SplitList(activites, AppConstants.RECORDS_TO_SYNC);

            foreach (List<Activity> activitiesChunk in chunks)
            {
                if (await Push(activitiesChunk))
                {
                    // The flags are set on the same objects that were just sent, and UpdateRange
                    // with one SaveChanges persists the whole chunk together.
                    activitiesChunk.ForEach(a =>
                    {
                        a.Synchronized = true;
                    });

                    _activityRepository.UpdateRange(activitiesChunk);
                    _activityRepository.SaveChanges();
                }
            }
        }
    }
}
