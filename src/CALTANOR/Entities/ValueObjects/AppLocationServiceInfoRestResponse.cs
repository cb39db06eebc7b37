/*
 * A response envelope carrying one LocationInfo as Data, with a success flag and error messages.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class AppLocationServiceInfoRestResponse
    {
        public bool Success { get; set; }
        public LocationInfo Data { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }
}
