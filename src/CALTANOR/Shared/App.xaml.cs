/*
 * Runs the application and the kiosk's background work. The constructor migrates old preferences,
 * registers the log services and shows the PIN page. Small get/set helpers keep persistent flags
 * and dates in the preferences store or the settings repository. StartMainTimer reads the kiosk
 * settings and then starts two timers. A thread-pool timer calls SyncingAndProcessing every
 * minute, and each task inside it is throttled by its own UTC timestamp: kiosk settings refresh,
 * worker sync (only while AllowSyncing is true), event upload and status report. A UI timer in
 * VerifyConnection swaps the main page whenever connectivity or the company-network check changes.
 */
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Services;
using CALTANOR.Shared.Views;
using CALTANOR.Utilities;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using FentaZa.Core;
using FentaZa.Core.Entities;
using FentaZa.Core.Interfaces.Services;
using FentaZa.Core.Services;
using FentaZa.Core.Utilities;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Forms;

namespace CALTANOR.Shared
{
    /// <summary>
    /// Static members hold state that pages and timer threads share, while instance members need
    /// the running App, reached through Application.Current.
    /// </summary>
    public class App : Xamarin.Forms.Application
    {
        #region Logger

        /// <summary>
        /// The log manager is resolved from DependencyService on every call, so the logger always
        /// comes from whatever implementation is registered at that moment.
        /// </summary>
        private static ILogger logger() { return DependencyService.Get<ILogManager>().GetLogger(); }

        #endregion

        #region Constants
        private static FentaZa.Core.Interfaces.Services.ILogService logService = DependencyService.Get<FentaZa.Core.Interfaces.Services.ILogService>();
        private static object MainTimerLock = new object();
        public static readonly SemaphoreSlim _SyncProcessSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The constructor sets this to false, and SyncingAndProcessing skips SyncWorkers on every
        /// tick until something sets it to true.
        /// </summary>
        public static bool AllowSyncing { get; set; }
        /// <summary>
        /// Only UpdateKioskSettings assigns this. Its finally block guarantees the value is
        /// non-null after that method's first run, so VerifyConnection and the scan screens can
        /// read it.
        /// </summary>
        public static KioskConfig KioskSettings { get; private set; }
        /// <summary>
        /// These periods are compared with the time elapsed since the matching timestamp. The
        /// checks run only when the main timer ticks, so each effective period is a whole number of
        /// TIMER_MAIN_INTERVAL ticks.
        /// </summary>
        private const int TIMER_KIOSK_SETTINGS_REFRESH = 300000;   // 5 minutes in milliseconds
        private const int TIMER_SYNC_WORKERS = 180000;             // 3 minutes in milliseconds
        private const int TIMER_SYNC_EVENTS = 600000;              // 10 minutes in milliseconds
        private const int TIMER_NOTIFY_APP_STATUS = 120000;          // 2 minutes in milliseconds
        private const int TIMER_MAIN_INTERVAL = 60000;              // 1 minutes in milliseconds
        /// <summary>
        /// Each timestamp is stored in UTC and stays null until its task first completes, so the
        /// first check after start always runs the task.
        /// </summary>
        private static DateTime? KioskSettingsLastUpdatedTimeStamp { get; set; }
        private static DateTime? SyncWorkersLastUpdatedTimeStamp { get; set; }
        private static DateTime? SyncEventsLastUpdatedTimeStamp { get; set; }
        private static DateTime? NotifyAppStatusLastUpdatedTimeStamp { get; set; }
        /// <summary>
        /// A non-null value marks the background work as started, which makes later StartMainTimer
        /// calls return at once.
        /// </summary>
        private static Timer MainTimer;
        /// <summary>
        /// This value is in minutes, not milliseconds, because VerifyConnection passes it to
        /// TimeSpan.FromMinutes.
        /// </summary>
        private const int TIMER_VERIFY_CONNECTION = 1; // 1 minute

        /// <summary>
        /// This is in milliseconds and is passed to BackgroundSync in OnStart, which calls
        /// UpdateList on that period.
        /// </summary>
        private const int BACKGROUND_AUTOSYNC_TIME = 30000; // 30 seconds / autosync duration
        public CALTANOR.Shared.Views.OwnBadge ownBadge;
        public CALTANOR.Shared.Views.DayCrewMainPage dayCrewMainPage;

        /// <summary>
        /// This records whether VerifyConnection last judged the company network valid. Pages are
        /// replaced only when this value flips, not on every timer tick.
        /// </summary>
        private bool networkIsValid = true;
        public bool isKiosk = false;
        public string PlatformName = string.Empty;
        public int appStatusInterval = 120;
        #endregion

        #region Fields

