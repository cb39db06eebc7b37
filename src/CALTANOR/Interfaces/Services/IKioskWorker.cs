/*
 * Creates a worker from device user data and returns a string.
 */
using  CALTANOR.Entities.ValueObjects;

namespace CALTANOR.Interfaces.Services
{
    public interface IKioskWorker
    {
        string CreateWorker(DeviceUserData deviceUserData);
    }
}
