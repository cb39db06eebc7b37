/*
 * Kiosk user lookup by profile manage id, by fingerprint identity, or by an RFID number paired
 * with a facility code, plus save.
 */
using CALTANOR.Entities;

namespace FentaZa.Core.Interfaces.Repositories
{
    public interface IUserKioskRepository
    {
        UserKiosk GetByProfileManageId(string profileManageId);
        UserKiosk GetByFinger(string fingerPrintIdentity);
        UserKiosk GetByRfId(long rfid, long facilityCode);
        void SaveUserKiosk(UserKiosk userKiosk);
    }
}
