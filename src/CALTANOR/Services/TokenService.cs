/*
 * Coordinates device activation and token refresh between the local repositories and the REST
 * layer. ActivatePin chooses kiosk or regular pairing by pin length, calls the REST layer, and
 * saves the token and pin only when the returned statusMessage contains "Success". The message
 * text is then matched against known phrases to pick a TokenRequestStatus. CheckToken and
 * RenewToken first check that the server responds, then ask the pin repository whether the pin is
 * a kiosk pin to pick the device-id endpoint, and save the new token on success. The remaining
 * methods read activation state from the repositories or clear the stored pin.
 */
using System;
using Xamarin.Forms;
using CALTANOR.Entities;
using CALTANOR.Interfaces;
using Plugin.Connectivity;
using CALTANOR.Data.SQLite;
using NLog;
using CALTANOR.Entities.Enums;
using CALTANOR.Shared;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using System.Timers;
using Java.Util;

namespace CALTANOR.Services
{
    public class TokenService : ITokenService
    {
        ITokenRepository _tokenRepository;

        IPinRepository _pinRepository;

        IRestService _restService;

        readonly ILogService logService = DependencyService.Get<ILogService>();

        /// <summary>
        /// Both repositories open the same databasePath, and the REST client is created directly
        /// here.
        /// </summary>
        public TokenService(string databasePath)
        {
            _tokenRepository = new TokenRepository(databasePath);
            _pinRepository = new PinRepository(databasePath);
            _restService = new RestService();
        }

        /// <summary>
        /// Wraps the REST call so that any failure is logged and rethrown as a plain Exception
        /// carrying the original text. ActivatePin catches it and returns Error.
        /// </summary>
        private Token GetTokenByPinCode(Pin pin, string deviceId, ref string statusMessage, string email)
        {
            try
            {
                return _restService.GetTokenByPinCode(pin, deviceId, ref statusMessage, email);
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[120][TokenService][GetTokenByPinCode] There is an error on request pin code! Error: {err.ToString()}");
                throw new Exception($"There is an error on request pin code! Error: {err.ToString()}");
            }
        }

        /// <summary>
        /// Kiosk counterpart of the wrapper above, with the same log-and-rethrow handling and no
        /// email.
        /// </summary>
        private Token GetKioskTokenByPinCode(Pin pin, string deviceId, ref string statusMessage)
        {
            try
            {
                return _restService.GetKioskTokenByPinCode(pin, deviceId, ref statusMessage);
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[121][TokenService][GetKioskTokenByPinCode] There is an error on request pin code! Error: {err.ToString()}");
                throw new Exception($"There is an error on request pin code! Error: {err.ToString()}");
            }
        }

        /// <summary>
        /// Repository errors are logged and rethrown with the original exception text embedded in
        /// the message.
        /// </summary>
        public Token GetTokenById(Guid tokenId)
        {
            try
            {
                return _tokenRepository.GetByTokenId(tokenId);
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[122][TokenService][GetTokenById] There is an error on request token! Error: {err.ToString()}");
                throw new Exception($"There is an error on request token! Error: {err.ToString()}");
            }
        }

        public Pin GetLastActivatedPin()
        {
            return _pinRepository.GetLastActivatePin();
        }

        public void SavePin(Pin pin)
        {
            _pinRepository.SavePin(pin);
        }

        /// <summary>
        /// A lost connection returns ConnectionBroken before any request is made. Any exception,
        /// including a null PinCode failing the length check, ends in the catch below as Error.
        /// </summary>
        public TokenRequestStatus ActivatePin(Pin pin, string deviceId, string email)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    return TokenRequestStatus.ConnectionBroken;

                var statusMessage = string.Empty;
                var tokenResult = new Token();
                bool isKioskPin = false;
                // Pins of 8 characters or fewer count as kiosk pins. For example, a 6-digit pin
                // goes to kiosk pairing, while a 12-character one goes to regular pairing together
                // with the email.
                if (pin.PinCode.Length <= 8)
                {
                    isKioskPin = true;
                    tokenResult = GetKioskTokenByPinCode(pin, deviceId, ref statusMessage);

                }
                else
                {
                    tokenResult = GetTokenByPinCode(pin, deviceId, ref statusMessage, email);
                }

