/*
 * PIN storage. Save and read-latest come in both blocking and async forms, alongside a kiosk-PIN
 * check and a removal call.
 */
using CALTANOR.Entities;
using System.Threading.Tasks;

namespace CALTANOR.Interfaces
{
    public interface IPinRepository
    {       
        void SavePin(Pin pin);
        Task SavePinAsync(Pin pin);

        Pin GetLastActivatePin();
        Task<Pin> GetLastActivatePinAsync();

        bool IsKioskPin();

        void removePin();
    }
}
