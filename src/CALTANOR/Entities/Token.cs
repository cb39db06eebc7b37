/*
 * A stored hash string with its activation time, keyed by Guid.
 */
using System;

namespace CALTANOR.Entities
{
    public class Token
    {
        public Guid Id { get; set; }

        public String Hash { get; set; }

        public DateTime ActivateDate { get; set; }
    }
}
