/*
 * Data holders for kiosk settings: a success flag, error messages, and a config with mode names
 * and scan-type options, all kept as strings.
 */
using CALTANOR.Entities.ValueObjects;
using System.Collections.Generic;

namespace FentaZa.Core.helper
{
    public class KioskSettings2
    {
        /// <summary>
        /// The constructors pre-create Data and ScanTypes, so Data.ScanTypes can be read without
        /// null checks unless a caller assigns null; ErrorMessages starts out null.
        /// </summary>
        public KioskSettings2()
        {
            this.Data = new KioskConfig2();
        }

        public KioskConfig2 Data { get; set; }
        public bool Success { get; set; }
        public IEnumerable<AppRestReponseError> ErrorMessages { get; set; }
    }

    public class ScanTypeKiosAvaliable2
    {
        public string IsUsingFingerVein { get; set; }
        public string IsUsingPhotographOfFace { get; set; }
        public string IsUsingQrCode { get; set; }
        public string IsUsingRfid { get; set; }
        public string isOnboardingRfid { get; set; }
    }

    public class KioskConfig2
    {
        public KioskConfig2()
        {
            this.ScanTypes = new ScanTypeKiosAvaliable2();
        }
        public ScanTypeKiosAvaliable2 ScanTypes { get; set; }
        public string PrimaryScan { get; set; }
        public string KioskMode { get; set; }
        public string DefaultMode { get; set; }
        public string CompanyNetwork { get; set; }
    }
}
