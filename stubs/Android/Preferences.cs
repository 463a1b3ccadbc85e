// Stands in for Xamarin.Android's Android.Preferences.PreferenceManager and the default shared preferences:
// string values kept in shared_prefs.json in the device's storage (DeviceHost.Home).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new FilePreferences();

        private class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            private static readonly object sync = new object();
            private readonly Dictionary<string, string> edits = new Dictionary<string, string>();

            private static string FilePath => Path.Combine(Stubs.DeviceHost.Home, "shared_prefs.json");

            private static Dictionary<string, string> Load() => File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

            public string GetString(string key, string defValue)
            {
                lock (sync) return Load().TryGetValue(key, out var value) ? value : defValue;
            }

            public ISharedPreferencesEditor Edit() => new FilePreferences();

            /// <summary>
            /// A null value is stored as null here, while Android's putString with null removes the
            /// key.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                edits[key] = value;
                return this;
            }

            public void Apply()
            {
                lock (sync)
                {
                    var values = Load();
                    foreach (var edit in edits)
                    {
                        values[edit.Key] = edit.Value;
                    }
                    // Writes the file before returning; Android's Apply updates memory at once and
                    // writes to disk in the background.
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                }
            }
        }
    }
}
