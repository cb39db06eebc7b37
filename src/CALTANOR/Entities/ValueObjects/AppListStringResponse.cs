/*
 * A response envelope of a success flag, a list of strings as Data, and any error messages.
 */
using System;
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class AppListStringResponse
    {
        public bool Success { get; set; }
        public List<String> Data { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }

    }
}
