/*
 * A crew member row, linked to a foreman only by the VendorForemanId value, with no navigation
 * property.
 */
using System;
using SQLite.Net.Attributes;

namespace CALTANOR.Entities
{
    public class CrewMember
    {

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime CreatedOn { get; set; }

        public Guid VendorForemanId { get; set; }

    }
}
