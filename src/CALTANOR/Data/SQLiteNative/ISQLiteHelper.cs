/*
 * Platform hook that shared data code uses to get a SQLite.Net platform object.
 */
using SQLite.Net.Interop;

namespace CALTANOR.Data.SQLiteNative
{
  public interface ISQLiteHelper
  {
    ISQLitePlatform GetPlatform();
  }
}
