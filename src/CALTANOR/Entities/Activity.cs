/*
 * Plain data record of one user's event at a given time and position, with a flag for whether it
 * has been synchronized; it holds no logic.
 */
namespace CALTANOR.Entities
{
    using System;
    using CALTANOR.Entities.Enums;
    using CALTANOR.Entities.Interfaces;

    public class Activity : IEntityBase
    {
        public string Id { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public DateTime Time { get; set; }

        public Event Event { get; set; }

        public bool Synchronized { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
