/*
 * Looks up translated strings through the platform's ILocale service and the app's resource files.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;

namespace FentaZa.Core.Locale
{
    public class L10N
    {
        public static void SetLocale() => DependencyService.Get<ILocale>().SetLocale();
        public static string Locale() => DependencyService.Get<ILocale>().GetCurrent();

        /// <summary>
        /// Builds a new ResourceManager on each call; Android gets the Android resource name and
        /// every other platform gets the iOS one. GetString returns null for an unknown key, and an
        /// invalid culture name makes CultureInfo throw.
        /// </summary>
        public static string Localize(string key)
        {
            var cultureName = Locale();
            ResourceManager resmgr;
            if (Device.RuntimePlatform == "Android")
            {
                resmgr = new ResourceManager("CALTANOR.AndroidApp.Resx.AppResources",
                typeof(L10N).GetTypeInfo().Assembly);
            }
            else
            {
                resmgr = new ResourceManager("CALTANOR.IOSApp.Resx.AppResources",
                typeof(L10N).GetTypeInfo().Assembly);
            }
            
            var returnValue = resmgr.GetString(key, new CultureInfo(cultureName));
            return returnValue;
        }
    }
}
