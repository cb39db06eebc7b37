/*
 * Holds three static boolean properties, so each value is shared process-wide.
 */
namespace CALTANOR.Services
{
    public class PinService
    {
        public static bool IsKiosk { get; set; }

        public static bool IsAutenticated { get; set; }

        public static bool IsVendorForeman { get; set; }
    }
}
