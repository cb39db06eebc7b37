/*
 * Stores kiosk activity records in the SQLite database, acting as its own EF Core context with all
 * of CALTANORContext's tables. Inserts are saved at once, reads come newest first, and Clear
 * empties the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;

namespace CALTANOR.Data.SQLite
{
    public class ActivityKioskRepository : CALTANORContext
    {
        public ActivityKioskRepository(string databasePath) : base(databasePath) { }

        /// <summary>
        /// Saves immediately, so any other pending tracked change in this context is written in the
        /// same call.
        /// </summary>
        public void Insert(ActivityKiosk activity)
        {
            Set<ActivityKiosk>().Add(activity);
            SaveChanges();
        }

        public List<ActivityKiosk> GetAll()
        {
            return Set<ActivityKiosk>().OrderByDescending(x => x.Time).ToList();
        }

        /// <summary>
        /// Creates an unsynchronized record with a fresh GUID string id, x as Longitude and y as
        /// Latitude, then saves it and returns the saved instance.
        /// </summary>
        public ActivityKiosk InsertDefault(Event eventType, DateTime date, double x, double y, string kioskId, string profileManageId, long organizationId)
        {
            ActivityKiosk activity = new ActivityKiosk
            {
                Id = Guid.NewGuid().ToString(),
                Event = eventType,
                Time = date,
                Synchronized = false,
                Longitude = x,
                Latitude = y,
                KioskId = kioskId,
                ProfileManageId = profileManageId,
                OrganizationId = organizationId
            };

            Insert(activity);
            return activity;
        }

        public void Clear()
        {
            var activities = Set<ActivityKiosk>().ToList();

            RemoveRange(activities);
            SaveChanges();
        }
    }
}
