/*
 * Wraps a kiosk's REST calls to a worker API: registering workers, looking them up by RFID tag or
 * profile id, pulling sync batches and deletion lists, and reading companies, location, settings,
 * agreement text and worker status, plus uploading logs. Most methods renew the token through
 * TokenService, read the base URL from the "API_ENDPOINT" preference, send a RestSharp request
 * with a Bearer header and deserialize the JSON body into a response wrapper. Failures are mostly
 * logged through logService and turned into null, empty or default results, but CreateWorker
 * throws. CreateKioskWorker chains CreateWorker and GetKiokWorkerCompanys, then stores a local
 * UserKiosk record.
 */
using CALTANOR.Data.SQLite;
using FentaZa.Core.Utilities;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces.Services;
using CALTANOR.Shared;
using CALTANOR.Entities.Enums;
using FentaZa.Core.Interfaces.Services;
using CALTANOR.Interfaces;
using Xamarin.Forms;
using RestSharp.Serialization.Json;

namespace CALTANOR.Services
{
    public class KioskWorkerService : IKioskWorker
    {
        private const string clientKioskWorkerCreate = "api/WorkerKiosk/Create";
        /// <summary>
        /// Text in braces is a placeholder that the calling method fills with AddUrlSegment, so
        /// each segment name must match its placeholder exactly, such as "rfid" and "facilityCode"
        /// in Get(RfidStep).
        /// </summary>
        private const string clientKioskGet = "api/WorkerKiosk/{rfid}/{facilityCode}";
        private const string clientKioskGetByProfile = "api/WorkerKiosk/{profileManageId}";
        private const string saveLogUrl = "api/WorkerKiosk/saveLog";

        private const string urlGetConfigKiosk = "api/WorkerKiosk/GetConfigKiosk/{deviceId}";
        private const string urlGetKioskLocation = "api/WorkerKiosk/GetKioskLocation";


        private const string urlGetKiosdData = "api/WorkerKiosk/GetKioskData";
        private const string urlGetKiosdCompany = "api/WorkerKiosk/GetKioskCompany";
        /// <summary>
        /// GetSyncProfile fills both placeholders, so a lastSyncId of 42 yields a path ending in
        /// SyncProfiles/{kioskId}/42 with the kiosk id substituted.
        /// </summary>
        private const string urlGetSyncWorkers = "api/WorkerKiosk/SyncProfiles/{kioskId}/{lastSyncId}";
        private const string urlGetWorkersToDelete = "api/WorkerKiosk/DeletedWorkers";
        private const string urlGetKiosdWorkerCompanys = "api/WorkerKiosk/GetKioskWorkersCompanys/{profileId}";
        private const string urlGetKioskAgreementText = "api/WorkerKiosk/GetAgreementText/{Id}";
        private const string urlVerifyWorkerStatus = "api/WorkerKiosk/VerifyStatus/{workerId}";

        /// <summary>
        /// Resolved from the Xamarin DependencyService when the instance is built; the error paths
        /// below write through it to the database at App.defaulDbPath.
        /// </summary>
        private ILogService logService = DependencyService.Get<ILogService>();

        /// <summary>
        /// Device id passed to RenewToken by each method except GetKioskData, which renews with its
        /// own deviceid argument.
        /// </summary>
        private string _deviceId = string.Empty;

        ActivityKioskRepository _activityKioskRepository;
        TokenService _tokenService;
        IGeoLocationHelper _geoLocationHelper;

        /// <summary>
        /// Static, so one logger is resolved for the type and shared by all instances.
        /// </summary>
        private static ILogger logger = DependencyService.Get<ILogManager>().GetLogger();

        /// <summary>
        /// Only stores the dependencies; no token or network work happens until a method is called.
        /// </summary>
        public KioskWorkerService(TokenService tokenService, ActivityKioskRepository activityKioskRepository, string deviceId, IGeoLocationHelper geoLocationHelper)
        {
            _activityKioskRepository = activityKioskRepository;
            _tokenService = tokenService;
            _deviceId = deviceId;
            _geoLocationHelper = geoLocationHelper;

        }

