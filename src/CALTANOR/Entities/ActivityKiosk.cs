/*
 * Plain data record of an event captured at a kiosk. It carries kiosk, profile and organization
 * identifiers instead of user fields, alongside time, position and a synchronized flag.
 */
namespace CALTANOR.Entities
{
    using System;
    using CALTANOR.Entities.Enums;
    using CALTANOR.Entities.Interfaces;

    public class ActivityKiosk : IEntityBase
    {
       

        public string Id { get; set; }

        public DateTime Time { get; set; }

        public Event Event { get; set; }

        public bool Synchronized { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public string KioskId { get; set; }

        public string ProfileManageId { get; set; }


        public long OrganizationId { get; set; }
         
        
    }
}
