/*
 * Receives the external camera's result broadcast and hands it to the shared camera helper held by
 * App. A byte array means a picture was taken, and no array means the capture was cancelled.
 */
using Android.App;
using Android.Content;
using CALTANOR.Shared;
using Xamarin.Forms;

namespace CALTANOR.AndroidApp
{
    [BroadcastReceiver(Enabled = true, Exported = true, Name = "com.cytezo.vacs.CameraFinishedReceiver")]
    [IntentFilter(new[]
    {
        Intent.ActionMain
    }, Categories = new[]
    {
        Intent.CategoryDefault
    })]
    [IntentFilter(new[] { "com.cytezo.camera.FINISHED" })]
    public class CameraFinishedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var imageData = intent.GetByteArrayExtra("imageData");

            // A missing "imageData" extra comes back as null and is handled as a cancel.
            if (imageData != null)
            {
                App._cameraHelper.SavePicture(imageData);
            }
            else
            {
                App._cameraHelper.CancelCamera();
            }
        }
    }
}
