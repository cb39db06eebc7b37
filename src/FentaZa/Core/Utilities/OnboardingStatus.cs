/*
 * Plain data holders for kiosk onboarding. The status record carries the QR code, user name,
 * photo, badge time and badge flags, plus a set of fingerprint steps. Separate classes hold the
 * details of one fingerprint step and of one RFID card reading.
 */
using System;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;

namespace FentaZa.Core.Utilities
{
    public class OnboardingStatus
    {
        public string QrCode { get; set; }
        public string UserName { get; set; }
        public FingerPrintStep[] FingerPrintStep { get; set; }
        public string Photo { get; set; }

        public DateTime TimeBadged { get; set; }

        public bool isBageIN { get; set; }

        public bool isBagedStatusOK { get; set; }

        public OnboardingStatus()
        {
            // Creates three non-null steps, so callers can use indexes 0 to 2 without null checks
            // unless the property is later replaced.
            FingerPrintStep = new FingerPrintStep[3];
            FingerPrintStep[0] = new FingerPrintStep();
            FingerPrintStep[1] = new FingerPrintStep();
            FingerPrintStep[2] = new FingerPrintStep();
        }
    }

    public class FingerPrintStep
    {
        public int Step { get; set; }
        public string FingerPrintImage { get; set; }
        public bool Finish { get; set; }
        public string Status { get; set; }
    }

    public class RfidStep
    {
        public long FacilityCode { get; set; }
        public long TagId { get; set; }
        public RfidCardType CardType { get; set; }
    }
}
