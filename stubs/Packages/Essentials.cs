// Stand-in for Xamarin.Essentials Preferences and SecureStorage (the served 1.8.1 throws off a
// phone): each store is a JSON file in the app's files folder, so values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    sealed class FileStore
    {
        readonly string _name;
        Dictionary<string, string> _values;

        public FileStore(string name) { _name = name; }

        string Path => System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, _name);

        public T Use<T>(Func<Dictionary<string, string>, T> action, bool save = false)
        {
            lock (this)
            {
                _values ??= File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();
                var result = action(_values);
                if (save)
                    File.WriteAllText(Path, JsonSerializer.Serialize(_values));
                return result;
            }
        }
    }

    public static class Preferences
    {
        static readonly FileStore Store = new FileStore("preferences.json");

        public static bool ContainsKey(string key) => Store.Use(v => v.ContainsKey(key));

        public static string Get(string key, string defaultValue) => Store.Use(v => v.TryGetValue(key, out var value) ? value : defaultValue);

        public static bool Get(string key, bool defaultValue) => Store.Use(v => v.TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue);

        public static void Clear() => Store.Use(v => { v.Clear(); return 0; }, save: true);
    }

    public static class SecureStorage
    {
        static readonly FileStore Store = new FileStore("secure_storage.json");

        public static Task<string> GetAsync(string key)
            => Task.FromResult(Store.Use(v => v.TryGetValue(key, out var value) ? value : null));

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Values are written as plain text into secure_storage.json in this stub, unlike
            // Xamarin.Essentials, which encrypts them with a key kept in the Android KeyStore
            // before storing them.
            Store.Use(v => v[key] = value, save: true);
            return Task.CompletedTask;
        }
    }
}
