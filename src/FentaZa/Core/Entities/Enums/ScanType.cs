/*
 * Scan methods, with explicit values 10, 20 and 30.
 */
namespace FentaZa.Core.Entities.Enums
{
    public enum ScanType
    {
        Rfid = 10,
        QrCode = 20,
        FingerPrint = 30,
    }
}
