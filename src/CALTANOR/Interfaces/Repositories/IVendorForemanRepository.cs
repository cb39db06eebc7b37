/*
 * Saves a vendor foreman and looks one up by Guid.
 */
using System;

using CALTANOR.Entities;

namespace CALTANOR.Interfaces.Repositories
{
    public interface IVendorForemanRepository
    {
        void SaveVendorForeman(VendorForeman vendorForeman);
        VendorForeman GetByVendorForemanId(Guid vendorForemanId);
    }
}
