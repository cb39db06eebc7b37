/*
 * Position lookup and a location-settings prompt; the Android implementation returns X =
 * longitude, Y = latitude.
 */
using CALTANOR.Entities.ValueObjects;

namespace CALTANOR.Interfaces
{
    public interface IGeoLocationHelper
    {
        Coordinates GetCoordinatesXY(bool isFirstTime);
        void OpenSettings();
    }
}
