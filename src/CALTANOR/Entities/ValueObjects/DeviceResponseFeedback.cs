/*
 * Finger placement feedback, numbered from 0. MOVE_NO_FINGER is 0 here but 2 in
 * DeviceResponseType.
 */
namespace CALTANOR.Entities.ValueObjects
{
    public enum DeviceResponseFeedback
    {
        MOVE_NO_FINGER,
        MOVE_FINGER_UP,
        MOVE_FINGER_DOWN,
        MOVE_FINGER_LEFT,
        MOVE_FINGER_RIGHT,
        PRESS_HARDER,
        REMOVE_FINGER,
        OK,
        ENROLL_OK,
        MOVE_LATENT,
        FINGER_OK
    }

}
