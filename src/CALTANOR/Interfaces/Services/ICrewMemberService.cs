/*
 * Service-level query for crew members belonging to one vendor foreman.
 */
using CALTANOR.Entities;
using CALTANOR.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace CALTANOR.Interfaces.Services
{
    public interface ICrewMemberService
    {
        IEnumerable<CrewMember> GetByVendorForemanId(Guid vendorForemanId);
    }
}