        /// <summary>
        /// Registers a worker remotely with a form-encoded POST and returns "Success." when the
        /// server reports success; a parse failure or an unsuccessful response throws, so callers
        /// must catch. The renewal status is not checked before the Hash of the last active token
        /// is read.
        /// </summary>
        public string CreateWorker(DeviceUserData deviceUserData)
        {
            _tokenService.RenewToken(_deviceId);
            var token = _tokenService.GetLastActivateToken().Hash;

            // The base URL is read synchronously by blocking on the preference task and defaults
            // to an empty string when unset.
            string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
            var client = new RestClient(signalRUrl);

            var request = new RestRequest(clientKioskWorkerCreate, Method.POST);
            request.AddHeader("Authorization", string.Concat("Bearer ", token));
            request.AddHeader("Content-type", "application/x-www-form-urlencoded");
            request.AddParameter("FirstName", deviceUserData.firstname);
            request.AddParameter("LastName", deviceUserData.lastname);
            // Only the first company is sent, so deviceUserData.companies must hold at least one
            // entry or indexing throws before any request goes out.
            request.AddParameter("OrganizationId", deviceUserData.companies[0].id);
            request.AddParameter("ProfileManageId", deviceUserData.id);
            request.AddParameter("FingerPrintIdentity", deviceUserData.FingerPrintIdentity);
            request.AddParameter("FacilityCode", deviceUserData.facilitycode);
            request.AddParameter("Rfid", deviceUserData.rfid);
            // The agreement is reported as accepted unconditionally; its time and HTML text are
            // read from App.
            request.AddParameter("IsUserAgreed", true);
            request.AddParameter("AgreedDateTime", App.GetKioskAgreementApprovedTime());
            // With no image bytes the field is sent as null; otherwise the bytes travel as Base64
            // text.
            request.AddParameter("WorkerImage", deviceUserData.imageData == null ? null : Convert.ToBase64String(deviceUserData.imageData));
            request.AddParameter("AgreedTextHTML", App.GetKioskAgreementText());


            AppRestResponse appRestResponse = new AppRestResponse();

            // Execute sits outside the try, so only parsing of the body is guarded by the catch
            // below.
            var response = client.Execute(request);
            try
            {
                appRestResponse = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
            }
            catch (Exception ex)
            {
                // A body that is not valid JSON is logged and rethrown as a new Exception that
                // carries only the original message.
                logService.SaveLog(App.defaulDbPath, "[60][KioskWorkerService][CreateWorker] JSON ERROR: CreateWorker " + ex.Message);

                throw new Exception(ex.Message);
            }

            string messageResult = "";
            if (appRestResponse.Success) { messageResult = "Success."; }
            else
            {
                // Each server error is logged on its own and appended with a trailing semicolon,
                // so errors "A" and "B" produce the exception message "A;B;".
                foreach (var error in appRestResponse.ErrorMessages.ToList())
                {
                    messageResult += error.Message + ";";
                    logService.SaveLog(App.defaulDbPath, error.Message);
                }
                throw new Exception(messageResult);
            }

            return messageResult;
        }
        /// <summary>
        /// Fetches kiosk configuration for deviceId, which is posted as a form field while the
        /// token is renewed with the stored _deviceId. Returns null when no token is active or when
        /// sending or parsing throws, and otherwise the Data of the parsed response.
        /// </summary>
        public KioskConfig GetKioskSettings(string deviceId)
        {
            logger.Info($"KioskWorkerService.GetKioskSettings   deviceId={deviceId}");
            _tokenService.RenewToken(_deviceId);
            var token = _tokenService.GetLastActivateToken();
            // Only a missing token is checked here; the status returned by RenewToken is not
            // consulted.
            if (token == null)
            {
                logger.Info($"KioskWorkerService.GetKioskSettings   token == null, return default KioskSettings ");

                // No kiosk config available
                return null;
            }

            var hash = token.Hash;
            string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
            var client = new RestClient(signalRUrl);

            var request = new RestRequest(urlGetConfigKiosk, Method.POST);
            request.AddHeader("Authorization", string.Concat("Bearer ", hash));
            request.AddHeader("Content-type", "application/x-www-form-urlencoded");
            request.AddParameter("deviceId", deviceId.ToString());

            // Declared outside the try so the catch block can still log and inspect whatever body
            // came back.
            IRestResponse response = null;

            try
            {
                response = client.Execute(request);

                // A body that is not valid JSON, such as an HTML page, makes parsing throw and
                // lands in the catch.
                var appKioskRestResponse = RestSharp.SimpleJson.DeserializeObject<AppKioskSettingsRestResponse>(response.Content);
                return appKioskRestResponse.Data;

            }
            catch (Exception ex)
            {
                logger.Info("JSON: " + response?.Content);
                logger.Info($"KioskWorkerService.GetKioskSettings   Exception= {ex.Message}");

                logService.SaveLog(App.defaulDbPath, "[66][KioskWorkerService][GetKioskSettings]  json error :  " + ex.Message);

                // The unparsed body is handed on so that a sign-in page returned in place of JSON
                // can switch the kiosk off.
                CheckResponseMessage(response?.Content);
            }
            return null;
        }

