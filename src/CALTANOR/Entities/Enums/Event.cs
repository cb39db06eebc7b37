/*
 * Direction of an event, with explicit values 10 for In and 20 for Out.
 */
namespace CALTANOR.Entities.Enums
{
    public enum Event
    {
        In=10,
        Out=20
    }
}
