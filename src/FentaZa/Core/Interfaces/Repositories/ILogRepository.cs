/*
 * Log persistence. SaveLog and SaveChanges are separate calls, and SaveChanges returns an int.
 */
using System.Collections.Generic;

namespace FentaZa.Core.Interfaces.Repositories
{
    public interface ILogRepository
    {
        void SaveLog(FentaZa.Core.Entities.Log Log);
        List<FentaZa.Core.Entities.Log> GetLogs();
        int SaveChanges();
    }
}
