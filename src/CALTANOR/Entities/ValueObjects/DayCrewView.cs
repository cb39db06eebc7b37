/*
 * A display shape for a day crew joined with its member's name and status. ColorStatus turns the
 * Synchronized flag into a color name: true gives White, false gives Yellow, the same as ListItem.
 */
using System;

namespace CALTANOR.Entities.ValueObjects
{
    public class DayCrewView
    {
        public Guid Id { get; set; }

        public Guid VendorForemanId { get; set; }

        public Guid CrewMemberId { get; set; }

        public String CrewMemberName { get; set; }

        public String CrewMemberStatus { get; set; }

        public bool IsCrewMemberSelected { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastUpdate { get; set; }

        public bool Synchronized { get; set; }

        public string ColorStatus => Synchronized ? "White" : "Yellow";
    }
}
