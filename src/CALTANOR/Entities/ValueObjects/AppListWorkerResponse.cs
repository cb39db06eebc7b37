/*
 * A response envelope whose Data is a list of kiosk workers in UserKioskResponse form, with a
 * success flag and errors.
 */
using System.Collections.Generic;
using CALTANOR.Entities.Enums;

namespace CALTANOR.Entities.ValueObjects
{
    public class AppListWorkerResponse
    {
        public bool Success { get; set; }
        public List<UserKioskResponse> Data { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }
}
