/*
 * Outcomes of a token request, with explicit values 100 to 700 in steps of 100.
 */
namespace CALTANOR.Entities.Enums
{
    public enum TokenRequestStatus
    {
        Valid=100,
        ValidKiosk=200,
        Invalid=300,
        Expired=400,
        ConnectionBroken=500,
        Error=600,
        InvalidUserNameOrPassword=700,
    }
}
