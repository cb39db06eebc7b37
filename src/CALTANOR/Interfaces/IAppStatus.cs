/*
 * Lets shared code report app status without knowing the platform mechanism.
 */
namespace CALTANOR.Interfaces
{
    public interface IAppStatus
    {
        void ReportStatus();
    }
}
