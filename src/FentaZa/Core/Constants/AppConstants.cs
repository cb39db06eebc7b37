/*
 * Preference keys, plus the day count and chunk size used by the activity sync.
 */
namespace FentaZa.Core.Constants
{
    public class AppConstants
    {
        public const string API_ENDPOINT = "API_ENDPOINT";
        public const string IS_BACKUP_DONE = "IS_BACKUP_DONE";

        public const int DAYS_FOR_REMOVING_SYNCED_ACTIVITIES = 30;
        public const int RECORDS_TO_SYNC = 50;
    }
}
