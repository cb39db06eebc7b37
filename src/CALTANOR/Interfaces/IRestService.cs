using CALTANOR.Entities;

namespace CALTANOR.Interfaces
{
    /// <summary>
    /// Token requests by PIN or by device id, each in a regular and a kiosk form. The ref
    /// statusMessage parameter lets an implementation hand back a message alongside the returned
    /// Token.
    /// </summary>
    public interface IRestService
    {
        Token GetTokenByPinCode(Pin pin, string deviceId, ref string statusMessage, string email);
        Token GetKioskTokenByPinCode(Pin pin, string deviceId, ref string statusMessage);
        Token GetTokenByDeviceId(string deviceId, ref string statusMessage);
        Token GetKioskTokenByDeviceId(string deviceId, ref string statusMessage);
    }
}