        private static CALTANORContext database;
        public static string defaulDbPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("caltanor.db");
        private static TokenService tokenService;
        private static PinManagementService pinManagementService;
        private static DayCrewService _dayCrewService;
        private static UserInfo _userInfo;
        public static IGeoLocationHelper _geoLocationHelper;
        public static IAppStatus _appStatusHelper;
        public static ImageSource _backgroundImage;
        public static WebSocketHelper _webSocketHelper;
        public static string Version;
        private static DeviceService _deviceService;
        private static KioskWorkerService _kioskWorkerService;
        #endregion

        #region Security

        public static CALTANOR.Interfaces.ICameraHelper _cameraHelper { get; set; }
        public static bool LastConnectionStatus { get; set; }

        public static bool IsFirstTimePinCodeLogin(string pinCode)
        {
            // The pin code itself is the preference key. It reads true until SetPinCodeLogged
            // stores false for that same code. The call blocks the calling thread until the
            // preference read finishes.
            return PreferencesHelper<bool>.GetAsync(pinCode, true).Result;
        }

        public static void SetPinCodeLogged(string pinCode)
        {
            // This write is started but not awaited, so the method returns before the value is
            // stored.
            PreferencesHelper<bool>.SetAsync(pinCode, false);
        }

        public static bool IsFirstTimeLoggin()
        {
            // The "FirstUse" key defaults to true and is cleared only by SetAgreementAcceptStatus.
            return PreferencesHelper<bool>.GetAsync("FirstUse", true).Result;
        }

        public static void SetAgreementAcceptStatus()
        {
            PreferencesHelper<bool>.SetAsync("FirstUse", false);
        }

        public static bool IsFirstTimeInSetDayCrewList()
        {
            // The setting defaults to "1", so the flag reads true until
            // SetIsFirstTimeInSetDayCrewList stores false. The setter writes "True" or "False",
            // and ToBoolean accepts both because it lowercases first.
            var value = ToBoolean(settingRepository().Get("IsFirstTimeInSetDayCrew", "1"));
            // A true result writes "1" back, which stores the default explicitly. The flag stays
            // true until the setter clears it.
            if (value)
                settingRepository().Set("IsFirstTimeInSetDayCrew", "1");

            return value;
        }

        public static void SetIsFirstTimeInSetDayCrewList(bool value)
        {
            settingRepository().Set("IsFirstTimeInSetDayCrew", value.ToString());
        }

        public static bool IsDayBadgeActivated()
        {
            // The default is "0", so the badge reads as not activated until
            // SetIsDayBadgeActivated(true) stores "True".
            var value = ToBoolean(settingRepository().Get("IsDayBadgeActivated", "0"));
            if (!value)
                settingRepository().Set("IsDayBadgeActivated", "0");

            return value;
        }

        public static void SetIsDayBadgeActivated(bool value)
        {
            settingRepository().Set("IsDayBadgeActivated", value.ToString());
        }

        public static bool IsReadyToBadgeIn()
        {
            // The default is "1", so the kiosk starts ready to badge in. A true result writes "1"
            // back, and the value changes only through SetIsReadyToBadgeIn.
            var value = ToBoolean(settingRepository().Get("IsReadyToBadgeIn", "1"));
            if (value)
                settingRepository().Set("IsReadyToBadgeIn", "1");

            return value;
        }

        public static void SetIsReadyToBadgeIn(bool value)
        {
            settingRepository().Set("IsReadyToBadgeIn", value.ToString());
        }

        public static bool IsFirstTimeGeoLocation()
        {
            // This is a one-shot flag. The first call reads the default "1", returns true and
            // stores "0", so every later call returns false until SetIsFirstTimeGeoLocation(true)
            // stores "True" again.
            var value = ToBoolean(settingRepository().Get("IsFirstTimeGeo", "1"));
            if (value)
                settingRepository().Set("IsFirstTimeGeo", "0");

            return value;
        }

        public static void SetIsFirstTimeGeoLocation(bool value)
        {
            settingRepository().Set("IsFirstTimeGeo", value.ToString());
        }

        public static bool IsLastCrewBadgeOutExist()
        {
            // The sentinel "empty" stands for "never set". Any stored value, even one that cannot
            // be parsed as a date, counts as existing.
            if (settingRepository().Get("LastCrewBadgeOut", "empty").Equals("empty"))
                return false;

            return true;
        }

        public static DateTime LastCrewBadgeOut()
        {
            // If no badge-out was ever recorded, the method returns the current time. Callers
            // therefore see zero elapsed time since the last badge-out.
            if (settingRepository().Get("LastCrewBadgeOut", "empty").Equals("empty"))
                return DateTime.Now;

            // The setter stores the date with DateTime.ToString() and this line parses it with
            // Convert.ToDateTime. Both use the current culture, so the value round-trips only
            // while that culture is unchanged.
            return Convert.ToDateTime(settingRepository().Get("LastCrewBadgeOut"));
        }

        public static void SetLastCrewBadgeOut(DateTime value)
        {
            settingRepository().Set("LastCrewBadgeOut", value.ToString());
        }

