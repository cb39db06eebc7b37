/*
 * Bridges the app and a local device server over a WebSocket, sending JSON commands for
 * fingerprint, barcode, kiosk-id and image-skip settings and turning JSON replies into
 * MessagingCenter notifications. Each public command method builds a DeviceRequest with a fresh id
 * from GetId and hands it to SendMessage, which serializes it and sends it without waiting for a
 * reply. Replies arrive through ReceiveMessage, a background loop started whenever the socket
 * reports connected, which deserializes each message and routes it through DeserializeResponse
 * and, for error replies, ErrorHandling. The RFID flag set by EnableRfid decides whether card
 * reads are decoded, and a card that decodes turns it off again, while the fingerprint flags are
 * cleared as identify or enroll flows finish.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Interfaces.Services;
using CALTANOR.Utilities;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using Newtonsoft.Json;

using System.Collections;

namespace CALTANOR.Services
{
    /// <summary>
    /// Requests and replies are not matched up: requests go out fire-and-forget, and replies are
    /// routed only by their DeviceResponseType, never by the request id.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Owns the socket; its PropertyChanged event is what starts the receive loop.
        /// </summary>
        private WebSocketHelper _webSocketHelper;
        /// <summary>
        /// Its token is passed to the StartNew call in ReceiveMessage; the receive loop itself
        /// checks only IsConnected.
        /// </summary>
        private CancellationTokenSource cts;
        ILogService logService = DependencyService.Get<ILogService>();
        /// <summary>
        /// Cleared when an identify reply carries a user id, and by DisableFingerPrintImage.
        /// </summary>
        private bool _fingerIdentify;
        /// <summary>
        /// Cleared when an enroll reply carries a template, and by DisableFingerPrintImage.
        /// </summary>
        private bool _fingerEnroll;
        /// <summary>
        /// Set by EnableRfid; while false, ON_NFC_CARD_READ replies are logged and otherwise
        /// ignored.
        /// </summary>
        private bool _rfidEnabled;
        /// <summary>
        /// Counter behind GetId, starting at 0.
        /// </summary>
        private int requestId;

        private static readonly ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Services/DeviceService.cs");

        /// <summary>
        /// Wires the reconnect handling: whenever a property of the helper changes and it reports
        /// connected, a new receive loop is started.
        /// </summary>
        public DeviceService()
        {
            cts = new CancellationTokenSource();
            _webSocketHelper = new WebSocketHelper();
            // Messages are read from the moment the socket opens, and again after each reconnect.
            _webSocketHelper.PropertyChanged += (sender, e) => { if (_webSocketHelper.IsConnected) ReceiveMessage(); };
        }

        /// <summary>
        /// Serializes the request with Newtonsoft.Json and starts the send without awaiting it, so
        /// only exceptions raised synchronously (such as serialization failures) reach the catch
        /// below.
        /// </summary>
        private void SendMessage(DeviceRequest deviceRequest)
        {
            logger.Info("DeviceService.SendMessage ENTRY    deviceRequest.DeviceMessageType=" + deviceRequest.DeviceMessageType);

            try
            {
                string serializedRequest = JsonConvert.SerializeObject(deviceRequest);
                _webSocketHelper.SendMessageAsync(serializedRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[40][DeviceService][SendMessage] JSON ERROR " + ex.Message);
                logger.Error(ex, "DeviceService.SendMessage   " + ex.Message + " --- " +  ex.InnerException?.ToString());

                // A reconnect with argument 3 is attempted only when the inner exception text
                // contains that code and the helper already reports it is disconnected.
                if (ex.InnerException != null && ex.InnerException.ToString().Contains("0x80004005") && !_webSocketHelper.IsConnected)
                {
                    _webSocketHelper.ConnectToServerAsync(3);
                }
            }
        }

        /// <summary>
        /// Post-increment returns the current value and then bumps it, so the first request gets id
        /// 0, the next 1, and so on.
        /// </summary>
        public int GetId()
        {
            return requestId++;
        }

        /// <summary>
        /// StartNew with an async delegate yields a Task&lt;Task&gt;, so the await here waits only
        /// until the delegate reaches its first await, not for the loop to end.
        /// </summary>
        public async void ReceiveMessage()
        {
            logger.Info("DeviceService.ReceiveMessage ENTRY");

            await Task.Factory.StartNew<Task>(async () =>
            {
                // The loop ends as soon as the helper reports disconnected; a later reconnect
                // starts a fresh loop through the PropertyChanged handler.
                while (_webSocketHelper.IsConnected)
                {
                    var stringResult = await _webSocketHelper.GetMessageAsync();

                    Console.WriteLine("******************************\n");
                    Console.WriteLine(stringResult + "\n");
                    Console.WriteLine("******************************\n");

                    // A message that fails to parse or to dispatch is logged and skipped, so the
                    // loop goes on with the next one.
                    try
                    {
                        DeviceResponse deviceResponse = JsonConvert.DeserializeObject<DeviceResponse>(stringResult);
                        // The raw text is saved to the log database only after it has parsed, and
                        // before it is dispatched.
                        logService.SaveLog(Shared.App.defaulDbPath, stringResult);

                        // A message that deserializes to null, such as the JSON literal null, is
                        // skipped.
                        if (deviceResponse != null)
                        {
                            // Exceptions thrown while dispatching, for example a null
                            // DeviceResponseData in a handled case, end up in the catch below and
                            // do not stop the loop.
                            DeserializeResponse(deviceResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "DeviceService.ReceiveMessage   " + ex.Message);
                    }
                }
            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }



        /// <summary>
        /// Sends the template data and the user id together under FINGERPRINT_ADD.
        /// </summary>
        public void AddFingerPrint(string templateData, string userId)
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceRequestData = new DeviceRequestData();
            deviceRequest.DeviceRequestData.templateData = templateData;
            deviceRequest.DeviceRequestData.UserId = userId;
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_ADD;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[41][DeviceService] AddFingerPrint " + ex.Message);
            }
        }

        /// <summary>
        /// Carries no request data, only the id and the FINGERPRINT_DELETE_ALL type.
        /// </summary>
        public void DeleteAllFingerPrint()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_DELETE_ALL;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[42][DeviceService] DeleteAllFingerPrint " + ex.Message);
            }
        }

        /// <summary>
        /// Sends only the user id, under FINGERPRINT_DELETE.
        /// </summary>
        public void DeleteFingerPrint(string userId)
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceRequestData = new DeviceRequestData();
            deviceRequest.DeviceRequestData.UserId = userId;
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_DELETE;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[43][DeviceService] DeleteFingerPrint " + ex.Message);
            }
        }

        public void DisableBarCodeReader()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.BARCODE_DISABLE_SCAN;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[44][DeviceService] DisableBarCodeReader " + ex.Message);
            }
        }

        public void DisableFingerPrint()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_DISABLE;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[45][DeviceService] DisableFingerPrint " + ex.Message);
            }
        }


        /// <summary>
        /// Clears both fingerprint flow flags locally before sending, so the flags are reset even
        /// if the send fails.
        /// </summary>
        public void DisableFingerPrintImage()
        {
            _fingerIdentify = false;
            _fingerEnroll = false;

            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_IMAGE_DISABLE;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[45][DeviceService] DisableFingerPrint " + ex.Message);
            }
        }


        public void EnableBarCodeReader()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.BARCODE_ENABLE_SCAN;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[46][DeviceService] EnableBarCodeReader " + ex.Message);
            }
        }

        /// <summary>
        /// The reply stream for this request is handled under ON_FINGERPRINT_ENROLL in
        /// DeserializeResponse, which emits feedback, START and finally ENROLL_END.
        /// </summary>
        public void EnableFingerPrintEnroll(string userId)
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceRequestData = new DeviceRequestData();
            deviceRequest.DeviceRequestData.UserId = userId;
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_ENABLE_ENROLL;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[47][DeviceService] EnableFingerPrintEnroll " + ex.Message);
            }
        }


        /// <summary>
        /// Replies arrive as ON_FINGERPRINT_IDENTIFY and end in a READ_END message carrying the
        /// matched user id.
        /// </summary>
        public void EnableFingerPrintReader()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_ENABLE_IDENTIFY;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[48][DeviceService] EnableFingerPrintReader " + ex.Message);
            }
        }

        public void FingerPrintReadAll()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.FINGERPRINT_READ_ALL;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[49][DeviceService] FingerPrintReadAll " + ex.Message);
            }
        }

        /// <summary>
        /// The kiosk id comes back asynchronously as a GET_HW_ID reply, published as a string under
        /// the GET_HW_ID key.
        /// </summary>
        public void GetKioskId()
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.GET_HW_ID;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[50][DeviceService] GetKioskId " + ex.Message);
            }

        }

        /// <summary>
        /// The device id travels in the UserId field of the request data.
        /// </summary>
        public void SetKioskId(string deviceId)
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.DeviceRequestData = new DeviceRequestData();
            deviceRequest.DeviceRequestData.UserId = deviceId;
            deviceRequest.Id = GetId();
            deviceRequest.DeviceMessageType = DeviceMessageType.SET_HW_ID;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[51][DeviceService] SetKioskId " + ex.Message);
            }
        }

        /// <summary>
        /// The count travels as a string in the UserIndex field; negative values are clamped, so -5
        /// is sent as "0" and 3 as "3".
        /// </summary>
        public void SetSkipImagesCount(int count)
        {
            DeviceRequest deviceRequest = new DeviceRequest();
            deviceRequest.Id = GetId();
            deviceRequest.DeviceRequestData = new DeviceRequestData();
            deviceRequest.DeviceRequestData.UserIndex = count < 0 ? "0" : count.ToString();
            deviceRequest.DeviceMessageType = DeviceMessageType.SET_SKIP_IMAGES_COUNT;

            try
            {
                SendMessage(deviceRequest);
            }
            catch (Exception ex)
            {
                logService.SaveLog(Shared.App.defaulDbPath, "[52][DeviceService] SetSkipImagesCount " + ex.Message);
            }
        }

        /// <summary>
        /// Only arms or disarms RFID decoding locally; no request is sent to the device.
        /// </summary>
        public void EnableRfid(bool enabled)
        {
            _rfidEnabled = enabled;
        }



        /// <summary>
        /// The preference lookup uses the error type name as both key and default, so an unset key
        /// yields the name itself; the result is only logged, and .Result blocks the receive loop
        /// until it completes.
        /// </summary>
        public void ErrorHandling(DeviceResponseData deviceResponseData)
        {
            var message = PreferencesHelper<string>.GetAsync(deviceResponseData.ErrorType.ToString(), deviceResponseData.ErrorType.ToString()).Result;
            logger.Info("DeviceService.ErrorHandling  ENTRY  deviceResponseData=" + deviceResponseData.ErrorType.ToString() + "   message=" + message);

            // Error types not listed here fall out of the switch with no action, just like the
            // explicitly listed ones.
            switch (deviceResponseData.ErrorType)
            {
                case DeviceResponseErrorType.FINGERPRINT_IDENTIFY_FAILED:
                    // Subscribers listen under the error type name as the message key and receive
                    // the whole response data.
                    MessagingCenter.Send<DeviceService, DeviceResponseData>(this, deviceResponseData.ErrorType.ToString(), deviceResponseData);
                    break;

                case DeviceResponseErrorType.FINGERPRINT_ENROLLMENT_FAILED:
                    MessagingCenter.Send<DeviceService, DeviceResponseData>(this, deviceResponseData.ErrorType.ToString(), deviceResponseData);
                    break;

                case DeviceResponseErrorType.NO_TEMPLATE_MATCH_FOUND:
                    MessagingCenter.Send<DeviceService, DeviceResponseData>(this, deviceResponseData.ErrorType.ToString(), deviceResponseData);
                    break;

                case DeviceResponseErrorType.USB_FAILED_TO_CONNECT:
                    {
                        // Reconnection is attempted with argument 0 for this error only.
                        _webSocketHelper.ConnectToServerAsync(0);
                        break;
                    }

                case DeviceResponseErrorType.NO_USB:
                case DeviceResponseErrorType.USB_FAILED_TO_DISCONNECT:
                case DeviceResponseErrorType.USB_DISCONNECTED:
                case DeviceResponseErrorType.USB_NOT_SUPPORTED:
                case DeviceResponseErrorType.USB_PERMISSION_NOT_GRANTED:
                case DeviceResponseErrorType.BARCODE_COMMAND_FAILED:
                case DeviceResponseErrorType.FINGERPRINT_SCAN_DISRUPTED:
                case DeviceResponseErrorType.FINGERPRINT_DELETE_FAILED:
                case DeviceResponseErrorType.FINGERPRINT_DELETE_ALL_FAILED:
                case DeviceResponseErrorType.FINGERPRINT_READ_TEMPLATE_FAILED:
                case DeviceResponseErrorType.FINGERPRINT_ADD_TEMPLATE_FAILED:
                case DeviceResponseErrorType.FINGERPRINT_COMMAND_FAILED:
                case DeviceResponseErrorType.PI_HAT_NOT_FOUND:
                case DeviceResponseErrorType.UNKNOWN_ERROR:
                case DeviceResponseErrorType.BAD_REQUEST:
                    break;
            }

        }

        /// <summary>
        /// Routes one parsed reply by type; each MessagingCenter message uses the response type
        /// name as its key, except READ_END and ENROLL_END.
        /// </summary>
        private void DeserializeResponse(DeviceResponse deviceResponse)
        {
            logger.Info("DeviceService.DeserializeResponse  1234  ENTRY   deviceResponse.DeviceResponseType=" + deviceResponse.DeviceResponseType);
            switch (deviceResponse.DeviceResponseType)

            {
                case DeviceResponseType.ERROR:
                    ErrorHandling(deviceResponse.DeviceResponseData);
                    break;


                case DeviceResponseType.GET_HW_ID:
                    logger.Info("DeviceService.DeserializeResponse  DeviceResponseType.GET_HW_ID=" + deviceResponse.DeviceResponseData.KioskId);
                        // Unlike the fingerprint and RFID cases, this send happens on the receive
                        // loop's thread rather than the main thread.
                        MessagingCenter.Send<DeviceService, string>(this, DeviceResponseType.GET_HW_ID.ToString(), deviceResponse.DeviceResponseData.KioskId);
                    break;

                case DeviceResponseType.FINGERPRINT_DISABLE:
                    logger.Info("DeviceService.DeserializeResponse  DeviceResponseType.FINGERPRINT_DISABLE");
                    break;

                case DeviceResponseType.ON_BARCODE_SCAN:
                    {
                        try
                        {
                            // The raw scan text is stored under QR_USER without waiting for the
                            // store to finish, then parsed as JSON user data.
                            PreferencesHelper<string>.SetAsync("QR_USER", deviceResponse.DeviceResponseData.Text); ;
                            DeviceUserData data = JsonConvert.DeserializeObject<DeviceUserData>(deviceResponse.DeviceResponseData.Text);
                            MessagingCenter.Send<DeviceService, DeviceUserData>(this, deviceResponse.DeviceResponseType.ToString(), data);
                        }
                        catch (Exception ex)
                        {
                            logger.Info("DeviceService.DeserializeResponse  DeviceResponseType.ON_BARCODE_SCAN  ERROR - " + ex.Message);
                            // A scan whose text is not valid user JSON is still announced, with a
                            // null payload, so subscribers always hear about a scan.
                            MessagingCenter.Send<DeviceService, DeviceUserData>(this, deviceResponse.DeviceResponseType.ToString(), null);
                        }
                        break;
                    }

                case DeviceResponseType.ON_FINGERPRINT_IDENTIFY:

                    // Any reply carrying an image first signals START on the main thread.
                    if (!string.IsNullOrEmpty(deviceResponse.DeviceResponseData.Image))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<DeviceService, string>(this, deviceResponse.DeviceResponseType.ToString(), "START");
                        });
                    }

                    // A reply without a user id is an intermediate one; returning here keeps the
                    // flag set and waits for later replies.
                    if (string.IsNullOrEmpty(deviceResponse.DeviceResponseData.UserId))
                    {
                        return;
                    }
                    _fingerIdentify = false;
                    // READ_END is sent on the receive loop's thread, not marshalled to the main
                    // thread.
                    MessagingCenter.Send<DeviceService, string>(this, "READ_END", deviceResponse.DeviceResponseData.UserId);
                    break;

                case DeviceResponseType.ON_FINGERPRINT_ENROLL:
                    // Enrollment feedback is forwarded for every enroll reply, even intermediate
                    // ones.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<DeviceService, DeviceResponseFeedback>(this, deviceResponse.DeviceResponseType.ToString(), deviceResponse.DeviceResponseData.Feedback);
                    });
                    if (!string.IsNullOrEmpty(deviceResponse.DeviceResponseData.Image))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<DeviceService, string>(this, deviceResponse.DeviceResponseType.ToString(), "START");
                        });
                    }
                    

                    // Only a reply carrying the enrolled template finishes the flow; earlier
                    // replies stop here.
                    if (string.IsNullOrEmpty(deviceResponse.DeviceResponseData.TemplateEnroll))
                    {
                        return;
                    }
                    _fingerEnroll = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<DeviceService, string>(this, "ENROLL_END", deviceResponse.DeviceResponseData.TemplateEnroll);
                    });
                    break;

                case DeviceResponseType.ON_NFC_CARD_READ:
                    logger.Info("DeviceService.DeserializeResponse  ON_NFC_CARD_READ  _rfidEnabled=" + _rfidEnabled + "    deviceResponse.DeviceResponseData.Text=" + deviceResponse.DeviceResponseData.Text);
                    if (!string.IsNullOrEmpty(deviceResponse.DeviceResponseData.Text))
                    {

                        // Card text is decoded only while RFID is armed; otherwise it is
                        // discarded.
                        if (_rfidEnabled)
                        {
                            RfidStep rfidData = new RfidStep();

                            // Only two text lengths are understood, each with its own slice and
                            // field layout; any other length leaves rfidData without assigned
                            // fields and RFID stays armed.
                            int length = deviceResponse.DeviceResponseData.Text.Length;
                            BitArray binaryTagData = null;

                            if (length == 124)
                            {
                                // For a 124-character text this slice runs from index 99 to the
                                // end, the last 25 characters.
                                string newCardString = deviceResponse.DeviceResponseData.Text.Substring(99, 25);
                                binaryTagData = DecodeRfid(newCardString);

                                if (binaryTagData != null)
                                {
                                    // Disarms RFID after one successfully decoded card, so later
                                    // reads are ignored until EnableRfid(true) is called again.
                                    _rfidEnabled = false;
                                    rfidData.FacilityCode = BinaryHelper.GetTagData(binaryTagData, 2, 12);
                                    rfidData.TagId = BinaryHelper.GetTagData(binaryTagData, 14, 20);
                                    rfidData.CardType = RfidCardType.RTAS;
                                }
                            }

                            if (length == 129)
                            {
                                // For a 129-character text this slice runs from index 99 to the
                                // end, the last 30 characters.
                                string newCardString = deviceResponse.DeviceResponseData.Text.Substring(99, 30);
                                binaryTagData = DecodeRfid(newCardString);
                                
                                if (binaryTagData != null)
                                {
                                    _rfidEnabled = false;
                                    // The RTK layout passes positions 2/22 and 24/23 to
                                    // GetTagData, versus 2/12 and 14/20 for RTAS.
                                    rfidData.FacilityCode = BinaryHelper.GetTagData(binaryTagData, 2, 22);
                                    rfidData.TagId = BinaryHelper.GetTagData(binaryTagData, 24, 23);
                                    rfidData.CardType = RfidCardType.RTK;
                                }
                            }

                            logger.Info("DeviceService.DeserializeResponse  ON_NFC_CARD_READ  rfidData.TagId=" + rfidData.TagId + "    rfidData.FacilityCode=" + rfidData.FacilityCode);

                            // A card is published only when both facility code and tag id come out
                            // non-zero; a card that decoded but yields a zero field disarms RFID
                            // without publishing anything.
                            if (rfidData.FacilityCode != 0 && rfidData.TagId != 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send<DeviceService, RfidStep>(this, deviceResponse.DeviceResponseType.ToString(), rfidData);
                                });
                            }
                        }
                    }
                    break;

                case DeviceResponseType.SET_SKIP_IMAGES_COUNT:
                    {
                        logger.Info("DeviceService.DeserializeResponse  DeviceResponseType.SET_SKIP_IMAGES_COUNT=" + deviceResponse.DeviceResponseData.Status);
                    }break;
            }
        }

        private ImageSource DecodeBase64Image(string imageData)
        {
            // Pads with '=' by the remainder of the length modulo 4, for example a 10-character
            // string (remainder 2) becomes 12 characters by adding "==".
            int mod4 = imageData.Length % 4;

            if (mod4 == 1 || mod4 == 3)
            {
                imageData += "=";
            }
            else if (mod4 == 2)
            {
                imageData += "==";
            }

            byte[] imageBytes = Convert.FromBase64String(imageData);

            // The factory creates a new MemoryStream over the same bytes each time the image
            // source asks for a stream.
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }


        /// <summary>
        /// Strips all whitespace and every "0x" marker, so " 0x0A 0x1B" becomes "0A1B".
        /// </summary>
        private string NormalizeTagData(string tagData)
        {
            Regex regex = new Regex(@"\s+");
            string normalizedData = regex.Replace(tagData, "");

            string hex = normalizedData.Replace("0x", "");
            return hex;
        }

        private BitArray DecodeRfid(string rfidData)
        {
            string rfidNormalized = NormalizeTagData(rfidData);

            // After normalizing, only 10 or 12 hex digits, 5 or 6 bytes, are accepted; anything
            // else returns null and the caller skips the card.
            if(rfidNormalized.Length!=12 && rfidNormalized.Length != 10)
            {
                // invalid card
                return null;
            }

            byte[] binaryTagData = BinaryHelper.HexadecimalStringToByteArray(rfidNormalized);

            // Reverses the byte order so the last byte of the hex string becomes byte 0 of the
            // BitArray.
            Array.Reverse(binaryTagData, 0, binaryTagData.Length);

            // The BitArray constructor puts the least significant bit of byte 0 at index 0; the
            // result then goes through BinaryHelper.ReverseBitArray before the field positions in
            // DeserializeResponse are applied.
            BitArray bits = new BitArray(binaryTagData);
            BinaryHelper.ReverseBitArray(bits);

            return bits;
        }
    }
}
