/*
 * RFID card kinds, with explicit values 0 and 1.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public enum RfidCardType
    {
        RTAS = 0,
        RTK = 1,
    }
}
