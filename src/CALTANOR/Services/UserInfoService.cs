/*
 * Calls a REST API on behalf of the signed-in user and keeps local state in step with the replies.
 * Each public method renews the token for a device, reads the API base URL from preferences, sends
 * a request with a bearer token and parses the JSON reply. Results go to the setting repository
 * (user name, profile, location flag), to the crew repositories (crew member and day crew rows
 * synced with the profile's crew list), or back to the caller (agreement text, worker locations).
 * The first four methods act only when renewal returns Valid or ValidKiosk and a last-activated
 * token exists, while the save-agreement and worker-location methods skip that check. Failures are
 * logged through the log service and, on some paths, rethrown.
 */
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces.Repositories;
using CALTANOR.Shared;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALTANOR.Services
{

    public class UserInfoService
    {
        /// <summary>
        /// Relative paths that RestSharp appends to the base URL read from the API_ENDPOINT
        /// preference.
        /// </summary>
        private const string UserNameReq = "api/users/username";
        private const string UserInfoReq = "api/users/profile";
        private const string UserLocationServiceManadatoryCheck = "api/Users/geoAccess";
        /// <summary>
        /// The {organizationId} segment is filled by AddUrlSegment in GetVacsAgreementText.
        /// </summary>
        private const string GetVacsAgreementTextUrl = "api/Users/GetVacsAgreementText/{organizationId}";
        private const string clientSaveAgreedmentText = "api/Users/SaveAgreedmentText";
        private const string UserLocations = "api/Users/GetWorkerLocations";
        private SettingRepository settingRepository;
        /// <summary>
        /// Resolved through the Xamarin DependencyService when the instance is created; every
        /// logged entry is written to App.defaulDbPath.
        /// </summary>
        private ILogService logService = DependencyService.Get<ILogService>();

        /// <summary>
        /// The repository receives the "UserName", "UserInfo" and "LocationServiceMandatory"
        /// settings written by the methods below.
        /// </summary>
        public UserInfoService(SettingRepository settingRepository)
        {
            this.settingRepository = settingRepository;
        }

        /// <summary>
        /// Fetches the name of the user and stores it in the settings.
        /// </summary>
        public async Task GetUserName(TokenService tokenService, string deviceid)
        {
            // Any renewal status other than Valid or ValidKiosk makes the method return without
            // contacting the server or changing settings.
            TokenRequestStatus tokenRequestStatus = tokenService.RenewToken(deviceid);
            if (tokenRequestStatus == TokenRequestStatus.Valid || tokenRequestStatus == TokenRequestStatus.ValidKiosk)
            {
                Token tokenInfo = tokenService.GetLastActivateToken();

                if (tokenInfo != null)
                {
                    // Only the preference lookup is awaited; the HTTP call below is still made
                    // synchronously with Execute.
                    string endPoint = await PreferencesHelper<string>.GetAsync("API_ENDPOINT", "");

                    string apiUrl = endPoint;
                    var client2 = new RestClient(apiUrl);

                    var request2 = new RestRequest(UserNameReq);
                    request2.AddHeader("Authorization", "Bearer " + tokenInfo.Hash);
                    var response2 = client2.Execute(request2);

                    // An empty body is logged and thrown as an exception, whereas a body that
                    // fails to parse is only logged and the stored UserName stays as it was.
                    if (!string.IsNullOrEmpty(response2.Content))
                    {
                        try
                        {
                            InternalRestResponse<string> jason = RestSharp.SimpleJson.DeserializeObject<InternalRestResponse<string>>(response2.Content);

                            // The response wrapper's Data is the user name string, stored as is
                            // under "UserName".
                            settingRepository.Set("UserName", jason.Data);
                        }
                        catch (Exception ex)
                        {
                            logService.SaveLog(App.defaulDbPath, "[USERINFOSERVICE] JSON ERROR- Invalid response" + ex.Message);
                        }
                    }
                    else
                    {
                        logService.SaveLog(App.defaulDbPath, "[USERINFOSERVICE]  Invalid response");
                        throw new Exception("Invalid response");
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the profile, makes the local crew tables match its CrewWorkers list, then stores
        /// the profile without that list under "UserInfo". Stale rows are removed first, then every
        /// listed worker is saved, then day crew rows are created or reassigned, so each listed
        /// worker ends with a crew member row and a day crew row tied to this user's Id.
        /// </summary>
        public void GetUserData(TokenService tokenService, ICrewMemberRepository crewMemberRepository, IDayCrewRepository dayCrewRepository, string deviceid)
        {
            TokenRequestStatus tokenRequestStatus = tokenService.RenewToken(deviceid);
            if (tokenRequestStatus == TokenRequestStatus.Valid
                || tokenRequestStatus == TokenRequestStatus.ValidKiosk)
            {
                Token tokenInfo = tokenService.GetLastActivateToken();

                if (tokenInfo != null)
                {

                    // Result blocks the calling thread until the preference has been read.
                    string endPoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;

                    string apiUrl = endPoint;
                    var client = new RestClient(apiUrl);

                    var request = new RestRequest(UserInfoReq);
                    request.AddHeader("Authorization", "Bearer " + tokenInfo.Hash);
                    var response = client.Execute(request);
                    var res = new AppUserInfoRestResponse();

                    try
                    {
                        res = RestSharp.SimpleJson.DeserializeObject<AppUserInfoRestResponse>(response.Content, RestSharp.SimpleJson.PocoJsonSerializerStrategy);
                    }
                    catch (Exception e)
                    {
                        logService.SaveLog(App.defaulDbPath, "[USERINFOSERVICE]  JSON ERROR- " + e.Message);
                    }

                    // Without profile data, as after a failed parse, the stored crew is left as it is.
                    if (res?.Data == null)
                        return;

                    //Delete registres that don't exist on the json crewWorkers list
                    foreach (DayCrew dayCrew in dayCrewRepository.GetAll())
                    {
                        // A day crew row survives only if its CrewMemberId matches an Id in the
                        // new list; for example, stored members 1, 2 and 3 against a list of 2 and
                        // 3 removes the row for 1.
                        if (!res.Data.CrewWorkers.Any(x => x.Id.Equals(dayCrew.CrewMemberId)))
                        {
                            dayCrewRepository.RemoveDayCrew(dayCrew);
                        }
                    }

                    //Delete registres that don't exist on the json crewWorkers list
                    foreach (CrewMember crewMember in crewMemberRepository.GetAll())
                    {
                        // Same matching as above, on the crew member table's own Id.
                        if (!res.Data.CrewWorkers.Any(x => x.Id.Equals(crewMember.Id)))
                        {
                            crewMemberRepository.RemoveCrewMember(crewMember);
                        }
                    }

                    //Insert register in table CrewMember for each element of the json
                    foreach (UserInfo crewMember in res.Data.CrewWorkers)
                    {
                        // Every listed worker is saved with the current user's Id as foreman and
                        // CreatedOn set to now; whether this inserts or replaces an existing row
                        // is up to SaveCrewMember.
                        CrewMember newCrewMemberToDB = new CrewMember()
                        {
                            Id = crewMember.Id,
                            Name = crewMember.Name,
                            VendorForemanId = res.Data.Id,
                            CreatedOn = DateTime.Now,
                        };

                        crewMemberRepository.SaveCrewMember(newCrewMemberToDB);
                    }

                    //The registration for the DayCrew table will be created if does not exist or updated if exists
                    foreach (UserInfo crewMember in res.Data.CrewWorkers)
                    {
                        // All day crew rows are reloaded on each pass, so rows saved in earlier
                        // passes are seen here.
                        DayCrew findRegister = dayCrewRepository.GetAll().Where(x => x.CrewMemberId.Equals(crewMember.Id)).FirstOrDefault();

                        if (findRegister == null)
                        {
                            // A missing row is created through a new DayCrewRepository opened on
                            // App.defaulDbPath, starting unselected with the placeholder details
                            // text.
                            DayCrewRepository daycrewrepository = new DayCrewRepository(App.defaulDbPath);
                            daycrewrepository.SaveDayCrew(new DayCrew()
                            {
                                VendorForemanId = res.Data.Id,
                                CrewMemberId = crewMember.Id,
                                IsCrewMemberSelected = false,
                                Details = "No activities yet",
                                CreatedOn = DateTime.Now,
                                LastUpdate = DateTime.Now
                            });
                        }
                        else
                        {
                            // An existing row is reset only when it belongs to another foreman; a
                            // row already under this user keeps its selection, details and dates.
                            if (!findRegister.VendorForemanId.Equals(res.Data.Id))
                            {
                                findRegister.VendorForemanId = res.Data.Id;
                                findRegister.CrewMemberId = crewMember.Id;
                                findRegister.IsCrewMemberSelected = false;
                                findRegister.Details = "No activities yet";
                                findRegister.CreatedOn = DateTime.Now;
                                findRegister.LastUpdate = DateTime.Now;
                                dayCrewRepository.SaveDayCrew(findRegister);
                            }
                        }
                    }

                    //Save UserInfo in settingsRepository
                    res.Data.CrewWorkers = null;
                    // The crew list was cleared just above, so the stored JSON holds only the
                    // user's own profile fields while the crew lives in the tables.
                    settingRepository.Set("UserInfo", RestSharp.SimpleJson.SerializeObject(res.Data));
                }
            }
        }

        /// <summary>
        /// The request is sent with ExecuteAsync and the method returns before any reply; the
        /// callback later stores the server's value as a string under "LocationServiceMandatory",
        /// so callers cannot tell when the setting has been written.
        /// </summary>
        public void CheckLocationServiceMandatory(TokenService tokenService, string deviceid)
        {
            TokenRequestStatus tokenRequestStatus = tokenService.RenewToken(deviceid);
            if (tokenRequestStatus == TokenRequestStatus.Valid || tokenRequestStatus == TokenRequestStatus.ValidKiosk)
            {
                Token tokenInfo = tokenService.GetLastActivateToken();

                if (tokenInfo != null)
                {
                    string endPoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;

                    string apiUrl = endPoint;
                    var client = new RestClient(apiUrl);

                    var request = new RestRequest(UserLocationServiceManadatoryCheck);
                    request.AddHeader("Authorization", "Bearer " + tokenInfo.Hash);
                    // Runs when the reply arrives; an empty body is only logged and the previous
                    // setting is kept.
                    client.ExecuteAsync<RestRequest>(request, response => 
                    {
                        if (!string.IsNullOrEmpty(response.Content))
                        {   
                            var res = new AppLocationServiceInfoRestResponse();
                            try
                            {
                                res = RestSharp.SimpleJson.DeserializeObject<AppLocationServiceInfoRestResponse>(response.Content, RestSharp.SimpleJson.PocoJsonSerializerStrategy);
                            }
                            catch (Exception e)
                            {
                                logService.SaveLog(App.defaulDbPath, "[USERINFOSERVICE] JSON ERROR - CheckLocationServiceMandatory " + e.Message);
                            }
                            // The setting changes only when the parsed reply carries Data;
                            // otherwise the earlier value stays in place.
                            if (res.Data != null)
                            {
                                settingRepository.Set("LocationServiceMandatory", res.Data.value.ToString());
                            }
                        }
                        else
                        {
                            logService.SaveLog(App.defaulDbPath, "[USERINFOSERVICE] - Invalid response");
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Returns the agreement text for an organization. The result is empty when renewal fails
        /// or no token exists, and is the literal "Error retrieving agreement text" when the server
        /// reports no success.
        /// </summary>
        public string GetVacsAgreementText(int organizationId, TokenService _tokenService, string _deviceId)
        {         
            string agreedText = "";

            //Getting TOKEN
            TokenRequestStatus tokenRequestStatus = _tokenService.RenewToken(_deviceId);
            if (tokenRequestStatus == TokenRequestStatus.Valid || tokenRequestStatus == TokenRequestStatus.ValidKiosk)
            {
                string _token = _tokenService.GetLastActivateToken()?.Hash;
                if (_token != null)
                {
                    string endPoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
                    string apiUrl = endPoint;
                    var client = new RestClient(apiUrl);
                    
                    var request = new RestRequest(GetVacsAgreementTextUrl);
                    request.AddHeader("Authorization", "Bearer " + _token);
                    // Declared as form-encoded although the request carries no body, only the URL
                    // segment.
                    request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                    // Fills the path segment; organization 42 gives
                    // api/Users/GetVacsAgreementText/42.
                    request.AddUrlSegment("organizationId", organizationId.ToString());

                    var response = client.Execute(request);
                    var res = new AppRestResponse();
                    try
                    {
                        res = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
                    }
                    catch (Exception e)
                    {
                        logService.SaveLog(App.defaulDbPath, "[191][UserInfoservice][GetVacsAgreementText]  JSON ERROR " + e.Message);
                    }

                    string message = "";
                    // Success is checked before the body is tested for emptiness, and Data is
                    // turned into the returned string with Convert.ToString.
                    if (res.Success)
                    {
                        message = "Success.";
                        if (!string.IsNullOrEmpty(response.Content))
                        {

                            agreedText = Convert.ToString(res.Data);
                        }
                        else
                        {
                            logService.SaveLog(App.defaulDbPath, "[78][KioskWorkerService][GetAgreementText] Invalid response");
                        }
                    }
                    else
                    {
                        logService.SaveLog(App.defaulDbPath, "[79][KioskWorkerService][GetAgreementText] Error retrieving agreement text");
                        agreedText = "Error retrieving agreement text";
                    }
                }
            }
            return agreedText;
        }
        /// <summary>
        /// Posts the agreement as form fields: IsUserAgreed true, the current local time and the
        /// agreed HTML text. It returns "Success." or throws with the server's error messages. The
        /// renewal status is not checked here; the last activated token's hash is used whatever the
        /// outcome.
        /// </summary>
        public string SaveAgreedmentText(string AgreedText, TokenService tokenService, string deviceid)
        {
            tokenService.RenewToken(deviceid);
            string _token = tokenService.GetLastActivateToken().Hash;

            string endPoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            string apiUrl = endPoint;
            var client = new RestClient(apiUrl);

            var request = new RestRequest(clientSaveAgreedmentText, Method.POST);
            request.AddHeader("Authorization", "Bearer " + _token);
            request.AddHeader("Content-type", "application/x-www-form-urlencoded");
            request.AddParameter("IsUserAgreed", true);
            // DateTime.Now is local device time, sent in whatever string form RestSharp gives the
            // parameter.
            request.AddParameter("AgreedDateTime", DateTime.Now);
            request.AddParameter("AgreedTextHTML", AgreedText);
            var res = new AppRestResponse();
            var response = client.Execute(request);
            try
            {
                res = RestSharp.SimpleJson.DeserializeObject<AppRestResponse>(response.Content);
            }
            catch (Exception e)
            {
                logService.SaveLog(App.defaulDbPath, "[VACS][SaveAgreedmentText]" + e.Message);
                // A parse failure is logged and rethrown as a new Exception carrying only the
                // original message.
                throw new Exception(e.Message);
            }

            string message = "";
            if (res.Success)
            {
                message = "Success.";
            }
            else
            {
                // Messages are joined with a trailing semicolon each; errors "A" and "B" give
                // "A;B;", and each is also logged on its own.
                foreach (AppRestReponseError error in res.ErrorMessages.ToList())
                {
                    message += error.Message + ";";
                    logService.SaveLog(App.defaulDbPath, error.Message);
                }
                throw new Exception(message);
            }

            return message;
        }

        /// <summary>
        /// Posts with no body to fetch worker locations, using App.DeviceId() for renewal instead
        /// of a passed device id. It returns the parsed list on success and otherwise throws with
        /// the joined error messages, following the same pattern as SaveAgreedmentText.
        /// </summary>
        public List<locations> GetWorkerLocations(TokenService tokenService)
        {
            tokenService.RenewToken(App.DeviceId());
            string _token = tokenService.GetLastActivateToken().Hash;

            string endPoint = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            string apiUrl = endPoint;
            var client = new RestClient(apiUrl);
            var request = new RestRequest(UserLocations, Method.POST);
            request.AddHeader("Authorization", "Bearer " + _token);
            request.AddHeader("Content-type", "application/x-www-form-urlencoded");
            // The initial empty response is replaced by the parse below; if parsing throws, the
            // method leaves through the catch block and never uses it.
            var res = new InternalRestResponse<List<locations>>();
            var response = client.Execute(request);
            try
            {
                res = RestSharp.SimpleJson.DeserializeObject<InternalRestResponse<List<locations>>>(response.Content);
            }
            catch (Exception e)
            {
                logService.SaveLog(App.defaulDbPath, "[VACS][SaveAgreedmentText]" + e.Message);
                throw new Exception(e.Message);
            }

            string message = "";
            if (res.Success)
            {
                message = "Success.";
            }
            else
            {
                // Same joining as above: each server error is logged and appended with a trailing
                // semicolon before the exception is thrown.
                foreach (AppRestReponseError error in res.ErrorMessages.ToList())
                {
                    message += error.Message + ";";
                    logService.SaveLog(App.defaulDbPath, error.Message);
                }
                throw new Exception(message);
            }

            // Data is returned exactly as deserialized, with no copy or filtering.
            return res.Data;
        }


    }
}
