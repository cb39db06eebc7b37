/*
 * Commands to the barcode reader, the fingerprint reader and the kiosk id. Every method returns
 * void, so any result or device response must reach callers by some other route.
 */
namespace CALTANOR.Interfaces.Services
{
    public interface IDeviceService
    {
        void EnableBarCodeReader();
        void DisableBarCodeReader();
        void EnableFingerPrintReader();
        void EnableFingerPrintEnroll(string userId);
        void DisableFingerPrint();
        void AddFingerPrint(string fingerPrint, string profileManageId);
        void DeleteFingerPrint(string userId);
        void DeleteAllFingerPrint();
        void FingerPrintReadAll();
        void GetKioskId();
        void SetKioskId(string deviceId);
    }
}
