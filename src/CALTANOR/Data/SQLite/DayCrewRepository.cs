/*
 * Keeps daily crew selections in SQLite through an Entity Framework context that the repository
 * inherits. Lookups filter by Id, by crew member or by vendor foreman, optionally only rows
 * flagged IsCrewMemberSelected. Saves choose insert or update from the Id alone and commit at
 * once, while removals only mark rows for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Interfaces.Repositories;
using Microsoft.EntityFrameworkCore;

namespace CALTANOR.Data.SQLite
{
    public class DayCrewRepository : CALTANORContext, IDayCrewRepository
    {
        private string path;
        public DayCrewRepository(string databasePath) : base(databasePath)
        {
            path = databasePath;
            Create(databasePath).Dispose();
        }

        public IEnumerable<DayCrew> GetAll()
        {
            return Set<DayCrew>().ToList();
        }

        public DayCrew GetById(Guid id)
        {
            return Set<DayCrew>().FirstOrDefault(x => x.Id.Equals(id));
        }

        /// <summary>
        /// Both sides are compared as text, so crewMemberID must match the stored Guid as it
        /// converts to a string. The first match is returned, or null if there is none.
        /// </summary>
        public DayCrew GetByCrewMemberID(string  crewMemberID)
        {
            return Set<DayCrew>().FirstOrDefault(x => x.CrewMemberId.ToString().Equals(crewMemberID.ToString()) );
        }

        public IEnumerable<DayCrew> GetByVendorForemanId(Guid vendorForemanId)
        {
            return Set<DayCrew>().Where(x => x.VendorForemanId.Equals(vendorForemanId)).ToList();
        }

        public IEnumerable<DayCrew> GetSelectedByVendorForemanId(Guid vendorForemanId)
        {
            return Set<DayCrew>().Where(x => x.VendorForemanId.Equals(vendorForemanId) && x.IsCrewMemberSelected).ToList();
        }

        /// <summary>
        /// Nothing is written here; the row leaves the database only when a later save on this same
        /// instance calls SaveChanges.
        /// </summary>
        public void RemoveDayCrew(DayCrew dayCrew)
        {
            Set<DayCrew>().Remove(dayCrew);
        }

        public void RemoveDayCrewList(IEnumerable<DayCrew> dayCrewList)
        {
            foreach (var dayCrew in dayCrewList)
            {
                RemoveDayCrew(dayCrew);
            }
        }

        /// <summary>
        /// An empty Id means a new row that gets a fresh Guid and CreatedOn before being added. Any
        /// other Id goes through Update, which marks the whole entity modified, so every column
        /// takes the object's values.
        /// </summary>
        public void SaveDayCrew(DayCrew dayCrew)
        {
            if (dayCrew.Id == Guid.Empty)
            {
                dayCrew.Id = Guid.NewGuid();
                dayCrew.CreatedOn = DateTime.Now;
                Set<DayCrew>().Add(dayCrew);
            }
            else
            {
                Update(dayCrew);
            }

            SaveChanges();
        }

        public void SaveDayCrewList(IEnumerable<DayCrew> dayCrewList) 
        {
            // The list is copied first so a caller's lazy sequence is enumerated only once; a
            // failing item is skipped, and no longer tracked, so the rest are still saved.
            foreach (var dayCrew in dayCrewList.ToList())
            {
                try
                {
                    SaveDayCrew(dayCrew);
                }
                catch (Exception)
                {
                    Entry(dayCrew).State = EntityState.Detached;
                }
            }
        }
    }

}
