/*
 * A kiosk error message text with its type label, both plain strings.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class ErrorMessageKiosk
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }
}
