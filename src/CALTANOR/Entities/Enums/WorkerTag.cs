/*
 * Worker roles, with explicit values 10, 20 and 30.
 */
namespace CALTANOR.Entities.Enums
{
    public enum WorkerTag
    {
        IndividualEmployee=10,
        VendorForeman=20,
        CrewEmployee=30
    }
}