        public static DateTime LastAccessDayCrewList()
        {
            // Same scheme as LastCrewBadgeOut: a missing value yields DateTime.Now, and a stored
            // one is parsed in the current culture.
            if (settingRepository().Get("LastAccessDayCrewList", "empty").Equals("empty"))
                return DateTime.Now;

            return Convert.ToDateTime(settingRepository().Get("LastAccessDayCrewList"));
        }

        public static void SetLastAccessDayCrewList(DateTime value)
        {
            settingRepository().Set("LastAccessDayCrewList", value.ToString());
        }

        public string getAPIURL()
        {
            // The Properties indexer throws if "url" was never stored. The "as" cast turns a
            // stored value that is not a string into null.
            return Application.Current.Properties["url"] as string;
        }
        #endregion


        #region network

        public string[] GetIpAddresses()
        {
            // The addresses come from the local host name, so the list describes this device's own
            // interfaces.
            IPAddress[] ipList = Dns.GetHostAddresses(Dns.GetHostName());

            // The result stays null only if the lookup returns null. Otherwise it has one string
            // per address, in the lookup's order.
            string[] IpAddresses = null;

            if (ipList != null)
            {
                IpAddresses = new string[ipList.Length];
                for (Int32 i = 0; i < ipList.Length; i++)
                {
                    IpAddresses[i] = ipList[i].ToString();
                }
            }
            return IpAddresses;
        }

        private bool ValidateIpAddresses(string networkMask)
        {
            var ips = GetIpAddresses();
            // With no address list, the device is treated as inside the company network.
            if (ips == null)
            {
                // should always have an Id Address
                return true;
            }

            // Every address must pass the check. One address outside the configured network makes
            // the whole device invalid.
            foreach (string ip in ips)
            {
                bool isValid = validateIpAddress(ip, networkMask);
                // for now if any of the ip address are not in the mask provided
                // we will return false, in the future there might be cases in which
                // the user will want at least one ip address to be valid, we can 
                // change this method
                if (!isValid)
                    return false;
            }

            return true;
        }

        private bool validateIpAddress(string ipAddress, string networkMask)
        {
            // The address and the configured network are split on dots and compared part by part.
            var ipNodes = ipAddress.Split('.');
            var mask = networkMask.Split('.');

            // if network mask is 255.255.255.0 the fourth item in the array will
            // always be zero, so only need to check up to that item in the array
            var endIndex = 3;
            // Only the first three parts are compared. With CompanyNetwork A.B.C.0, any address
            // A.B.C.x passes whatever its last part is, while A.B.D.x fails at the third part.
            for (var i = 0; i < endIndex; i++)
            {
                if (mask[i] != ipNodes[i])
                {
                    return false;
                }
            }
            return true;
        }

        private void VerifyConnection()
        {
            //Timer to control the internet connectivity status each 1 minute
            Device.StartTimer(TimeSpan.FromMinutes(TIMER_VERIFY_CONNECTION), () =>
            {
                // Nothing is checked until a server endpoint has been configured. The Result call
                // blocks until the preference read completes.
                var API_ENDPOINT = PreferencesHelper<string>.GetAsync("API_ENDPOINT", "");
                if (API_ENDPOINT.Result != "")
                {
                    // The result updates the shared isOnline flag. A message is sent only when the
                    // status differs from the last one reported.
                    bool isOnlineConnection = App.RestService().VerifyServer();
                    isOnline = isOnlineConnection;
                    if (LastConnectionStatus != isOnlineConnection)
                    {
                        LastConnectionStatus = isOnlineConnection;
                        // The payload is the negated status, so subscribers receive true when the
                        // connection has been lost.
                        MessagingCenter.Send<App, bool>(this, "conectionChange", !isOnlineConnection);
                    }
                    // The network check needs both a live connection and loaded kiosk settings.
                    if (isOnline)
                    {
                        var kioskSettings = KioskSettings;
                        if (kioskSettings != null)
                        {
                            if (!string.IsNullOrEmpty(kioskSettings.CompanyNetwork))
                            {
                                var validNetwork = ValidateIpAddresses(kioskSettings.CompanyNetwork);

                                // The error screen is pushed only on the valid-to-invalid
                                // transition, so repeated failing checks do not rebuild the page
                                // every minute.
                                if (!validNetwork && networkIsValid)
                                {
                                    logger().Info($"KioskWorkerService.GetKioskSettings   !validNetwork && networkIsValid   Show Network is invalid ");
                                    networkIsValid = false;
                                    Application.Current.MainPage = new NavigationPage(new KioskErrorScreen("Network is invalid", false, false));
                                }
                                else if (validNetwork && !networkIsValid)
                                {
                                    logger().Info($"KioskWorkerService.GetKioskSettings   validNetwork && !networkIsValid   Show Main Scan Page");
                                    networkIsValid = true;
                                    Application.Current.MainPage = new NavigationPage(new KioskScanScreen());
                                }
                            }
                            else
                            {
                                // An empty CompanyNetwork disables the check. An error screen left
                                // over from an earlier setting is replaced by the scan screen.
                                if (!networkIsValid)
                                {
                                    logger().Info($"KioskWorkerService.GetKioskSettings   Company Network is null or empty and !networkIsValid   Show Main Scan Page");
                                    networkIsValid = true;
                                    Application.Current.MainPage = new NavigationPage(new KioskScanScreen());
                                }
                            }
                        }
                    }
                    else
                    {
                        // While offline the flag is reset to valid, so after reconnection a
                        // still-invalid network again counts as a transition and brings the error
                        // screen back.
                        networkIsValid = true;
                    }
                };

                return true; // True = Repeat again, False = Stop the timer
            });
        }
        #endregion network

