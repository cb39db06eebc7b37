/*
 * Records kiosk badge-in and badge-out events and uploads them to the server. SyncDataKiosk builds
 * an ActivityKiosk from a scan and pushes it at once to the in or out endpoint chosen by its
 * Event. It then stores the row locally, with Synchronized true only when the push succeeded.
 * ForceSyncData later walks the stored rows that are still unsynchronized and, when a connection
 * is reported, pushes each one again and saves the flag on success. Push is the single upload path
 * for both, and every HTTP failure comes back from it as false.
 */
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Shared;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using Plugin.Connectivity;
using RestSharp;
using System;
using System.Linq;
using Xamarin.Forms;

namespace CALTANOR.Services
{
    public class ActivityKioskSyncService
    {
        /// <summary>
        /// Relative paths, appended to the API_ENDPOINT base URL that is read from preferences on
        /// each push.
        /// </summary>
        private const string badgeKioskInReq = "api/badgekiosk/in";
        private const string badgeKioskOutReq = "api/badgekiosk/out";
        private const string badgeListReq = "api/badgekiosk";

        private ActivityKioskRepository _activityKioskRepository;
        private TokenService _tokenService;
        private IGeoLocationHelper _geoLocationHelper;
        private string _deviceId = string.Empty;
        /// <summary>
        /// Static, so the log service is resolved from DependencyService once for all instances,
        /// when the class is first used.
        /// </summary>
        private static ILogService logService = DependencyService.Get<ILogService>();

        public ActivityKioskSyncService(TokenService tokenService, ActivityKioskRepository activityKioskRepository, string deviceId, IGeoLocationHelper geoLocationHelper)
        {
            _activityKioskRepository = activityKioskRepository;
            _tokenService = tokenService;
            _deviceId = deviceId;
            _geoLocationHelper = geoLocationHelper;
        }

        /// <summary>
        /// Sends one event as a form-encoded POST to path and returns true only for a 200 response.
        /// The token is renewed first. The upload goes ahead only when the status is Valid or
        /// ValidKiosk and a last active token exists; otherwise it returns false without logging. A
        /// 401 and other non-200 codes are logged with different messages. Exceptions inside the
        /// request block are logged and become false, but one thrown by RenewToken reaches the
        /// caller.
        /// </summary>
        private bool Push(ActivityKiosk data, string path)
        {
            var tokenResposeStatus = _tokenService.RenewToken(_deviceId);

            if ((tokenResposeStatus == TokenRequestStatus.Valid) || (tokenResposeStatus == TokenRequestStatus.ValidKiosk))
            {

                var tok = _tokenService.GetLastActivateToken();
                if (tok != null)
                {
                    try
                    {
                        // The base URL is read on every call, so a changed endpoint takes effect
                        // at the next push.
                        var ApiEndpoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
                        var client = new RestClient(ApiEndpoint);
                        var request = new RestRequest(path, Method.POST);
                        request.AddHeader("Authorization", $"Bearer {tok.Hash}");
                        request.AddHeader("Content-type", "application/x-www-form-urlencoded");

                        request.AddParameter("Event", data.Event);
                        // Sends the row's flag as it is at push time, which is false for new
                        // events and for the rows ForceSyncData retries.
                        request.AddParameter("Synchronized", data.Synchronized);
                        // Twelve-hour clock with AM/PM, so 14:05:09 goes out as 02:05:09 PM; the
                        // separators and the AM/PM designator follow the current culture.
                        request.AddParameter("Time", data.Time.ToString("MM/dd/yyyy hh:mm:ss tt"));
                        request.AddParameter("Longitude", data.Longitude);
                        request.AddParameter("Latitude", data.Latitude);

                        // New Kiosk Variables
                        request.AddParameter("kioskid", data.KioskId);
                        request.AddParameter("ProfileManageId", data.ProfileManageId);
                        request.AddParameter("OrganizationId", data.OrganizationId);

                        var response = client.Execute(request);

                        // A null response counts as failure, without a log entry.
                        if (response != null)
                        {
                            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                logService.SaveLog(App.defaulDbPath, "[01][ActivityKioskSyncService][PUSH] ERROR: Unauthorized");
                                return false;
                            }

                            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                logService.SaveLog(App.defaulDbPath, "[20][ActivityKioskSyncService] PUSH - " + response.ErrorMessage + " ");
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                        return true;

                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[05][ActivityKioskSyncService][PUSH] ERROR GetLastActivateToken:" + ex.Message);
                        return false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// x is stored as Latitude and y as Longitude. Event.In goes to the in endpoint, and every
        /// other value goes to the out endpoint.
        /// </summary>
        public void SyncDataKiosk(Event bagevent, DateTime now, double x, double y, string kioskId, string ProfileManageId)
        {

            // A fresh Guid gives each scan its own row id, so repeated scans with identical values
            // are stored separately.
            ActivityKiosk ActivityKioskRegister = new ActivityKiosk
            {
                Id = Guid.NewGuid().ToString(),
                Event = bagevent,
                KioskId = kioskId,
                Latitude = x,
                Longitude = y,
                ProfileManageId = ProfileManageId,
                Time = now
            };

            // An exception from Push or Insert lands in the catch below; if it comes before
            // Insert, the event is logged but not stored.
            try
            {
                var result = false;

                if (ActivityKioskRegister.Event == Event.In)
                {
                    result = Push(ActivityKioskRegister, badgeKioskInReq);
                }
                else
                {
                    result = Push(ActivityKioskRegister, badgeKioskOutReq);
                }

                // The row is written either way; one the server did not accept stays unsynced, so
                // ForceSyncData resends it.
                if (result == true)
                {
                    ActivityKioskRegister.Synchronized = true;
                }
                _activityKioskRepository.Insert(ActivityKioskRegister);
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[02][ActivityKioskSyncService][SyncDataKiosk] There is an error on kiosk Error: " + ex.ToString());
            }
        }


        /// <summary>
        /// Nothing happens when there are no unsynchronized rows or when CrossConnectivity reports
        /// no connection. Each row is pushed inside its own try, so one failure is logged and the
        /// loop moves on. Rows that fail stay false and are tried again by the next call.
        /// </summary>
        public void ForceSyncData()
        {
            try
            {
                // Where is deferred, so Count and the foreach below each evaluate the filter.
                var ActivitiesKioskToSync = _activityKioskRepository.GetAll().Where(x => x.Synchronized == false);

                if (ActivitiesKioskToSync.Count() > 0)
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        foreach (var item in ActivitiesKioskToSync)
                        {
                            try
                            {
                                var result = false;

                                if (item.Event == Event.In)
                                {
                                    result = Push(item, badgeKioskInReq);
                                }
                                else
                                {
                                    result = Push(item, badgeKioskOutReq);
                                }

                                if (result == true)
                                {
                                    item.Synchronized = true;
                                    // Update and SaveChanges run for each row, so every accepted
                                    // event is persisted on its own, even if a later one fails.
                                    _activityKioskRepository.Update(item);
                                    _activityKioskRepository.SaveChanges();
                                }

                            }
                            catch (Exception ex)
                            {
                                logService.SaveLog(App.defaulDbPath, "[03][ActivityKioskSyncService][ForceSyncData] There is an Sync error on kiosk Error: " + ex.ToString());
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[04][ForceSyncData] There is an error on kiosk Error: " + ex.ToString());
            }
        }
    }
}
