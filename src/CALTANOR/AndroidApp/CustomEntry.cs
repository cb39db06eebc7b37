/*
 * Android renderer for the shared MyEntry control that restyles the native text field with a white
 * fill, a 2-pixel silver border and centred text.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FentaZa.Core.MyEntry), typeof(CALTANOR.AndroidApp.CustomEntry))]
namespace CALTANOR.AndroidApp
{
    public class CustomEntry : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // OldElement is null when the renderer first attaches, so the styling is applied at
            // that point and not when the element is swapped.
            if (e.OldElement == null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(Android.Graphics.Color.White);
                gd.SetStroke(2, Android.Graphics.Color.Silver);
                Control.SetBackground(gd);
                Control.TextAlignment = Android.Views.TextAlignment.Center;
            }
        }
    }
}
