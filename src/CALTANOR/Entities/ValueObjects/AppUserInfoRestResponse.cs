/*
 * A response envelope carrying one UserInfo as Data, plus a success flag and errors.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class AppUserInfoRestResponse
    {
        public bool Success { get; set; }
        public UserInfo Data { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }
}
