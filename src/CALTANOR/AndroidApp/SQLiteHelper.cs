/*
 * Supplies shared data code with the Android SQLite.Net platform object, registered as a
 * Xamarin.Forms dependency behind ISQLiteHelper.
 */
using CALTANOR.Data.SQLiteNative;
using SQLite.Net;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using Xamarin.Forms;

[assembly: Dependency(typeof(CALTANOR.AndroidApp.SQLiteHelper))]
namespace CALTANOR.AndroidApp
{
  public class SQLiteHelper : ISQLiteHelper
  {
    public ISQLitePlatform GetPlatform()
    {
      // Each call builds a new platform instance.
      var sqlitePlat = new SQLitePlatformAndroid();
      return sqlitePlat;
    }
  }
}
