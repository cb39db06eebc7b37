/*
 * One flat list of every kind of device response: build info, finger placement feedback, errors,
 * command acknowledgements and events such as scans and NFC reads. Values are implicit, so a
 * member's number is its position in the list, and reordering changes every value after it.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public enum DeviceResponseType
    {
        /// <summary>
        /// BUILD_DATE_INFO is 0, so an unset or default DeviceResponseType value reads as
        /// BUILD_DATE_INFO.
        /// </summary>
        BUILD_DATE_INFO,
        ERROR,
        MOVE_NO_FINGER,
        MOVE_FINGER_UP,
        MOVE_FINGER_DOWN,
        MOVE_FINGER_LEFT,
        MOVE_FINGER_RIGHT,
        PRESS_HARDER,
        REMOVE_FINGER,
        OK,
        BAD_REQUEST,
        UNKNOWN_ERROR,
        NO_USB,
        USB_FAILED_TO_CONNECT,
        USB_DISCONNECTED,
        USB_NOT_SUPPORTED,
        USB_PERMISSION_NOT_GRANTED,
        BARCODE_COMMAND_FAILED,
        NO_TEMPLATE_MATCH_FOUND,
        FINGERPRINT_ENROLLMENT_FAILED,
        FINGERPRINT_IDENTIFY_FAILED,
        FINGERPRINT_DELETE_FAILED,
        BARCODE_ENABLE_SCAN,
        ON_BARCODE_SCAN,
        BARCODE_DISABLE_SCAN,
        ON_FINGERPRINT_IDENTIFY,
        ON_FINGERPRINT_ENROLL,
        ON_NFC_CARD_READ,
        FINGERPRINT_DISABLE,
        GET_HW_ID,
        SET_HW_ID,
        NEO_ADMIN_ENABLE,
        NEO_ADMIN_DISABLE,
        FINGERPRINT_DELETE,
        FINGERPRINT_ADD,
        ON_FINGERPRINT_ADD,
        SET_SKIP_IMAGES_COUNT,
        FINGERPRINT_IMAGE_DISABLE
    }
}
