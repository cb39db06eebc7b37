/*
 * The untyped response envelope, with Data as object, and the error record shared by the envelopes
 * here: field name, current value and message.
 */
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class AppRestReponseError
    {
        public string FieldName { get; set; }

        public string CurrentValue { get; set; }

        public string Message { get; set; }
    }

    public class AppRestResponse
    {
        public bool Success { get; set; }

        public object Data { get; set; }

        public IEnumerable<AppRestReponseError> ErrorMessages { get; set; }

    }
}
