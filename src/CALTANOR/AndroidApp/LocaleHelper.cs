using System.Globalization;
using System.Threading;
using FentaZa.Core.Locale;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.LocaleHelper))]
namespace CALTANOR.AndroidApp
{
    /// <summary>
    /// The device's locale as a .NET culture name: "en_US" becomes "en-US".
    /// </summary>
    public class LocaleHelper : ILocale
    {
        public string GetCurrent()
        {
            return Java.Util.Locale.Default.ToString().Replace("_", "-");
        }

        public void SetLocale()
        {
            var culture = new CultureInfo(GetCurrent());
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
