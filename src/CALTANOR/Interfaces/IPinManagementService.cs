/*
 * Asynchronously resolves a service string from a PIN code.
 */
using System.Threading.Tasks;
namespace CALTANOR.Interfaces
{
    public interface IPinManagementService
    {
        Task<string> GetServiceByPinCode(string pin);
    }
}
