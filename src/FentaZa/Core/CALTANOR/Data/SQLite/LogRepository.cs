/*
 * Reads and writes the log table: GetLogs returns the rows not yet marked Synced, and SaveLog adds
 * a row and saves it at once, ignoring null.
 */
using CALTANOR.Data.SQLite;
using FentaZa.Core.Entities;
using FentaZa.Core.Interfaces.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace FentaZa.Core.CALTANOR.Data.SQLite
{
    public class LogRepository : CALTANORContext, ILogRepository
    {
        /// <summary>
        /// A separate context on the same path is created and disposed before this one is used.
        /// </summary>
        public LogRepository(string databasePath) : base(databasePath)
        {
            CALTANORContext.Create(databasePath).Dispose();
        }

        public List<Log> GetLogs()
        {
            var logs = Logs.Where(x => x.Synced == false).ToList();

            if (logs == null)
                logs = new List<Log>();
            
            return logs;
        }

        public void SaveLog(Log Log)
        {
            if (Log != null)
            {
                Logs.Add(Log);
                SaveChanges();
            }
        }
    }
}