                // Success is detected by substring, so the "Success." set by the REST layer
                // matches. The token and the pin are saved only together, and only on this path.
                if (statusMessage.Contains("Success"))
                {
                    _tokenRepository.SaveToken(tokenResult);
                    
                    _pinRepository.SavePin(pin);
                    if(isKioskPin)
                    {
                       return TokenRequestStatus.ValidKiosk;
                    } else
                    { 
                        return TokenRequestStatus.Valid;
                    }
                }
                else
                {
                    // The first two phrases are matched case-sensitively and the credential phrase
                    // case-insensitively. The first match wins, so a message containing both
                    // "invalid" and "PIN expired." maps to Invalid.
                    if (statusMessage.Contains("invalid")) { return TokenRequestStatus.Invalid; }
                    else if (statusMessage.Contains("PIN expired.")) { return TokenRequestStatus.Expired; }
                    else if (statusMessage.ToLowerInvariant().Contains("user name or password is wrong")) { return TokenRequestStatus.InvalidUserNameOrPassword; }
                    else
                    {
                        // An unrecognised message is reported as an event keyed by the email
                        // before Error is returned.
                        AppCenterEventHelper.LogEvent($"TS.AP Err - {email}", statusMessage);
                        return TokenRequestStatus.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenterEventHelper.LogEvent($"TS.AP Exc - {email}", ex.FlattenException());
                logService.SaveLog(App.defaulDbPath, $"[123][TokenService][ActivatePin] TokenRequestStatus{ ex.Message }");
                return TokenRequestStatus.Error;
            }
        }

        public TokenRequestStatus CheckToken(string deviceId)
        {
            try
            {
                // The reachability check goes through App.RestService(), not _restService. If it
                // fails, the method reports ConnectionBroken without touching stored tokens.
                if (!App.RestService().VerifyServer())
                    return TokenRequestStatus.ConnectionBroken;

                var statusMessage = string.Empty;
                var tokenResult = new Token();
                bool isKioskPin = false;
                
                // The pin repository decides between the kiosk and regular device-id endpoints.
                // The kiosk choice also decides which success status is returned.
                if(_pinRepository.IsKioskPin())
                {
                    isKioskPin = true;
                    tokenResult = _restService.GetKioskTokenByDeviceId(deviceId, ref statusMessage);
                }
                else
                {
                    tokenResult = _restService.GetTokenByDeviceId(deviceId, ref statusMessage);
                }

                // Any message without "Success" maps to Invalid. Error is returned only when an
                // exception escapes.
                if (statusMessage.Contains("Success"))
                {
                    _tokenRepository.SaveToken(tokenResult);

                    if(isKioskPin)
                    {
                        return TokenRequestStatus.ValidKiosk;
                    } else
                    {
                        return TokenRequestStatus.Valid;
                    }
                }

                return TokenRequestStatus.Invalid;
            }
            catch (Exception ex)
            {
                logService.SaveLog(App.defaulDbPath, $"[124][TokenService][CheckToken] TokenRequestStatus{ ex.Message }");
                return TokenRequestStatus.Error;
            }
        }

        /// <summary>
        /// Same flow as CheckToken, also saving the token on success. The only difference is the
        /// failure log, which records the status name instead of the exception message.
        /// </summary>
        public TokenRequestStatus RenewToken(string deviceId)
        {
            try
            {
                if (!App.RestService().VerifyServer())
                    return TokenRequestStatus.ConnectionBroken;

                var statusMessage = string.Empty;
                var tokenResult = new Token();
                bool isKioskPin = false;

                if (_pinRepository.IsKioskPin())
                {
                    tokenResult = _restService.GetKioskTokenByDeviceId(deviceId, ref statusMessage);
                    isKioskPin = true;
                }
                else
                {
                    tokenResult = _restService.GetTokenByDeviceId(deviceId, ref statusMessage);
                }

                if (statusMessage.Contains("Success"))
                {
                    _tokenRepository.SaveToken(tokenResult);

                    if (isKioskPin)
                    {
                        return TokenRequestStatus.ValidKiosk;
                    }
                    else
                    {
                        return TokenRequestStatus.Valid;
                    }
                }

                return TokenRequestStatus.Invalid;
            }
            catch (Exception)
            {
                logService.SaveLog(App.defaulDbPath, $"[124][TokenService][CheckToken] TokenRequestStatus{ TokenRequestStatus.Error.ToString() }");
                return TokenRequestStatus.Error;
            }
        }

        /// <summary>
        /// Activation means the token repository returns a last activated token. Repository errors
        /// are logged and rethrown, whereas GetLastActivateToken returns null in that case.
        /// </summary>
        public bool IsAppPinActivated()
        {
            try
            {
                Token _token = _tokenRepository.GetLastActivateToken();

                if (_token != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[126][TokenService][IsAppPinActivated] There is an error on checking the app activating status! { Environment.NewLine } Error: {err.ToString()}");
                throw new Exception($"There is an error on checking the app activating status! { Environment.NewLine } Error: {err.ToString()}");
            }
        }

        /// <summary>
        /// Callers must handle null, which comes either from the repository itself or from a logged
        /// failure.
        /// </summary>
        public Token GetLastActivateToken()
        {
            try
            {
                Token _token = _tokenRepository.GetLastActivateToken();

                return _token;
            }
            catch (Exception err)
            {
                logService.SaveLog(App.defaulDbPath, $"[127][TokenService][GetLastActivateToken] There is an error on loading the app activating token!Error: {err.ToString()}");
                return null;
            }
        }


        /// <summary>
        /// Clears the stored pin through the pin repository. The token repository is not called
        /// here.
        /// </summary>
        public void Reset()
        {
            _pinRepository.removePin();
        }
    }
}
