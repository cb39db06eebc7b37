/*
 * Reads and inserts vendor foremen in SQLite through the Entity Framework context that the
 * repository inherits; a lookup by Id returns null when none matches.
 */
using System;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Interfaces.Repositories;

namespace CALTANOR.Data.SQLite
{
    public class VendorForemanRepository : CALTANORContext, IVendorForemanRepository
    {
        public VendorForemanRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
        }

        public VendorForeman GetByVendorForemanId(Guid vendorForemanId)
        {
            return VendorForemans.FirstOrDefault(x => x.Id.Equals(vendorForemanId));
        }

        public void SaveVendorForeman(VendorForeman vendorForeman)
        {
            // Only an empty Id inserts; for any other Id the call just commits what this context
            // already tracks.
            if (vendorForeman.Id == Guid.Empty)
            {
                vendorForeman.Id = Guid.NewGuid();
                vendorForeman.CreatedOn = DateTime.Now;
                VendorForemans.Add(vendorForeman);
            }

            SaveChanges();
        }
    }
}
