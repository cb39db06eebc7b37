/*
 * Stores typed settings as strings in Xamarin.Essentials SecureStorage and moves a few known keys
 * out of plain Preferences. GetAsync and SetAsync treat bool and Guid specially, converting them
 * to and from their string form. Other types pass through as strings.
 * BackUpAndRemoveOldPreferencesData copies the endpoint, the first-use flag, API_PM and the flag
 * keyed by the last activated PIN into secure storage, then clears all preferences.
 */
using CALTANOR.Shared;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FentaZa.Core.Utilities
{
    public class PreferencesHelper<T>
    {
        public static async Task BackUpAndRemoveOldPreferencesData()
        {
            if (Preferences.ContainsKey("API_ENDPOINT"))
                await PreferencesHelper<string>.SetAsync("API_ENDPOINT", Preferences.Get("API_ENDPOINT", string.Empty));

            if (Preferences.ContainsKey("FirstUse"))
                await PreferencesHelper<bool>.SetAsync("FirstUse", Preferences.Get("FirstUse", true));

            if (Preferences.ContainsKey("API_PM"))
                await PreferencesHelper<string>.SetAsync("API_PM", Preferences.Get("API_PM", string.Empty));

            var pin = App.TokenService().GetLastActivatedPin();
            // The PIN's own code is the key, and it is copied only when a PIN exists and
            // Preferences holds that key.
            if (pin != null)
            {
                if (Preferences.ContainsKey(pin.PinCode))
                    await PreferencesHelper<bool>.SetAsync(pin.PinCode, Preferences.Get(pin.PinCode, true));
            }
            // Clear runs only after every copy has been awaited. If a copy throws, Clear is not
            // reached and the old values stay.
            Preferences.Clear();
        }

        public static async Task<T> GetAsync(string key, T defaultValue)
        {
            var value = await SecureStorage.GetAsync(key);

            // The type is chosen from defaultValue. For bool, a stored "True" is parsed by
            // bool.Parse. A missing key, read as null, returns defaultValue unchanged.
            if (defaultValue is bool)
            {
                return (value != null) ? (T)Convert.ChangeType(bool.Parse(value), typeof(T)) : defaultValue;
            }
            else if (defaultValue is Guid)
            {
                return (value != null) ? (T)Convert.ChangeType(new Guid(value), typeof(T)) : defaultValue;
            }

            // For other types, ChangeType converts the stored string, for example "42" to 42 when
            // T is int. When T is string, the value is returned as stored.
            return (value != null) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
        }

        public static async Task SetAsync(string key, T value)
        {
            if (value is bool)
            {
                var boolVal = (bool)(object)value;
                await SecureStorage.SetAsync(key, boolVal.ToString());
            }
            else if (value is Guid)
            {
                var guidVal = (Guid)(object)value;
                await SecureStorage.SetAsync(key, guidVal.ToString());
            }
            else
            {
                // Values that are neither bool nor Guid are cast to string, so T must be string
                // here or the cast throws InvalidCastException.
                await SecureStorage.SetAsync(key, (string)(object)value);
            }   
        }
    }
}
