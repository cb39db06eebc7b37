/*
 * Groups the PIN code with the server URL, device id and kiosk id as plain strings.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class DevicePinData
    {
        public string Id { get; set; }
        public string PinCode { get; set; }
        public string ServerUrl { get; set; }
        public string DeviceId { get; set; }
        public string KioskId { get; set; }
    }
}
