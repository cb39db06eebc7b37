/*
 * Device error kinds, implicitly numbered from 0. Many names also appear in DeviceResponseType
 * with different numbers: NO_USB is 0 here but 12 there. Converting between the two enums must
 * therefore go by name, not by numeric cast.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public enum DeviceResponseErrorType
    {
        NO_USB,
        USB_FAILED_TO_CONNECT,
        USB_FAILED_TO_DISCONNECT,
        USB_DISCONNECTED,
        USB_NOT_SUPPORTED,
        USB_PERMISSION_NOT_GRANTED,
        BARCODE_COMMAND_FAILED,
        FINGERPRINT_SCAN_DISRUPTED,
        NO_TEMPLATE_MATCH_FOUND,
        FINGERPRINT_ENROLLMENT_FAILED,
        FINGERPRINT_IDENTIFY_FAILED,
        FINGERPRINT_DELETE_FAILED,
        FINGERPRINT_DELETE_ALL_FAILED,
        FINGERPRINT_READ_TEMPLATE_FAILED,
        FINGERPRINT_ADD_TEMPLATE_FAILED,
        FINGERPRINT_COMMAND_FAILED,
        PI_HAT_NOT_FOUND,
        UNKNOWN_ERROR,
        BAD_REQUEST,
    }
}
