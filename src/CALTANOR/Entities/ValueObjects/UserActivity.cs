/*
 * An activity in transfer form: time, longitude and latitude are strings and Event is a raw
 * integer.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class UserActivity
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Time { get; set; }
        public int Event { get; set; }
        public string Longitude { get; set; }
        public string Latitude { get; set; }
    }
}
