/*
 * Connects the finger-scan pages to an external camera app. StartCamera records which pages asked
 * and launches the camera. The camera's result broadcast later calls SavePicture or CancelCamera,
 * which route back to the recorded scanning page or, when that is null, to the welcome page.
 */
using Android.App;
using CALTANOR.Interfaces;
using CALTANOR.Shared.Views;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.CameraHelper))]

namespace CALTANOR.AndroidApp
{
    public class CameraHelper : ICameraHelper
    {
        private KioskFingerScanningPage _fingerScanPage;
        private KioskFingerScanWelcomePage _fingerWelcomePage;

        public void StartCamera(KioskFingerScanningPage fingerScanPage,
            KioskFingerScanWelcomePage fingerWelcomePage)
        {
            _fingerScanPage = fingerScanPage;
            _fingerWelcomePage = fingerWelcomePage;
            // If the camera package is not installed, the launch intent is null and nothing
            // starts, but both page references are still stored.
            var intent = Application.Context.PackageManager.GetLaunchIntentForPackage("com.cytezo.camera");
            if (intent != null)
            {
                Application.Context.StartActivity(intent);
            }
        }


        public void CancelCamera()
        {
            // The fields are never cleared, so each callback goes to the pages from the most
            // recent StartCamera call.
            if (_fingerScanPage != null)
            {
                _fingerScanPage.ReturnToScanScreen();
            }
            else
            {
                _fingerWelcomePage?.ReturnToScanScreen();
            }
        }

        public void SavePicture(byte[] imageData)
        {
            if (_fingerScanPage != null)
            {
                _fingerScanPage.FinishOnboarding(imageData);
            }
            else
            {
                _fingerWelcomePage?.FinishOnboarding(imageData);
            }
        }
    }
}