        #region Syncing and Processing

        //=================================================================
        //
        //=================================================================
        private static void SyncWorkers()
        {
            // This slack is added to the elapsed time before comparing it with 180000 ms, so the
            // sync runs once more than 155000 ms have passed. With one-minute ticks it therefore
            // runs on the third tick, even if that tick lands slightly before 180000 ms.
            var MAX_SYNC_INTERVAL = 25000;
            if (!SyncWorkersLastUpdatedTimeStamp.HasValue || (((int)(DateTime.UtcNow - SyncWorkersLastUpdatedTimeStamp.Value).TotalMilliseconds + MAX_SYNC_INTERVAL) > TIMER_SYNC_WORKERS))
            {
                logger().Info($"App.SyncWorkers  Time to Sync Workers");

                // This flag marks the sync as running for other readers, and the finally block
                // always clears it.
                IsSyncWorkers = true;
                var syncWorkersFinished = false;

                try
                {
                    // Check for new synchronization
                    //
                    var workerIdsInDatabase = UserKioskRepository().GetAllIds();
                    var workersToDelete = KioskWorkerService().GetWorkersToDelete(workerIdsInDatabase);
                    var lastSyncId = UserKioskRepository().GetLastSyncId();
                    var workersToSync = KioskWorkerService().GetSyncProfile(DeviceId(), lastSyncId);

                    // Despite its name, this is true when there is any work at all. The finally
                    // block uses it to re-enable the fingerprint reader only when this method
                    // disabled it.
                    syncWorkersFinished = ((workersToDelete != null && workersToDelete.Count > 0) || (workersToSync != null && workersToSync.Count > 0));
                    if (syncWorkersFinished)
                    {
                        logger().Info($"App.SyncWorkers   We have workers to process, turn off fingerprint reader and process " +
                                    $" workersToDelete={(workersToDelete == null ? "null" : $"{workersToDelete.Count}")} " +
                                    $" workersToSync={(workersToSync == null ? "null" : $"{workersToSync.Count}")}");

                        // Halt the fingerprint reader while we process workers
                        //
                        DeviceService().DisableFingerPrint();

                        // Process Any workers to Delete
                        //
                        if (workersToDelete != null)
                        {
                            // Each deletion removes both the local record and the reader's
                            // template, and deletions are done before any creates or updates.
                            foreach (var workerId in workersToDelete)
                            {
                                UserKioskRepository().DeleteKiosk(workerId);
                                DeviceService().DeleteFingerPrint(workerId);
                            }
                        }

                        // Process any workers to sync
                        //
                        if (workersToSync != null)
                        {
                            var workersToCreate = new List<UserKiosk>();
                            foreach (var workerToSync in workersToSync)
                            {
                                // Determine if we need to create, update or delete a record
                                //
                                var workerRecord = UserKioskRepository().GetByProfileManageId(workerToSync.Id);
                                // An existing local record gets only its sync id, active state and
                                // message from the server copy. Names, badge data and
                                // organizations are left as they are.
                                if (workerRecord != null)
                                {
                                    // Update existing record
                                    //
                                    logger().Info($"App.SyncWorkers   Updating " +
                                                                $"{workerToSync.FirstName}  " +
                                                                $"{workerToSync.LastName}  " +
                                                                $"{workerToSync.Active}  " +
                                                                $"{workerToSync.Message}");

                                    workerRecord.SyncId = workerToSync.SyncId;
                                    workerRecord.Active = workerToSync.Active;
                                    workerRecord.Message = workerToSync.Message;
                                    UserKioskRepository().UpdateUserKiosk(workerRecord);
                                }
                                else
                                {
                                    // Create new record
                                    //
                                    logger().Info($"App.SyncWorkers   Creating " +
                                                                $"{workerToSync.FirstName}  " +
                                                                $"{workerToSync.LastName}  " +
                                                                $"{workerToSync.Active}  " +
                                                                $"{workerToSync.Message}");
                                    var organizations = new List<OrganizationWorkerKiosk>();
                                    // This loop assumes the server always sends an Organizations
                                    // list. If it is null, the resulting exception ends the pass
                                    // in the catch block.
                                    foreach (var org in workerToSync.Organizations)
                                    {
                                        organizations.Add(new OrganizationWorkerKiosk()
                                        {
                                            OrganizationId = org.id,
                                            Name = org.Name
                                        });
                                    }
                                    var newUserKiosk = new UserKiosk()
                                    {
                                        Id = Guid.Parse(workerToSync.Id),
                                        FacilityCode = workerToSync.FacilityCode,
                                        FingerPrintIdentity = workerToSync.FingerPrintIdentity,
                                        FirstName = workerToSync.FirstName,
                                        LastName = workerToSync.LastName,
                                        Rfid = workerToSync.Rfid,
                                        SyncId = workerToSync.SyncId,
                                        Active = workerToSync.Active,
                                        Message = workerToSync.Message,
                                        Organizations = organizations,
                                    };
                                    workersToCreate.Add(newUserKiosk);
                                    // The fingerprint template is added while each new record is
                                    // built, before the batched save below.
                                    DeviceService().AddFingerPrint(newUserKiosk.FingerPrintIdentity, newUserKiosk.Id.ToString());
                                }
                            }

                            if (workersToCreate.Count > 0)
                            {
                                // New records are saved in a single call, while updates were saved
                                // one at a time inside the loop.
                                UserKioskRepository().SaveManyUserKiosk(workersToCreate);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the main timer keeps running.
                    logger().Error(ex, $"App.SyncWorkers  Error Occurred {ex.Message}");
                }
                finally
                {
                    IsSyncWorkers = false;

                    // Re-enable the Fingerprint reader after syncing workers is finished
                    //
                    if (syncWorkersFinished)
                    { 
                        logger().Info($"App.SyncWorkers   Finished syncing - enable fingerprint reader");
                        DeviceService().EnableFingerPrintReader();
                    };

                    // The timestamp is set even after a failure, so a failed sync is not retried
                    // until the next three-minute window.
                    SyncWorkersLastUpdatedTimeStamp = DateTime.UtcNow;
                }
            }
        }

        //=================================================================
        //
        //=================================================================
        private static void UpdateKioskSettings()
        {
            try
            {
                // Conditionally refresh the KioskSettings table
                //
                var MAX_SYNC_INTERVAL = TIMER_MAIN_INTERVAL / 4; // this will allow updates that take just over half of the timer intever to be successful
                if (!KioskSettingsLastUpdatedTimeStamp.HasValue || (((int)(DateTime.UtcNow - KioskSettingsLastUpdatedTimeStamp.Value).TotalMilliseconds + MAX_SYNC_INTERVAL) > TIMER_KIOSK_SETTINGS_REFRESH))
                {
                    logger().Info($"App.UpdateKioskSettings  Time to refresh Kiosk Settings");
                    // The timestamp is set only after a successful fetch. If this call throws, the
                    // timestamp stays unchanged, and the next tick retries if the previous refresh
                    // is older than 285000 ms.
                    KioskSettings = KioskWorkerService().GetKioskSettings(DeviceId());
                    KioskSettingsLastUpdatedTimeStamp = DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                // A fetch failure is only logged. The finally block still makes sure usable
                // settings exist.
                logger().Info($"App.UpdateKioskSettings  Problem updating KioskSettings {ex.Message}");
            }
            finally
            {
                // If we didnt get KioskSettings from the server, initialize it from the preferences data.
                // Perhaps we just have a bad connection
                //
                if (KioskSettings == null)
                {
                    logger().Info($"App.UpdateKioskSettings  KioskSettings was null.  Use cached values.");
                    KioskSettings = new KioskConfig();
                    // Each cached value has a default, so the first offline start still gets
                    // usable settings; for example, "QR Code Scan" is the primary scan.
                    KioskSettings.PrimaryScan = PreferencesHelper<string>.GetAsync("PrimaryScan", "QR Code Scan").Result;
                    KioskSettings.CompanyNetwork = PreferencesHelper<string>.GetAsync("CompanyNetwork", null).Result;
                    KioskSettings.KioskMode = PreferencesHelper<string>.GetAsync("KioskMode", "OnboardingAndTimeAttendance").Result;
                    KioskSettings.DefaultMode = PreferencesHelper<string>.GetAsync("DefaultMode", "TimeAttendance").Result;
                    KioskSettings.ScanTypes.IsUsingRfid = PreferencesHelper<string>.GetAsync("IsUsingRfid", "true").Result;
                    KioskSettings.ScanTypes.IsUsingQrCode = PreferencesHelper<string>.GetAsync("IsUsingQrCode", "true").Result;
                    KioskSettings.ScanTypes.IsUsingFingerVein = PreferencesHelper<string>.GetAsync("IsUsingFingerVein", "true").Result;
                }

                // Update the preferences with the KioskSettings data so we can pull from here later if we cant reach the server.
                //
                PreferencesHelper<string>.SetAsync("PrimaryScan", KioskSettings.PrimaryScan);
                PreferencesHelper<string>.SetAsync("CompanyNetwork", KioskSettings.CompanyNetwork);
                PreferencesHelper<string>.SetAsync("KioskMode", KioskSettings.KioskMode);
                PreferencesHelper<string>.SetAsync("DefaultMode", KioskSettings.DefaultMode);
                PreferencesHelper<string>.SetAsync("IsUsingRfid", KioskSettings.ScanTypes.IsUsingRfid);
                PreferencesHelper<string>.SetAsync("IsUsingQrCode", KioskSettings.ScanTypes.IsUsingQrCode);
                PreferencesHelper<string>.SetAsync("IsUsingFingerVein", KioskSettings.ScanTypes.IsUsingFingerVein);

            }
        }

        /// <summary>
        /// Starts the kiosk's background work once. The kiosk settings are read first (from the
        /// server, else from the cached preferences) so the scan screen has them; then the main
        /// timer runs SyncingAndProcessing every minute and VerifyConnection watches the network.
        /// </summary>
        public static void StartMainTimer()
        {
            // A second call does nothing, so the timers and the settings load happen only once per
            // process.
            if (MainTimer != null)
                return;

            UpdateKioskSettings();
            // Both the first delay and the period are 60000 ms, so the first SyncingAndProcessing
            // tick comes one minute after the start, not at once.
            MainTimer = new Timer(SyncingAndProcessing, null, TIMER_MAIN_INTERVAL, TIMER_MAIN_INTERVAL);
            ((App)Current).VerifyConnection();
        }

        //=================================================================
        //
        //=================================================================
        private static void SyncingAndProcessing(Object state)
        {
            // Determine if we are already processing the syncing and processing
            // For now its ok to just do nothing until we can process
            //
            if (Monitor.TryEnter(MainTimerLock))
            {
                try
                {
                    logger().Info($"App.SyncingAndProcessing  SyncingAndProcessing FIRED {Thread.CurrentThread.ManagedThreadId}");
                    // Do we have communications
                    //
                    if (App.RestService().VerifyServer())
                    {
                        // Get the latest KioskConfig settings from the server  (we let our local database act as a cached copy
                        //
                        UpdateKioskSettings();

                        // If we can, Execute SyncWorkers every 3 minutes
                        //
                        if (AllowSyncing)
                        {
                            SyncWorkers();
                        }

                        // Send Events To server 
                        var MAX_SYNC_INTERVAL = 50000;
                        if (!SyncEventsLastUpdatedTimeStamp.HasValue || ((int)(DateTime.UtcNow - SyncEventsLastUpdatedTimeStamp.Value).TotalMilliseconds + MAX_SYNC_INTERVAL > TIMER_SYNC_EVENTS))
                        {
                            logger().Info($"App.SyncingAndProcessing  Time to Sync Events");
                            // FYI - Force a resync if we weren't able to sync successfully for a while.
                            //
                            App.activityKioskSyncService().ForceSyncData();

                            // The timestamp is set after ForceSyncData returns. If ForceSyncData
                            // throws, the catch block below skips this line, so the next tick
                            // tries again.
                            SyncEventsLastUpdatedTimeStamp = DateTime.UtcNow;
                        }
                    }

                    // Send Status to the Server
                    if (!NotifyAppStatusLastUpdatedTimeStamp.HasValue || ((int)(DateTime.UtcNow - NotifyAppStatusLastUpdatedTimeStamp.Value).TotalMilliseconds > TIMER_NOTIFY_APP_STATUS))
                    {
                        logger().Info($"App.SyncingAndProcessing  Time to Notify the Application Status");
                        _appStatusHelper.ReportStatus();

                        NotifyAppStatusLastUpdatedTimeStamp = DateTime.UtcNow;
                    }
                }
                catch (Exception ex)
                {
                    logger().Info($"App.SyncingAndProcessing  Error {ex.Message}");
                }
                finally
                {
                    // The lock is released in finally, so an exception in any step cannot leave
                    // later ticks skipping forever.
                    Monitor.Exit(MainTimerLock);
                }
            }
            else
            {
                logger().Info($"App.SyncingAndProcessing  SyncingAndProcessing FIRED {Thread.CurrentThread.ManagedThreadId}   Still processing previous iteration");
            }
        }
        #endregion Syncing and Processing

        #region Info

        public static string GetAboutInfo()
        {
            var ServerUrl = PreferencesHelper<string>.GetAsync("API_ENDPOINT", String.Empty).Result;
            if (ServerUrl.ToLower().IndexOf("http://") == 0)
            {
                ServerUrl = ServerUrl.Substring(7);
            }
            else if (ServerUrl.ToLower().IndexOf("https://") == 0)
            {
                ServerUrl = ServerUrl.Substring(8);
            }

            // Version is filled in OnStart, so before that runs it is empty in this text.
            return "Application: vACS Multi-User " +
                                "\n " +
                                "\nVersion: " + Version +
                                "\n " +
                                "\nEnvironment: " + ServerUrl;
        }

        #endregion

        public App()
        {
            // Migrating into shared preferences
            if (!PreferencesHelper<bool>.GetAsync("IS_BACKUP_DONE", false).Result)
            {
                PreferencesHelper<string>.BackUpAndRemoveOldPreferencesData();
                PreferencesHelper<bool>.SetAsync("IS_BACKUP_DONE", true);
            }

            logger().Info($"App.ctor  ENTRY");

            // These endpoint preferences are overwritten on every start. The API_PM value comes
            // from the environment when that variable is set.
            PreferencesHelper<string>.SetAsync("API_PM", Environment.GetEnvironmentVariable("API_PM") ?? "https://pinmanagement.example");
            PreferencesHelper<string>.SetAsync("WBS_URL", "ws://192.168.150.23:5555");

            // FYI - Resource Dictionary used to try and keep development centralized
            //
            this.Resources = new ResourceDictionary()
            {
                { "primaryGreen", Color.FromHex("91CA47") },
                { "primaryDarkGreen", Color.FromHex("6FA22E") }
            };


            // FYI - Pull Platform Dependencies
            _geoLocationHelper = DependencyService.Get<IGeoLocationHelper>();
            _cameraHelper = DependencyService.Get<ICameraHelper>();
            _appStatusHelper = DependencyService.Get<IAppStatus>();
            // Worker syncing stays off until some other code enables it.
            AllowSyncing = false;

            // The log service and its repository are registered here, so DependencyService can
            // resolve them by interface from this point on.
            DependencyService.Register<FentaZa.Core.Interfaces.Services.ILogService, FentaZa.Core.Services.LogService>();
            DependencyService.Register<FentaZa.Core.Interfaces.Repositories.ILogRepository, FentaZa.Core.CALTANOR.Data.SQLite.LogRepository>();
            // On iOS the PIN page is shown bare, while other platforms wrap it in a
            // NavigationPage. The connectivity handler in OnStart repeats this same split.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainPage = new CALTANOR.Shared.Views.PinPage();
            }
            else
            {
                MainPage = new NavigationPage(new CALTANOR.Shared.Views.PinPage());
            }

            logger().Info($"App.ctor  isKiosk={isKiosk}");
            logger().Info($"App.ctor  API_ENDPOINT={PreferencesHelper<string>.GetAsync("API_ENDPOINT", "").Result}");
        }

        public static bool isOnline = true;
        public static bool IsConfirmedBadgeOut = false;
        /// <summary>
        /// Begin Kiosk *Restructure*
        /// </summary>

        public int ResumeAtTodoId { get; set; } = 0;
        public static bool IsSyncWorkers { get; set; }
        public static bool ToBoolean(string s)
        {
            // Case is ignored, so "True" (as written by bool.ToString) and "1" both give true. A
            // null string throws at ToLower, and any value outside the six listed throws
            // InvalidCastException.
            var str = s.ToLower();
            switch (str)
            {
                case "true":
                case "t":
                case "1": return true;
                case "false":
                case "f":
                case "0": return false;
                default:
                    throw new InvalidCastException("You can't cast a weird value to a bool!");
            }
        }
        /// <summary>
        /// Kiosk Agreement
        /// </summary>
        public static string GetKioskAgreementText()
        {
            // The stored text is returned as is. The call assumes the key exists, since Get is
            // given no default here.
            return settingRepository().Get("AgreementText").ToString();
        }
        public static void SetKioskAgreementText(string agreementText)
        {
            
            settingRepository().Set("AgreementText", agreementText);
        }
        public static void SetKioskAgreementApprovedTime()
        {
            // The time is stored as local time in the current culture.
            // GetKioskAgreementApprovedTime parses it back with Convert.ToDateTime.
            settingRepository().Set("AgreementApprovedTime", DateTime.Now.ToString());
        }
        public static DateTime GetKioskAgreementApprovedTime()
        {
            DateTime dateValue = Convert.ToDateTime(settingRepository().Get("AgreementApprovedTime"));
            return dateValue;
        }

        /// <summary>
        /// BackgroundSync calls this every 30000 ms. Only pages whose fields have been set are
        /// refreshed.
        /// </summary>
        private void UpdateList()
        {
            if(ownBadge!=null)
                ownBadge.UpdateList();
            if (dayCrewMainPage != null)
                dayCrewMainPage.UpdateList();
        }

        protected override void OnStart()
        {
            logger().Info("OnStart ENTRY");
            // Analytics and crash reporting are started for both platforms at app start.
            AppCenter.Start("ios={ios-app-secret};android={android-app-secret};", typeof(Analytics), typeof(Crashes));
            IsSyncWorkers = false;

            var context = Forms.Context;
            // The version name is read from the Android package info of the running app, and
            // GetAboutInfo later shows it.
            Version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

            // Background syncing starts here, with UpdateList refreshing the open badge pages
            // after each run.
            BackgroundSync.AutoBackgorundSync(BACKGROUND_AUTOSYNC_TIME, UpdateList);

            // On any connectivity change, a user who is not authenticated is sent back to the PIN
            // page. Authenticated users keep their current page.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                if (!PinService.IsAutenticated)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        MainPage = new CALTANOR.Shared.Views.PinPage();
                        return;
                    }
                    MainPage = new NavigationPage(new CALTANOR.Shared.Views.PinPage());
                }
            };
        }

