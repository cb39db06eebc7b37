/*
 * Wraps the pairing and token endpoints of a REST API. Each call reads the base URL from the
 * stored API_ENDPOINT preference, builds a RestSharp GET request with route placeholders filled
 * in, runs it synchronously and deserializes the body into AppRestResponse. Results come back two
 * ways: a Token whose Hash is the response Data as text, or empty when there is none, and a ref
 * statusMessage set to "Success." or to the server's error messages joined by semicolons. When
 * pairing by pin code succeeds, the method then calls GetTokenByDeviceId to fetch the token, so
 * pairing always comes before fetching.
 */
using System;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using RestSharp;
using Xamarin.Forms;
using CALTANOR.Shared;
using CALTANOR.Shared.Views;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using NLog;

namespace CALTANOR.Services
{
    public class RestService : CALTANOR.Interfaces.IRestService
    {
        /// <summary>
        /// Route templates: each {name} placeholder is filled by AddUrlSegment under the same name,
        /// so renaming one side without the other leaves the placeholder unfilled.
        /// </summary>
        const string clientURLPinCode = "api/token/pair/{token}/{deviceid}/{email}";
        const string clientURLKioskPinCode = "api/kiosk/token/pair/{token}/{deviceid}";
        const string clientKioskURLDeviceId = "api/kiosk/token/{deviceid}";
        const string clientURLDeviceId = "api/token/{deviceid}";
        const string clientApiStatus = "api/status";
        readonly ILogService logService = DependencyService.Get<ILogService>();
        /// <summary>
        /// Given in milliseconds, as RestSharp's Timeout expects, so this is 10 seconds; only
        /// VerifyServer applies it.
        /// </summary>
        const int serverTimeout = 10000;

        public Token GetTokenByPinCode(Pin pin, string deviceId, ref string statusMessage, string email)
        {
            // Blocks on the async preference read with .Result so the method can stay synchronous.
            var apiPath = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            var client = new RestClient(apiPath);
            var request = new RestRequest(clientURLPinCode, Method.GET);

            request.AddUrlSegment("token", pin.PinCode);
            request.AddUrlSegment("deviceid", deviceId);
            request.AddUrlSegment("email", email);
            request.AddHeader("header", "value");
            // This call sits outside the try below, so that block guards only the parsing and the
            // handling of the result.
            IRestResponse restResponse = client.Execute(request);

            AppRestResponse response = new AppRestResponse();

            try { 
                response = SimpleJson.DeserializeObject<AppRestResponse>(restResponse.Content);

                // Pairing was accepted, but the token itself comes from the device-id endpoint,
                // which overwrites statusMessage with "Success." or with its own errors.
                if (response.Success)
                {
                    // Left empty until the token fetch reports its own success or errors.
                    statusMessage = string.Empty;
                    var tokenResult = GetTokenByDeviceId(deviceId, ref statusMessage);

                    return tokenResult;
                }
                else
                {
                    // Each server error is appended with a trailing ';'. For example, errors "A"
                    // and "B" give "A;B;", which is trimmed below to "A;B".
                    foreach (var error in response.ErrorMessages.ToList())
                    {
                        statusMessage += error.Message + ";";
                        logService.SaveLog(App.defaulDbPath, $"[91][RestService][GetTokenByPinCode] messages: " + statusMessage);
                    }

                    statusMessage = statusMessage.TrimEnd(';');
                    return new Token { Hash = string.Empty };
                }

            }catch(Exception err)
            {
                // Parse failures are only logged and statusMessage is not set here, so the caller
                // gets an empty Hash.
                logService.SaveLog(App.defaulDbPath, $"[90][RestService][GetTokenByPinCode] JSON ERROR - {err.Message}" );
            }

            return new Token { Hash = string.Empty };
        }

        public Token GetKioskTokenByPinCode(Pin pin, string deviceId, ref string statusMessage)
        {
            var apiPath = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            var client = new RestClient(apiPath);
            var request = new RestRequest(clientURLKioskPinCode, Method.GET);

            request.AddUrlSegment("token", pin.PinCode);
            request.AddUrlSegment("deviceid", deviceId);
            request.AddHeader("header", "value");
            AppRestResponse response = new AppRestResponse();
            Token  kioskTokenResult = new Token();
            try
            {

                // Unlike the regular pairing path, the request runs inside the try. Any exception
                // also replaces the app's main page with a network error page.
                IRestResponse restResponse = client.Execute(request);
                response = SimpleJson.DeserializeObject<AppRestResponse>(restResponse.Content);
            }
            catch (Exception err)
            {
                statusMessage += err.Message;
                logService.SaveLog(App.defaulDbPath, $"[92][RestService][GetKioskTokenByPinCode] JSON ERROR {statusMessage}");
                Application.Current.MainPage = new NavigationPage(new KioskNetworkErroPage("ERROR: Network not connect"));
            }
            finally
            {
                // The finally block runs on both paths. After a caught exception it inspects
                // whatever response holds, which is the default-constructed one if deserialization
                // never assigned it.
                if (response.Success)
                {
                    statusMessage = "Success.";
                }
                else
                {
                    foreach (var error in response.ErrorMessages.ToList())
                    {
                        statusMessage += error.Message + ";";
                        logService.SaveLog(App.defaulDbPath, error.Message);
                    }

                   
                }
            }
            // On failure, statusMessage keeps its trailing ';'. On success, it is reset and the
            // token is fetched from the general device-id endpoint, whose result decides the final
            // message.
            if (!response.Success)
            {
                return new Token { Hash = string.Empty };
            } else
            {
                statusMessage = string.Empty;
                kioskTokenResult = GetTokenByDeviceId(deviceId, ref statusMessage);
                return kioskTokenResult;    
            }
        }