        /// <summary>
        /// Looks for sign-in page text in a raw response body; null or blank bodies are ignored. On
        /// a match the "KioskEnabled" preference is set to false and the event is logged under the
        /// GetKioskSettings tag, that method being its caller here.
        /// </summary>
        private void CheckResponseMessage(string responseMessage)
        {
            if (string.IsNullOrWhiteSpace(responseMessage))
                return;

            // If site is down, returns the following message:
            // Sign in to your account
            // In that case, we need to set the Kiosk flag to false
            if (responseMessage.Contains("Sign in to your account"))
            {
                PreferencesHelper<bool>.SetAsync("KioskEnabled", false);
                var errMsg = "Kiosk is disabled, check on console.";

                logger.Info($"KioskWorkerService.GetKioskSettings - {errMsg}");

                logService.SaveLog(App.defaulDbPath, "[66][KioskWorkerService][GetKioskSettings] " + errMsg);
            }
        }
        /// <summary>
        /// Pulls the worker profiles for a kiosk since lastSyncId. Proceeds only when RenewToken
        /// reports Valid or ValidKiosk and an active token exists; any other status, a missing
        /// token, or an exception while sending or parsing yields null rather than an empty list.
        /// </summary>
        public List<UserKioskResponse> GetSyncProfile(string kioskId, long lastSyncId)
        {
            logger.Info($"KioskWorkerService.GetSyncProfile   kioskId={kioskId}   lastSyncId={lastSyncId}");

            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(urlGetSyncWorkers, Method.GET);
                    request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));

                    request.AddUrlSegment("kioskId", kioskId.ToString());
                    request.AddUrlSegment("lastSyncId", lastSyncId.ToString());

