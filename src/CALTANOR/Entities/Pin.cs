/*
 * A PIN code with its activation time; its Id key is set explicitly in CALTANORContext.
 */
using System;
using SQLite.Net.Attributes;

namespace CALTANOR.Entities
{
    public class Pin
    {
        public Guid Id { get; set; }

        public string PinCode { get; set; }

        public DateTime ActivateDate { get; set; }
    }
}
