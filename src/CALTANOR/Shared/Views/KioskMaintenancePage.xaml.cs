/*
 * Runs a one-shot worker sync synchronously while this maintenance page is being constructed,
 * showing the given message meanwhile. It deletes local kiosk workers that the service marks for
 * removal, along with their device fingerprints. It then pulls profiles changed since the last
 * stored sync id, updating known workers and inserting new ones with their fingerprints.
 * App.IsSyncWorkers is raised for the duration and cleared only when the page hands over to the
 * scan screen on the main thread, whether the sync succeeded or failed.
 */
using System;
using System.Collections.Generic;
using CALTANOR.Entities;
using CALTANOR.Interfaces;
using CALTANOR.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
    public partial class KioskMaintenancePage : ContentPage
    {
        static ILogger logger = DependencyService.Get<ILogManager>().GetLogger("/Users/runner/work/1/s/FentaZa.Core/Views/KioskMaintenancePage.xaml.cs");
        public KioskMaintenancePage(String message)
        {
            InitializeComponent();
            lblError.Text = message;

            try
            {

                // The full list of local ids lets the service answer which of them no longer
                // belong on this device.
                List<String> syncIds = App.UserKioskRepository().GetAllIds();

                List<String> removeIds = App.KioskWorkerService().GetWorkersToDelete(syncIds);

                // Set before any deletes or inserts; the finally block is the only place here that
                // clears it.
                App.IsSyncWorkers = true;

                if (removeIds != null)
                {
                    foreach(String id in removeIds)
                    {
                        App.UserKioskRepository().DeleteKiosk(id);
                        App.DeviceService().DeleteFingerPrint(id);
                    }
                }

                // Profiles are fetched incrementally from this id, so each saved SyncId decides
                // what the next run asks for.
                long lastSync = App.UserKioskRepository().GetLastSyncId();

                logger.Info("App.SyncWorkers   DeviceId=" + App.DeviceId() + "  lastSync=" + lastSync.ToString());
                
                List<UserKioskResponse> pendingSyncUsers = App.KioskWorkerService().GetSyncProfile(App.DeviceId(), lastSync);

                if(pendingSyncUsers != null)
                {
                    List<UserKiosk> saveList = new List<UserKiosk>();

                    foreach(UserKioskResponse user in pendingSyncUsers)
                    {
                        // Profiles with no fingerprint identity are skipped entirely, neither
                        // updated nor inserted.
                        if (!String.IsNullOrEmpty(user.FingerPrintIdentity))
                        {

                            UserKiosk kiosk = App.UserKioskRepository().GetByProfileManageId(user.Id);
                            if(kiosk != null)
                            {
                                // UPDATE
                                logger.Info("App.SyncWorkers   Updating " + user.FirstName + "  " + user.LastName + "  "  + user.Active.ToString() + "  " + user.Message);

                                // Only the sync id, active flag and message are refreshed on an
                                // existing worker; name, badge and fingerprint keep their stored
                                // values.
                                kiosk.SyncId = user.SyncId;
                                kiosk.Active = user.Active;
                                kiosk.Message = user.Message;
                                App.UserKioskRepository().UpdateUserKiosk(kiosk);
                            }
                            else
                            {
                                // INSERT
                                logger.Info("App.SyncWorkers   Creating " + user.FirstName + "  " + user.LastName + "  " + user.Active.ToString() + "  " + user.Message);

                                UserKiosk newKiosk = new UserKiosk();
                                // A user Id that is not a valid Guid throws here, which ends the
                                // sync in the catch block before the batch save below.
                                newKiosk.Id = Guid.Parse(user.Id);
                                newKiosk.FacilityCode = user.FacilityCode;
                                newKiosk.FingerPrintIdentity = user.FingerPrintIdentity;
                                newKiosk.FirstName = user.FirstName;
                                newKiosk.LastName = user.LastName;
                                newKiosk.Rfid = user.Rfid;
                                newKiosk.SyncId = user.SyncId;
                                newKiosk.Active = user.Active;
                                newKiosk.Message = user.Message;

                                saveList.Add(newKiosk);

                                // add fingerprint
                                App.DeviceService().AddFingerPrint(newKiosk.FingerPrintIdentity, newKiosk.Id.ToString());
                            }
                        }
                    }

                    // save responses from the server
                    App.UserKioskRepository().SaveManyUserKiosk(saveList);
                }
            }
            catch (Exception ex)
            {
                
                // Failures are only logged; control still reaches the finally block and leaves for
                // the scan screen.
                logger.Error(ex, "App.SyncWorkers  Error Occurred " + ex.Message);  
            }
            finally
            {
                // Marshalled to the main thread because page navigation must happen there; this
                // runs on success and on failure alike.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new NavigationPage(new KioskScanScreen(false, false));
                    App.IsSyncWorkers = false;
                });
            }
         

     
        }
    }
}
