/*
 * A pair of double values, X and Y, with no unit or range checks.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class Coordinates
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
