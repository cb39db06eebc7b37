/*
 * The generic form of the response envelopes here; TData must be a reference type.
 */
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class InternalRestResponse<TData> where TData : class
    {
        public bool Success { get; set; }
        public TData Data { get; set; }

        public IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }
}
