/*
 * A foreman row; crew members and day crews point to it through VendorForemanId.
 */
using System;

namespace CALTANOR.Entities
{
    public class VendorForeman
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime CreatedOn { get; set; }
    }
}
