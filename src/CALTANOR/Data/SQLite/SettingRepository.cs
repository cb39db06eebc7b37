using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using Microsoft.EntityFrameworkCore;

namespace CALTANOR.Data.SQLite
{
    /// <summary>
    /// Holds whole database and provide functions to get and save entitites
    /// </summary>
    public class SettingRepository : CALTANORContext
    {
        /// <summary>
        /// Settings are key/value strings, one row per key.
        /// </summary>
        public SettingRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
        }

        /// <summary>
        /// Get or Set the setting value with the given key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Set(string key, string value)
        {
            // Key comparison follows the database collation; a null key matches only rows with a
            // null key.
            var setting = Settings.FirstOrDefault(x => x.Key == key);
            if (setting == null)
            {
                setting = new AppSetting { Key = key, Value = value };
                this.Add(setting);
            }
            else
            {
                setting.Value = value;
                this.Update(setting);
            }

            // Only the save is guarded; a failure returns false while the added or changed entity
            // stays tracked in this context.
            try
            {
                SaveChanges();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the value of the given key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Get(string key)
        {
            var setting = Settings.FirstOrDefault(x => x.Key == key);
            // Null means the key is missing, or its stored value is null; the two cases cannot be
            // told apart here.
            return setting != null ? setting.Value : null;
        }

        /// <summary>
        /// Returns the value of the given key or default value if the key does not exists
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string Get(string key, string defaultValue)
        {
            // A key stored with a null value also yields defaultValue.
            return Get(key) ?? defaultValue;
        }

        /// <summary>
        /// Remove the key value from the settings
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>

        public bool Remove(string key)
        {
            var setting = Settings.FirstOrDefault(x => x.Key == key);
            if (setting != null)
            {
                Settings.Remove(setting);
                SaveChanges();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each setting is removed and saved one at a time, so a failure leaves the later settings
        /// in place.
        /// </summary>
        public void ClearData()
        {
            if (Settings != null) 
            {
                var deleteList = Settings.ToList();
                foreach (var setting in deleteList)
                {
                    if (setting != null) 
                    {
                        Settings.Remove(setting);
                        SaveChanges();
                    }
                }
            }
        }
    }
}