                    try
                    {
                        // Sending and parsing share this try, so a network exception and a JSON
                        // error both end in the same logged null result.
                        var response = client.Execute(request);

                        var appSyncResponse = RestSharp.SimpleJson.DeserializeObject<AppListWorkerResponse>(response.Content);

                        return appSyncResponse.Data;
                    }
                    catch (Exception ex)
                    {
                        logger.Info($"KioskWorkerService.GetSyncProfile  Exception   {ex.Message}");
                        logService.SaveLog(App.defaulDbPath, "[66][KioskWorkerService][GetSyncProfile]  json error :  " + ex.Message);
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the given worker ids and returns the server's list of ids to remove. workers must
        /// not be null, because the loop runs before the try. Returns null on a bad token status, a
        /// missing token, null Data or an exception.
        /// </summary>
        public List<string> GetWorkersToDelete(List<string> workers)
        {
            logger.Info("KioskWorkerService.GetWorkersToDelete  ENTRY");
            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(urlGetWorkersToDelete, Method.POST);
                    request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));
                    request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                    // Each id becomes a repeated "workers" form field, so ["a", "b"] posts
                    // workers=a&workers=b; an empty list posts no ids.
                    foreach (var item in workers)
                    {
                        request.AddParameter("workers", item);
                    }
                    try
                    {
                        var response = client.Execute(request);

                        var apiResponse = RestSharp.SimpleJson.DeserializeObject<InternalRestResponse<WorkersToDelete>>(response.Content);
                        // A successful parse with null Data falls through to the final return
                        // null.
                        if (apiResponse.Data != null)
                        {
                            return apiResponse.Data.workers;
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[66][KioskWorkerService][GetWorkersToDelete]  json error :  " + ex.Message);
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Looks up a worker by RFID tag and facility code. The renewal status is not checked, and
        /// a missing token leaves the hash null, which string.Concat turns into the header "Bearer
        /// " with nothing after it.
        /// </summary>
        public UserInfo Get(RfidStep rfidStep)
        {
            _tokenService.RenewToken(_deviceId);

            var token = _tokenService.GetLastActivateToken()?.Hash;

            string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;

            var client = new RestClient(signalRUrl);

            var request = new RestRequest(clientKioskGet, Method.GET);

            request.AddHeader("Authorization", string.Concat("Bearer ", token));
            request.AddUrlSegment("rfid", rfidStep.TagId.ToString());
            request.AddUrlSegment("facilityCode", rfidStep.FacilityCode.ToString());

            // Execute sits outside the try, so only JSON parsing failures are caught here.
            var response = client.Execute(request);


            var userinfo = new AppUserInfoRestResponse();
            try
            {
                userinfo = RestSharp.SimpleJson.DeserializeObject<AppUserInfoRestResponse>(response.Content);
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[67][KioskWorkerService][Get]  json error :  " + ex.Message);
            }

            // After a parse failure this returns Data from the freshly constructed wrapper instead
            // of throwing.
            return userinfo.Data;
        }

        /// <summary>
        /// Returns each company's id and name. Returns an empty list when Success is false, and null
        /// on token or parse failure.
        /// </summary>
        public List<Company> GetKiokWorkerCompanys(string profileId)
        {
            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(urlGetKiosdWorkerCompanys, Method.GET);
                    request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));
                    request.AddUrlSegment("profileId", profileId);
                    // Execute sits outside the try, so an exception thrown while sending
                    // propagates to the caller instead of producing null; CreateKioskWorker
                    // catches it.
                    var response = client.Execute(request);


                    try
                    {
                        var apiResponse = RestSharp.SimpleJson.DeserializeObject<CompanyRestResponse>(response.Content);
                        var list = new List<Company>();

                        if (apiResponse.Success)
                        {
                            List<Company> comp = apiResponse.Data;

                            foreach (var businessList in comp)
                            {
                                // The id becomes the OrganizationId of the local organization
                                // records built in CreateKioskWorker.
                                list.Add(new Company { id = businessList.id, Name = businessList.Name });
                            }
                        }
                        return list;
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[69][KioskWorkerService][GetKiokWorkerCompanys]  json error :  " + ex.Message);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the kiosk's location. Returns the server's Data when present, and otherwise the
        /// newly constructed defaultLocation, including after a bad token status, a missing token,
        /// or any exception, which is logged.
        /// </summary>
        public CALTANOR.Entities.ValueObjects.locations GetKioskLocation(string deviceid)
        {
            var defaultLocation = new CALTANOR.Entities.ValueObjects.locations();
            try
            {
                _tokenService.RenewToken(_deviceId);
                // RenewToken runs twice in a row; only the status from the second call decides
                // whether the request is made.
                var _tokenStatus = _tokenService.RenewToken(_deviceId);
                if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
                {
                    var token = _tokenService.GetLastActivateToken();
                    if (token != null)
                    {
                        string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                        var client = new RestClient(signalRUrl);

                        var request = new RestRequest(urlGetKioskLocation, Method.POST);
                        request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));
                        request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                        request.AddParameter("token", token);
                        request.AddParameter("deviceId", deviceid);
                        var response = client.Execute(request);

                        var apiResponse = RestSharp.SimpleJson.DeserializeObject<InternalRestResponse<CALTANOR.Entities.ValueObjects.locations>>(response.Content);

                        if (apiResponse.Data != null)
                        {
                            return apiResponse.Data;
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[72][KioskWorkerService][GetKioskLocation]  Invalid response:" + ex.Message);
            }
            return defaultLocation;
        }
        /// <summary>
        /// Posts the device id to the kiosk data endpoint using the TokenService and device id
        /// passed in rather than the instance fields. It returns nothing; its visible effect is
        /// logging server errors, empty responses and parse failures.
        /// </summary>
        public void GetKioskData(TokenService tokenService, string deviceid)
        {
            tokenService.RenewToken(deviceid);
            var token = tokenService.GetLastActivateToken().Hash;
            string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
            var client = new RestClient(signalRUrl);

            var request = new RestRequest(urlGetKiosdData, Method.POST);
            request.AddHeader("Authorization", string.Concat("Bearer ", token));
            request.AddHeader("Content-type", "application/x-www-form-urlencoded");
            request.AddParameter("token", token);
            request.AddParameter("deviceId", deviceid);


            var response = client.Execute(request);

            AppRestResponse apiResponse = new AppRestResponse();

            // A parse failure here is only logged; apiResponse keeps its freshly constructed value
            // and the second block still runs.
            try
            {
                apiResponse = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[73][KioskWorkerService][GetKioskData]  Invalid response:" + ex.Message);
            }


            try
            {
                // Empty content is logged as an invalid response; otherwise, when Success is
                // false, each server error message is logged separately.
                if (!string.IsNullOrEmpty(response.Content))
                {
                    if (apiResponse.Success)
                    {
                        var reponse = RestSharp.SimpleJson.DeserializeObject<InternalRestResponse<string>>(response.Content);
                    }
                    else
                    {
                        foreach (var error in apiResponse.ErrorMessages.ToList())
                        {
                            logService.SaveLog(App.defaulDbPath, error.Message);
                        }
                    }
                }
                else
                {
                    logService.SaveLog(App.defaulDbPath, "[74][KioskWorkerService][GetKioskData] Invalid response");
                }

            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[75][KioskWorkerService][GetKioskData] json error:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks up a worker by profile id. Returns null when the token status is not Valid or
        /// ValidKiosk or no token is active; after a parse failure it returns Data from a freshly
        /// constructed wrapper. Execute is outside the try, so send failures propagate.
        /// </summary>
        public UserInfo Get(string profileId)
        {
            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(clientKioskGetByProfile, Method.GET);

                    request.AddHeader("Authorization", string.Format("Bearer {0}", token));
                    request.AddUrlSegment("profileManageId", profileId);
                    var response = client.Execute(request);

                    var userinfo = new AppUserInfoRestResponse();

                    try
                    {
                        userinfo = RestSharp.SimpleJson.DeserializeObject<AppUserInfoRestResponse>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[76][KioskWorkerService][Get]  JSON ERROR: Get UserInfo - Invalid response" + ex.Message);
                    }

                    return userinfo.Data;
                }
            }
            return null;
        }
        /// <summary>
        /// Uploads log entries as repeated "log" form fields, sending only each entry's Message.
        /// Returns the server's Success flag, or false when the token status or token check fails;
        /// parse failures are logged and yield the Success of a freshly constructed wrapper.
        /// </summary>
        public async Task<bool> SaveLog(List<FentaZa.Core.Entities.Log> log)
        {
            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken()?.Hash;
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(saveLogUrl, Method.POST);

                    request.AddHeader("Authorization", string.Concat("Bearer ", token));
                    request.AddHeader("Content-type", "application/x-www-form-urlencoded");

                    foreach (var item in log)
                    {
                        request.AddParameter("log", item.Message);
                    }

                    var apiResponse = new AppRestResponse();

                    // The only asynchronous send in this class; it sits outside the try, so its
                    // exceptions reach the caller of SaveLog.
                    IRestResponse response = await client.ExecutePostTaskAsync(request);
                    try
                    {
                        apiResponse = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[76][SaveLog][Post]  JSON ERROR:" + ex.Message);
                    }

                    return apiResponse.Success;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text from Data on success, the literal "Error retrieving agreement text"
        /// when Success is false, and an empty string on a bad token status, a missing token or a
        /// parse exception.
        /// </summary>
        public string GetAgreementText()
        {
            var agreementText = "";

            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(urlGetKioskAgreementText, Method.GET);
                    request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));
                    request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                    var response = client.Execute(request);

                    var appRestResponse = new AppRestResponse();

                    try
                    {
                        appRestResponse = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
                        if (appRestResponse.Success == true)
                        {
                            if (!string.IsNullOrEmpty(response.Content))
                            {
                                agreementText = appRestResponse.Data.ToString();
                            }
                            else
                            {
                                logService.SaveLog(App.defaulDbPath, "[78][KioskWorkerService][GetAgreementText] Invalid response");
                            }
                        }
                        else
                        {
                            logService.SaveLog(App.defaulDbPath, "[79][KioskWorkerService][GetAgreementText] Error retrieving agreement text");
                            agreementText = "Error retrieving agreement text";
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[77][KioskWorkerService][GetAgreementText]  JSON ERROR " + ex.Message);
                    }
                }
            }

            return agreementText;
        }

        /// <summary>
        /// Asks the server for the status of the worker whose id comes from App.UserInfo(). Returns
        /// Data as text on success, null when that Data is null, and string.Empty after a bad token
        /// status, a missing token, Success false or an exception.
        /// </summary>
        public string VerifyWorkerStatus()
        {
            var _tokenStatus = _tokenService.RenewToken(_deviceId);
            if (_tokenStatus == TokenRequestStatus.Valid || _tokenStatus == TokenRequestStatus.ValidKiosk)
            {
                var token = _tokenService.GetLastActivateToken();
                if (token != null)
                {
                    string signalRUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", string.Empty).Result;
                    var client = new RestClient(signalRUrl);

                    var request = new RestRequest(urlVerifyWorkerStatus, Method.GET);
                    request.AddHeader("Authorization", string.Concat("Bearer ", token.Hash));
                    request.AddUrlSegment("workerId", App.UserInfo().Id.ToString());

                    try
                    {
                        var response = client.Execute(request);

                        var appRestResponse = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
                        if (appRestResponse.Success == true)
                        {
                            return appRestResponse.Data?.ToString();
                        }
                        else
                        {
                            // Only the first server error is logged; the null-conditional chain
                            // logs the bare prefix when there is none.
                            logService.SaveLog(App.defaulDbPath, "[80][KioskWorkerService][VerifyWorkerStatus]  " + appRestResponse?.ErrorMessages?.FirstOrDefault()?.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.SaveLog(App.defaulDbPath, "[81][KioskWorkerService][VerifyWorkerStatus] Network Error: " + ex.Message);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Registers a worker on the server and then stores a matching local UserKiosk record. A
        /// failure in the remote phase logs and returns before any local work; a failure in the
        /// local phase is logged separately.
        /// </summary>
        public void CreateKioskWorker(DeviceUserData userData)
        {
            logger.Info($"KioskWorkerService.CreateKioskWorker  ENTRY");

            List<Company> workersInfos;

            try
            {
                // This check only guards the log line; the remaining steps still dereference
                // userData, so it must not be null.
                if (userData != null)
                {
                    logger.Info($"KioskWorkerService.CreateKioskWorker  User: {userData.id}  {userData.firstname}  {userData.lastname}");
                }


                // An exception from CreateWorker, or from sending the companies request, lands in
                // the catch, which logs it and returns before anything is saved locally.
                CreateWorker(userData);
                workersInfos = GetKiokWorkerCompanys(userData.id);
            }
            catch (Exception ex)
            {
                logger.Error($"KioskWorkerService.CreateKioskWorker  Error creating user {userData.firstname} {userData.lastname} in Console    {ex.Message}");
                logService.SaveLog(App.defaulDbPath, "[83][KioskWorkerService][CreateKioskWorker] Error creating user " + userData.firstname + " " + userData.lastname + " in Console: " + ex.Message);
                return;
            }

            logger.Info($"KioskWorkerService.CreateKioskWorker  Create user local {userData?.FingerPrintIdentity ?? ""}");

            try
            {
                // The local record starts inactive with a waiting message. new Guid requires
                // userData.id to be GUID text; otherwise the resulting FormatException is caught
                // and logged below.
                UserKiosk userSelected = new UserKiosk
                {
                    FacilityCode = userData.facilitycode,
                    FingerPrintIdentity = userData.FingerPrintIdentity,
                    Id = new Guid(userData.id),
                    Rfid = userData.rfid,
                    FirstName = userData.firstname,
                    LastName = userData.lastname,
                    SyncId = userData.SyncId,
                    Message = "Please wait before tagging-in until your Browz Qualifications are retrieved.",
                    Active = false
                };

                List<FentaZa.Core.Entities.OrganizationWorkerKiosk> workersOrgs = new List<FentaZa.Core.Entities.OrganizationWorkerKiosk>();
                // If GetKiokWorkerCompanys returned null, this loop throws, the catch logs a local
                // failure and no record is saved; an empty list saves the worker with no
                // organizations.
                foreach (var item in workersInfos)
                {
                    workersOrgs.Add(new FentaZa.Core.Entities.OrganizationWorkerKiosk()
                    {
                        OrganizationId = item.id,
                        Name = item.Name
                    });
                }

                userSelected.Organizations = workersOrgs;

                // The organizations are attached first so they are part of the object passed to
                // SaveUserKiosk.
                App.UserKioskRepository().SaveUserKiosk(userSelected);
            }
            catch (Exception ex)
            {
                logger.Error($"KioskWorkerService.CreateKioskWorker  Error creating user {userData.firstname} {userData.lastname} Locally    {ex.Message}");
                logService.SaveLog(App.defaulDbPath, "[84][KioskWorkerService][CreateKioskWorker] Error creating user " + userData.firstname + " " + userData.lastname + " Locally: " + ex.Message);
            }
        }
    }
}
