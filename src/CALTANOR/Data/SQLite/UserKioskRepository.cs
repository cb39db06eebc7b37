/*
 * Stores kiosk user records in SQLite through the Entity Framework context that the repository
 * inherits, and supports incremental sync. GetLastSyncId gives the highest SyncId held and
 * GetAllIds lists the stored Ids as lower-case text. Callers add, update or delete users by those
 * values. Lookups by profile id and by RFID also load each user's Organizations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using FentaZa.Core.Entities;
using FentaZa.Core.Interfaces.Repositories;
using Microsoft.EntityFrameworkCore;

namespace CALTANOR.Data.SQLite
{
    public class UserKioskRepository : CALTANORContext, IUserKioskRepository
    {
        public UserKioskRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
        }

        public UserKiosk GetByProfileManageId(string profileManageId) 
        {
            // Ids are compared in string form, as Guid.ToString() writes them (lower case; SQLite
            // keeps them upper case), so profileManageId must match that text exactly.
            return this.UserKiosk.Include(f => f.Organizations).FirstOrDefault(x => x.Id.ToString().ToLower() == profileManageId);
        }

        public UserKiosk GetByFinger(string fingerPrintIdentity)
        {
            return UserKiosk.FirstOrDefault(x => x.FingerPrintIdentity.Equals(fingerPrintIdentity));
        }

        public UserKiosk GetByRfId(long rfid, long facilityCode)
        {
            return UserKiosk.Include(f => f.Organizations).FirstOrDefault(x => x.Rfid == rfid && x.FacilityCode == facilityCode);
        }

        public void SaveUserKiosk(UserKiosk userKiosk)
        {
            UserKiosk.Add(userKiosk);
            SaveChanges();
        }

        public void SaveManyUserKiosk(List<UserKiosk> userKiosks)
        {
            UserKiosk.AddRange(userKiosks);
            SaveChanges();
        }

        /// <summary>
        /// The stored row must already exist; only SyncId, Active and Message are copied from the
        /// argument.
        /// </summary>
        public void UpdateUserKiosk(UserKiosk userKiosk)
        {
            var kiosk = UserKiosk.FirstOrDefault(f => f.Id == userKiosk.Id);
            kiosk.SyncId = userKiosk.SyncId;
            kiosk.Active = userKiosk.Active;
            kiosk.Message = userKiosk.Message;
            SaveChanges();
        }

        /// <summary>
        /// Max over an empty table throws because SyncId is not nullable, so the catch makes an
        /// empty table report 0; any other failure also yields 0.
        /// </summary>
        public long GetLastSyncId() 
        {
            try
            {
                return UserKiosk.Max(f => f.SyncId);
            }
            catch (Exception) 
            {
                return 0;
            }
        }

        /// <summary>
        /// Produces the same lower-case text that GetByProfileManageId and DeleteKiosk compare
        /// against.
        /// </summary>
        public List<string> GetAllIds() 
        {
            return UserKiosk.Select(f => f.Id.ToString().ToLower()).ToList();
        }

        public void DeleteKiosk(string id) 
        {
            var kiosk = this.UserKiosk.Include(f => f.Organizations).FirstOrDefault(f => f.Id.ToString().ToLower() == id);
            UserKiosk.Remove(kiosk);
            SaveChanges();
        }
    }
}
