// Stand-in for Xamarin.Essentials: Preferences, SecureStorage and FileSystem.AppDataDirectory, kept
// in the stand-in device's storage, one plain folder (ELVENIX_DEVICE points it elsewhere). A device
// encrypts SecureStorage with a key of its keystore; the stand-in device has none and keeps it apart,
// in a file of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("ELVENIX_DEVICE") ?? Path.Combine(Path.GetTempPath(), "elvenix-device")).FullName;
    }

    public static class Preferences
    {
        static readonly object _lock = new object();

        public static string Get(string key, string defaultValue) => Get("preferences.json", key, defaultValue);

        public static void Set(string key, string value) => Set("preferences.json", key, value);

        internal static string Get(string file, string key, string defaultValue)
        {
            lock (_lock)
            {
                return Load(file).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        internal static void Set(string file, string key, string value)
        {
            lock (_lock)
            {
                var store = Load(file);
                store[key] = value;
                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, file), JsonConvert.SerializeObject(store));
            }
        }

        static Dictionary<string, string> Load(string file)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, file);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get("securestorage.json", key, null));

        public static Task SetAsync(string key, string value)
        {
            Preferences.Set("securestorage.json", key, value);
            return Task.CompletedTask;
        }
    }
}
