/*
 * Day crew storage, laid out like the crew member repository. It adds a query for only the
 * selected entries of a foreman, and a lookup by crew member id that takes a string rather than a
 * Guid.
 */
using System;
using System.Collections.Generic;

using CALTANOR.Entities;

namespace CALTANOR.Interfaces.Repositories
{
    public interface IDayCrewRepository
    {
        IEnumerable<DayCrew> GetAll();
        DayCrew GetById(Guid id);
        DayCrew GetByCrewMemberID(string crewMemberID);
        IEnumerable<DayCrew> GetByVendorForemanId(Guid vendorForemanId);

        IEnumerable<DayCrew> GetSelectedByVendorForemanId(Guid vendorForemanId);
        void SaveDayCrew(DayCrew dayCrew);
        void SaveDayCrewList(IEnumerable<DayCrew> dayCrewList);
        
        void RemoveDayCrew(DayCrew dayCrew);
        void RemoveDayCrewList(IEnumerable<DayCrew> dayCrewList);
    }
}