        public Token GetTokenByDeviceId(string deviceId, ref string statusMessage)
        {
            var apiPath = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            var client = new RestClient(apiPath);
            var request = new RestRequest(clientURLDeviceId, Method.GET);

            request.AddUrlSegment("deviceid", deviceId);
            request.AddHeader("header", "value");

            IRestResponse restResponse = client.Execute(request);
            
            AppRestResponse response = new AppRestResponse();
            // A body that cannot be parsed is logged, and the method carries on with the
            // default-constructed response.
            try { response = SimpleJson.DeserializeObject<AppRestResponse>(restResponse.Content); } catch (Exception err) { logService.SaveLog(App.defaulDbPath, $"[93][RestService][GetTokenByDeviceId] JSON ERROR - {err.Message}"); }

            // Success and Data are judged separately. A failed response that carries Data still
            // yields a Token built from it, and a successful one without Data yields an empty
            // Hash.
            if (response.Success)
            {
                statusMessage = "Success.";
            }
            else
            {
                foreach (var error in response.ErrorMessages.ToList())
                {
                    statusMessage += error.Message + ";";
                    logService.SaveLog(App.defaulDbPath, error.Message);
                }
            }

            if (response.Data == null)
                return new Token { Hash = "" };

            // The Hash is whatever Data's ToString returns.
            Token tokenResult = new Token { Hash = response.Data.ToString() };

            return tokenResult;
        }
        public Token GetKioskTokenByDeviceId(string deviceId, ref string statusMessage)
        {
            var apiPath = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            var client = new RestClient(apiPath);
            var request = new RestRequest(clientKioskURLDeviceId, Method.GET);

            request.AddUrlSegment("deviceid", deviceId);
            request.AddHeader("header", "value");
            AppRestResponse response = new AppRestResponse();
            Token kioskrtokenResult = new Token();

            try
            {

                IRestResponse restResponse = client.Execute(request);
                response = SimpleJson.DeserializeObject<AppRestResponse>(restResponse.Content);
            }
            catch (Exception err)
            {
                statusMessage += err.Message;
                logService.SaveLog(App.defaulDbPath, $"[94][RestService][GetKioskTokenByDeviceId] JSON ERROR {statusMessage}");
                // As in kiosk pairing, a failed request also swaps the main page for the network
                // error page before the finally block builds statusMessage.
                Application.Current.MainPage = new NavigationPage(new KioskNetworkErroPage("ERROR: Network not connect"));
            }
            finally
            {
                if (response.Success)
                {
                    statusMessage = "Success.";
                }
                else
                {
                    foreach (var error in response.ErrorMessages.ToList())
                    {
                        statusMessage += error.Message + ";";
                        logService.SaveLog(App.defaulDbPath, error.Message);
                    }
                }
            }
            // As in GetTokenByDeviceId, the returned Token depends only on Data, not on Success.
            if (response.Data == null)
                return new Token { Hash = "" };

             kioskrtokenResult = new Token { Hash = response.Data.ToString() };

            return kioskrtokenResult;
        }

        /// <summary>
        /// Health check against api/status. It returns true only when the body parses and reports
        /// Success. Any exception thrown while running or parsing the request gives false.
        /// </summary>
        public bool VerifyServer()
        {
            var apiPath = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result;
            var client = new RestClient(apiPath);
            var request = new RestRequest(clientApiStatus, Method.GET);

            bool verifyResult = false;
            request.AddHeader("header", "value");

            try
            {
                //add timeout for the check
                client.Timeout = serverTimeout;

                IRestResponse restResponse = client.Execute(request);
                AppRestResponse response = SimpleJson.DeserializeObject<AppRestResponse>(restResponse.Content);

                if (response.Success)
                {
                    verifyResult = true;
                }
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[95][RestService][VerifyServer] JSON ERROR - {err.Message}");
                verifyResult = false;
            }

            return verifyResult;
        }
    }
}
