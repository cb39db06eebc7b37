/*
 * A day crew row tying a crew member to a foreman by Guid values. ActivityRepository overwrites
 * Details with a fixed text when it purges old synchronized activities.
 */
using System;
using SQLite.Net.Attributes;

namespace CALTANOR.Entities
{
    public class DayCrew
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Details { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastUpdate { get; set; }

        public Guid VendorForemanId { get; set; }

        public Boolean IsCrewMemberSelected { get; set; }

        public Guid CrewMemberId { get; set; }
    }
}
