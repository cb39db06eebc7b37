/*
 * Log service that takes the database path on each call, and lists logs not yet synced.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FentaZa.Core.Interfaces.Services
{
    public interface ILogService
    {
        void SaveLog(string databasePath, string message);
        List<FentaZa.Core.Entities.Log> GetLogsNotSynced(string databasePath);
        Task StartAppLog();
    }
}
