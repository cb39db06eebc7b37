/*
 * Wraps a PIN management REST API whose base address is read from the "API_PM" preference on every
 * call. One method looks up a server by PIN and returns a string. Another looks up a kiosk device
 * and returns DevicePinData. A third posts a device's kiosk and PIN assignment. Both lookups turn
 * any exception, or a reply carrying an errorMessage, into a log entry and an empty result rather
 * than throwing.
 */
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CALTANOR.Shared;

namespace CALTANOR.Services
{
    public class PinManagementService : IPinManagementService
    {

        private const string clientServiceUrl = "api/PinManagement/";
        private const string clientGetByDevice = "api/PinManagement/getByDevice/";
        private const string clientSaveDevice = "api/PinManagement/saveDevice";
        /// <summary>
        /// Resolved from the Xamarin DependencyService when the instance is created, and used by
        /// both lookups to write failures to the database at App.defaulDbPath.
        /// </summary>
        private ILogService logService = DependencyService.Get<ILogService>();
        public PinManagementService()
        {
        }

        public async Task<string> GetServiceByPinCode(string pin)
        {

            try
            {
                // Falls back to an empty string when the preference is unset, and because it is
                // read on each call, a changed value takes effect on the next request.
                var _serviceBaseUrlPM = await PreferencesHelper<string>.GetAsync("API_PM", string.Empty);
                var client = new RestClient(_serviceBaseUrlPM);
                IRestRequest request =
                        new RestRequest(clientServiceUrl + pin, Method.GET);
                request.AddHeader("header", "value");
                IRestResponse response = client.Execute(request);
                dynamic obj = RestSharp.SimpleJson.DeserializeObject<object>(response.Content);

                // Success means the reply has no errorMessage value, and in that case the server
                // string is taken from data.server.
                if (obj["errorMessage"] == null)
                {
                    return (string)obj["data"]["server"];
                }
                else
                {
                    logService.SaveLog(App.defaulDbPath, "[80][PinManagement] JSON ERROR");
                    // An empty string is the failure signal for both error replies and exceptions.
                    return "";
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[81][PinManagement] network error" + ex.Message);

                return "";
            }
        }

        public DevicePinData GetServiceByKioskDevice (string DeviceId)
        {
            try
            {
                
                // Waits on the preference task with .Result because this method is synchronous.
                var _serviceBaseUrlPM = PreferencesHelper<string>.GetAsync("API_PM", string.Empty).Result;
                var client = new RestClient(_serviceBaseUrlPM);
                IRestRequest request =
                        new RestRequest(clientGetByDevice + DeviceId, Method.GET);
                request.AddHeader("header", "value");
               
                IRestResponse response = client.Execute(request);




                dynamic obj = RestSharp.SimpleJson.DeserializeObject<object>(response.Content);

                if (obj["errorMessage"] == null)
                {
                    DevicePinData retVal = new DevicePinData();
                    // JSON keys are camelCase and each is copied into the matching property.
                    retVal.DeviceId = (string)obj["data"]["deviceId"];
                    retVal.ServerUrl = (string)obj["data"]["serverUrl"];
                    retVal.PinCode = (string)obj["data"]["pinCode"];
                    retVal.KioskId = (string)obj["data"]["kioskId"];
                    return retVal;
                }
                else
                {
                    logService.SaveLog(App.defaulDbPath, "[81][PinManagement] JSON ERROR - get data ");
                    // Failures return a freshly constructed DevicePinData rather than null, so
                    // callers must inspect its fields to detect failure.
                    return new DevicePinData();
                }
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, "[82][PinManagement] network error" + ex.Message);

                return new DevicePinData();
            }
        }
        /// <summary>
        /// Sends the device, kiosk and PIN fields as a JSON POST body. Unlike the two lookups, this
        /// method has no try/catch.
        /// </summary>
        public void SaveKioskDevice(DevicePinData devicePinData)
        {

            var _serviceBaseUrlPM = PreferencesHelper<string>.GetAsync("API_PM", string.Empty).Result;
            var client = new RestClient(_serviceBaseUrlPM);
            IRestRequest request = new RestRequest(clientSaveDevice, Method.POST);

            // The anonymous object's property names become the JSON keys as written.
            request.AddJsonBody(new
            {
                DeviceId = devicePinData.DeviceId,
                KioskId = devicePinData.KioskId,
                PinCode = devicePinData.PinCode
            });
            var responseJson = client.Execute(request);
        }
    }
}
