/*
 * A numeric value paired with a display text, carried as the Data of a location response.
 */
namespace CALTANOR.Entities
{
    public class LocationInfo
    {

        public int value { get; set; }
        public string text { get; set; }
    }
}
