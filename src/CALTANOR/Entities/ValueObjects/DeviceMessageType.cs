/*
 * Commands and events exchanged with the scanner and fingerprint device. Values are implicit and
 * start at 0 in declaration order, so inserting a member in the middle renumbers every later
 * member and shifts anything that relies on the numbers.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public enum DeviceMessageType
    {
        BARCODE_ENABLE_SCAN,
        BARCODE_DISABLE_SCAN,
        ON_BARCODE_SCAN,
        FINGERPRINT_ENABLE_IDENTIFY,
        ON_FINGERPRINT_IDENTIFY,
        FINGERPRINT_ENABLE_ENROLL,
        ON_FINGERPRINT_ENROLL,
        FINGERPRINT_DISABLE,
        FINGERPRINT_ADD,
        FINGERPRINT_DELETE,
        FINGERPRINT_DELETE_ALL,
        FINGERPRINT_READ_ALL,
        FINGERPRINT_IMAGE_DISABLE,
        GET_HW_ID,
        SET_HW_ID,
        ERROR,
        SET_SKIP_IMAGES_COUNT
    }
}
