/*
 * A company with a lowercase id and a list of kiosk error messages, each a type and message.
 */
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class Company
    {
        public long id { get; set; }
        public string Name { get; set; }

        public virtual List<ErrorMessageKiosk> kioskErrorMessages { get; set; }
    }
}
