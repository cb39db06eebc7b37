/*
 * Saves a day-crew list through DayCrewRepository into a temporary database, then reads it back
 * with a fresh repository.
 */
using System;
using System.IO;
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using Xunit;

namespace CALTANOR.Tests
{
    /// <summary>The local database the day crew pages save through.</summary>
    public class DataTests
    {
        [Fact]
        public void A_day_crew_row_that_fails_to_save_does_not_stop_the_rest_of_the_list()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("caltanor-").FullName, "data.db");
            // missing has an Id but no CrewMemberId; added has a CrewMemberId but no Id set.
            var missing = new DayCrew { Id = Guid.NewGuid(), Details = "No activities yet" };
            var added = new DayCrew { CrewMemberId = Guid.NewGuid(), Details = "No activities yet" };

            new DayCrewRepository(path).SaveDayCrewList(new[] { missing, added });

            // Exactly one row must come back, and it must carry added's Id as read after the save.
            Assert.Equal(added.Id, Assert.Single(new DayCrewRepository(path).GetAll()).Id);
        }
    }
}
