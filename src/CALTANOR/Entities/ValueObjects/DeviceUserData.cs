/*
 * A device-side user record with lowercase property names, so the JSON keys match as written. It
 * nests arrays of locations and companies, each an id and name, along with kiosk group names,
 * numeric badge codes and optional image bytes.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class DeviceUserData
    {
        public string id { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string middlename { get; set; }
        public string FingerPrintIdentity { get; set; }
        public string[] kioskgroups { get; set; }
        public locations[] locations { get; set; }
        public companies[] companies { get; set; }
        public long facilitycode { get; set; }
        public long rfid { get; set; }
        public long SyncId { get; set; }
        public byte[] imageData { get; set; }
    }

    public class locations
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class companies
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