        protected override void OnSleep()
        {
            logger().Info("OnSleep ENTRY");
        }

        protected override void OnResume()
        {
            logger().Info("OnResume ENTRY");
        }

        #region Kiosk Repositories and Services
        public static CALTANORContext Database()
        {
            // The database context is created once from the local "caltanor.db" path and reused on
            // every later call.
            if (database == null)
            {
                var dbFile = DependencyService.Get<IFileHelper>().GetLocalFilePath("caltanor.db");
                database = CALTANORContext.Create(dbFile);
            }
            return database;
        }
        public static TokenService TokenService2()
        {
            // The service is created on the first call and cached. TokenService() below instead
            // returns a new instance every time.
            if (tokenService == null)
            {
                var dbFile = DependencyService.Get<IFileHelper>().GetLocalFilePath("caltanor.db");
                tokenService = new TokenService(dbFile);
        }
            return tokenService;
        }

        public static DayCrewService DayCrewService()
        {
            var dbFile = DependencyService.Get<IFileHelper>().GetLocalFilePath("caltanor.db");
            // A new service is built on every call and overwrites the stored field, so the field
            // always holds the most recent instance.
            _dayCrewService = new DayCrewService(dbFile);
            return _dayCrewService;
        }
        public static TokenService TokenService()
        {
            return new TokenService(defaulDbPath);
        }
        public static UserKioskRepository UserKioskRepository()
        {
            return new UserKioskRepository(defaulDbPath);
        }
        public static DeviceService DeviceService()
        {
            // One shared instance is kept, so SyncWorkers disables and re-enables the same
            // fingerprint reader that it updates.
            if (_deviceService == null)
            {
                _deviceService = new DeviceService();
            }
            return _deviceService;
        }

