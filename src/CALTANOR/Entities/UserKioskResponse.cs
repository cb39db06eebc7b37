/*
 * Two parallel shapes of a kiosk worker: UserKioskResponse with a string Id and a List of
 * organizations, and UserKiosk, stored in the UserKiosk table, with a Guid Id and an IEnumerable.
 * Message sits beside the worker fields in both.
 */
using System;
using System.Collections.Generic;
using FentaZa.Core.Entities;

namespace CALTANOR.Entities
{
    public class UserKioskResponse
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public long Rfid { get; set; }
        public long FacilityCode { get; set; }
        public string FingerPrintIdentity { get; set; }
        public long SyncId { get; set; }
        public bool Active { get; set; }

        public string Message { get; set; }
        public List<OrganizationWorkerKiosk> Organizations { get; set; }
    }

    /// <summary>
    /// Same fields as UserKioskResponse, so moving data between them means converting Id from
    /// string to Guid.
    /// </summary>
    public class UserKiosk
    {
        [SQLite.Net.Attributes.PrimaryKey]
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public long Rfid { get; set; }
        public long FacilityCode { get; set; }
        public string FingerPrintIdentity { get; set; }
        public long SyncId { get; set; }
        public bool Active { get; set; }

        public string Message { get; set; }
        public IEnumerable<OrganizationWorkerKiosk> Organizations { get; set; }
    }
}
