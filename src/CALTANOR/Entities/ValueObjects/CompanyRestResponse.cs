/*
 * A response envelope whose Data is a list of companies, with a success flag and error messages.
 */
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class CompanyRestResponse
    {
        public bool Success { get; set; }
        public List<Company> Data { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }
}
