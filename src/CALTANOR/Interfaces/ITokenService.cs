/*
 * Token workflow. Pin activation, token checking and renewal report a TokenRequestStatus rather
 * than a token, while separate calls return the token itself.
 */
using System;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;

namespace CALTANOR.Interfaces
{
    public interface ITokenService
    {
        Token GetTokenById(Guid tokenId);
        TokenRequestStatus ActivatePin(Pin pin, string deviceId, string email);
        TokenRequestStatus CheckToken(string deviceId);

        TokenRequestStatus RenewToken(string deviceId);
        bool IsAppPinActivated();
        Token GetLastActivateToken();
    }
}
