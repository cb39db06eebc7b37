/*
 * Service-level query for day crew of one vendor foreman.
 */
using System;
using System.Collections.Generic;
using CALTANOR.Entities;

namespace CALTANOR.Interfaces.Services
{
    public interface IDayCrewService
    {
        IEnumerable<DayCrew> GetByVendorForemanId(Guid vendorForemanId);
    }
}
