/*
 * Holds a kiosk's settings as received in AppKioskSettingsRestResponse. Scan types arrive as
 * strings and are turned into booleans by the Using properties, while mode text is compared
 * against the MODE_ and DEFAULT_MODE_ constants. Both constructors create their nested object, so
 * Data and ScanTypes start non-null.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public class AppKioskSettingsRestResponse
    {
        public KioskConfig Data { get; set; }
        public bool Success { get; set; }
        public System.Collections.Generic.IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    

        public AppKioskSettingsRestResponse()
        {
            Data = new KioskConfig();
        }
    }

    public class ScanTypeKiosAvaliable
    {
        public string IsUsingFingerVein { get; set; }
        public string IsUsingPhotographOfFace { get; set; }
        public string IsUsingQrCode { get; set; }
        public string IsUsingRfid { get; set; }
        public string isOnboardingRfid { get; set; }
    }

    public class KioskConfig
    {
        public KioskConfig()
        {
            ScanTypes = new ScanTypeKiosAvaliable();
        }

        public ScanTypeKiosAvaliable ScanTypes { get; set; }

        /// <summary>
        /// Each KEY_ value equals the name of the property it labels, such as PrimaryScan or
        /// IsUsingRfid.
        /// </summary>
        public const string KEY_PRIMARY_SCAN = "PrimaryScan";
        public const string KEY_COMPANY_NETWORK = "CompanyNetwork";
        public const string KEY_KIOSK_MODE = "KioskMode";
        public const string KEY_DEFAULT_MODE = "DefaultMode";
        public const string KEY_IS_USING_RFID = "IsUsingRfid";
        public const string KEY_IS_USING_QR_CODE = "IsUsingQrCode";
        public const string KEY_IS_USING_FINGER_VEIN = "IsUsingFingerVein";

        public const string MODE_ONBOARDING_TIME_ATTENDANCE = "OnboardingAndTimeAttendance";
        public const string MODE_ONBOARDING_ONLY = "OnboardingOnly";

        public const string DEFAULT_MODE_ONBOARDING = "Onboarding";
        public const string DEFAULT_MODE_TIME_AND_ATTENDANCE = "TimeAttendance";

        /// <summary>
        /// Display texts for the three scan choices; PrimaryScan is a free string and nothing here
        /// checks it against them.
        /// </summary>
        public const string SCAN_TYPE_FINGER = "Finger Vein Scan";
        public const string SCAN_TYPE_RFID = "Id Badge Scan";
        public const string SCAN_TYPE_QR_CODE = "QR Code Scan";

        public string PrimaryScan { get; set; }

        public string KioskMode { get; set; }

        public string DefaultMode { get; set; }

        public string CompanyNetwork { get; set; }


        /// <summary>
        /// Null gives false; otherwise the text is compared case-insensitively through ToLower, so
        /// "True" and "TRUE" give true while "1" or "yes" give false.
        /// </summary>
        public bool UsingRFID => ScanTypes.IsUsingRfid != null && ScanTypes.IsUsingRfid.ToLower() == "true";
        public bool UsingQRCode => ScanTypes.IsUsingQrCode != null && ScanTypes.IsUsingQrCode.ToLower() == "true";
        public bool UsingFingerVein => ScanTypes.IsUsingFingerVein != null && ScanTypes.IsUsingFingerVein.ToLower() == "true";
        public bool UsingPhoto => ScanTypes.IsUsingPhotographOfFace != null && ScanTypes.IsUsingPhotographOfFace.ToLower() == "true";

        /// <summary>
        /// Exact, case-sensitive comparison: "onboardingonly" does not match, and a null KioskMode
        /// gives false.
        /// </summary>
        public bool ModeIsOnboardingOnly => KioskMode == MODE_ONBOARDING_ONLY;

        public bool DefaultModeIsOnboarding => DefaultMode == DEFAULT_MODE_ONBOARDING;

        /// <summary>
        /// False for both null and the empty string.
        /// </summary>
        public bool IsPrimaryScanSet => !string.IsNullOrEmpty(PrimaryScan);
    }
}
