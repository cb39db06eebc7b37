/*
 * Describes a user and, through CrewWorkers, the nested workers of that user's crew. WorkerTag
 * holds a raw integer and WorkerTagResult casts it to the WorkerTag enum.
 */
using System;
using System.Collections.Generic;
using CALTANOR.Entities.Enums;

namespace CALTANOR.Entities
{
    public class UserInfo
    {
        public Guid Id { get; set; }

        public String TrackWorkerId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name { get; set; }

        public int OrganizationId { get; set; }

        public int WorkerTag { get; set; }

        /// <summary>
        /// The cast doesn't check the range: an integer with no matching member yields an unnamed
        /// enum value.
        /// </summary>
        public WorkerTag WorkerTagResult => (WorkerTag)WorkerTag;

        public bool HasMobileAccess { get; set; }

        public string ForemanCrewName { get; set; }

        public string Email { get; set; }

        public IEnumerable<UserInfo> CrewWorkers { get; set; }

        public bool IsSynchronized { get; set; }

        public string ProfileManageId { get; set; }
    }
}
