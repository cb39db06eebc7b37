/*
 * Keeps user activity records in SQLite: inserts save at once, queries return newest first, and
 * old synchronized rows can be purged. Purging also touches day crew records through
 * App.DayCrewService(), resetting each matched crew's Details before the activities are deleted in
 * a single save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Entities.Enums;
using CALTANOR.Shared;

namespace CALTANOR.Data.SQLite
{
    public class ActivityRepository : CALTANORContext
    {
        public ActivityRepository(string databasePath) : base(databasePath) { }

        public void Insert(Activity activity)
        {
            Set<Activity>().Add(activity);
            SaveChanges();
        }

        public List<Activity> GetAll()
        {
            return Set<Activity>().OrderByDescending(x => x.Time).ToList();
        }

        /// <summary>
        /// Returns only rows not yet marked Synchronized, newest first; filtering after ordering
        /// keeps that order.
        /// </summary>
        public List<Activity> GetAllNew()
        {
            return Set<Activity>().OrderByDescending(x => x.Time).Where(x => !x.Synchronized).ToList();
        }

        public List<Activity> GetByUserId(string userId)
        {
            return Set<Activity>().Where(x => x.UserId == userId).OrderByDescending(x => x.Time).ToList();
        }

        /// <summary>
        /// Uses the current local time and leaves UserId unset; x is stored as Longitude, y as
        /// Latitude.
        /// </summary>
        public void InsertDefault(Event eventType, double x, double y)
        {
            Insert(new Activity
            {
                Id = Guid.NewGuid().ToString(),
                Event = eventType,
                Time = DateTime.Now,
                Synchronized = false,
                Longitude = x,
                Latitude = y
            });
        }

        public void InsertDefault(Event eventType, DateTime date, string userId, double x, double y)
        {
            var activity = new Activity
            {
                Id = Guid.NewGuid().ToString(),
                UserId = userId,
                Event = eventType,
                Time = date,
                Synchronized = false,
                Longitude = x,
                Latitude = y
            };

            Insert(activity);
        }

        public void Clear()
        {
            var activities = Set<Activity>().ToList();

            RemoveRange(activities);
            SaveChanges();
        }

        public void RemoveSyncedActivitiesOlderThanGivenDays(int days)
        {
            // With days = 7 the cutoff is now minus seven days. Only each row's date at midnight
            // is compared, so an activity later on the cutoff's own calendar day still matches.
            var olderThanGivenDays = DateTime.Now.AddDays(-days);
            var activities = Set<Activity>()
                .Where(x => x.Synchronized && x.Time.Date < olderThanGivenDays)
                .ToList();

            // Nothing to purge, so this returns before any crew update or SaveChanges.
            if (!activities.Any())
                return;

            foreach (var a in activities)
            {
                // The lookup and save run once per activity, so a UserId that appears several
                // times resets its crew several times.
                var crew = App.DayCrewService().DayCrewRepository.GetByCrewMemberID(a.UserId);
                if (crew != null)
                {
                    crew.Details = "No activities yet";
                    App.DayCrewService().DayCrewRepository.SaveDayCrew(crew);
                }
            }

            RemoveRange(activities);
            SaveChanges();
        }
    }
}