        public static KioskWorkerService KioskWorkerService()
        {
            if (_kioskWorkerService == null)
            {
                // The service is built once, so the DeviceId and geolocation helper captured on
                // the first call stay in use for the life of the process.
                _kioskWorkerService = new KioskWorkerService(TokenService(), ActivityKioskRepository(), DeviceId(), _geoLocationHelper);
            }
            return _kioskWorkerService;
        }

        public static PinService pinService()
        {
            return new PinService();
        }

        public static RestService RestService()
        {
            return new RestService();
        }

        public static PinManagementService PinManagementService()
        {
            return new PinManagementService();
        }

        public static ActivityRepository ActivityRepository()
        {
            return new ActivityRepository(defaulDbPath);
        }

        public static ActivityKioskRepository ActivityKioskRepository()
        {
            return new ActivityKioskRepository(defaulDbPath);
        }

        public static ActivitySyncService activitySyncService()
        {
            return new ActivitySyncService(TokenService(), ActivityRepository(), DeviceId());
        }

        public static ActivityKioskSyncService activityKioskSyncService()
        {
            return new ActivityKioskSyncService(TokenService(), ActivityKioskRepository(), DeviceId(), _geoLocationHelper);
        }


        public static UserInfoService userInfoService()
        {
            return new UserInfoService(settingRepository());
        }

        public static SettingRepository settingRepository()
        {
            return new SettingRepository(defaulDbPath);
        }
        public static string DeviceId()
        {
            // On first use a new GUID is generated and stored, so every later call returns the
            // same id.
            if (settingRepository().
                Get("DeviceId", "empty").Equals("empty"))
            {
                Guid guid = Guid.NewGuid();
                settingRepository().Set("DeviceId", guid.ToString());
            }
            // The GUID default here matters only if the stored value were missing. Otherwise the
            // saved id is returned.
            return settingRepository().Get("DeviceId", Guid.NewGuid().ToString());
        }

        public static UserInfo UserInfo()
        {
            if (_userInfo == null)
            {
                // The stored JSON is read once and cached. Later changes to the "UserInfo" setting
                // are seen only after RefreshUserInfo.
                _userInfo = SimpleJson.DeserializeObject<UserInfo>(settingRepository().Get("UserInfo"));
            }
            return _userInfo;
        }

        public static void RefreshUserInfo()
        {
            // This reloads the cached user info from storage, replacing what UserInfo() would have
            // returned.
            _userInfo = SimpleJson.DeserializeObject<UserInfo>(settingRepository().Get("UserInfo"));
        }

    }
    #endregion
}
