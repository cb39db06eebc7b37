/*
 * Camera control for the kiosk finger-scan pages, plus saving raw image bytes.
 */
using CALTANOR.Shared.Views;

namespace CALTANOR.Interfaces
{
    public interface ICameraHelper
    {
        void StartCamera(KioskFingerScanningPage fingerScanPage, KioskFingerScanWelcomePage fingerWelcomePage);
        void CancelCamera();
        void SavePicture(byte[] imageData);
    }
}
