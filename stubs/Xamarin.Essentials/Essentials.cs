// Stand-in for Xamarin.Essentials: Preferences and FileSystem.AppDataDirectory, kept in the
// stand-in device's storage, one plain folder (ELVENIX_DEVICE points it elsewhere).
using System;
using System.Collections.Generic;
using System.IO;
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

        static string StoreFile => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var store = Load();
                store[key] = value;
                File.WriteAllText(StoreFile, JsonConvert.SerializeObject(store));
            }
        }

        static Dictionary<string, string> Load()
        {
            return File.Exists(StoreFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StoreFile))
                : new Dictionary<string, string>();
        }
    }
}
