/*
 * Writes log messages to the local log table and uploads the unsynced ones. The repository is
 * created lazily by the first GetLogsNotSynced or SaveLog call, so the databasePath of that first
 * call serves the whole lifetime of the service. StartAppLog runs only when an API endpoint is
 * stored. It sends the unsynced logs through App.KioskWorkerService().SaveLog and, on success,
 * flags them Synced.
 */
using CALTANOR.Data.SQLite;
using CALTANOR.Shared;
using FentaZa.Core.CALTANOR.Data.SQLite;
using FentaZa.Core.Entities;
using FentaZa.Core.Interfaces.Repositories;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FentaZa.Core.Services
{
    public class LogService : ILogService
    {
        private ILogRepository _logRepository;
        private global::CALTANOR.Interfaces.ILogger _logger = DependencyService.Get<global::CALTANOR.Interfaces.ILogManager>().
            GetLogger("/Users/runner/work/1/s/FentaZa.Core/Services/LogService.cs");

        public LogService()
        {
        }

        public async Task StartAppLog()
        {
            string _endpointApi = await PreferencesHelper<string>.GetAsync(FentaZa.Core.Constants.AppConstants.API_ENDPOINT, "");

            if (_endpointApi != "")
            {
                List<FentaZa.Core.Entities.Log> logs = GetLogsNotSynced(App.defaulDbPath);

                if (logs.Any())
                {
                    // A false result leaves every log unsynced, so the same list is sent again on
                    // the next call.
                    bool kioskResult = await App.KioskWorkerService().SaveLog(logs);

                    if (kioskResult == true)
                    {
                        // Update Synced in Local Database to True
                        foreach (FentaZa.Core.Entities.Log Log in logs)
                        {
                            Log.Synced = true;
                        }
                        // One save for the whole list, so these rows are not sent again.
                        _logRepository.SaveChanges();
                    }
                }
            }
        }

        public List<FentaZa.Core.Entities.Log> GetLogsNotSynced(string databasePath)
        {

            if (_logRepository == null)
            {
                _logRepository = new LogRepository(databasePath);
            }
            return _logRepository.GetLogs();
        }

        /// <summary>
        /// Only Message is set and the other fields keep their defaults. A failed save goes to the
        /// platform logger instead of this table and is not rethrown.
        /// </summary>
        public void SaveLog(string databasePath, string message)
        {

            if (_logRepository == null)
            {
                _logRepository = new LogRepository(databasePath);
            }

            try
            {
                _logRepository.SaveLog(new Log
                {
                    Message = message
                });
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }
    }
}
