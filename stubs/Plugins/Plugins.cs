// Stands in for Plugin.Media, Plugin.Permissions, Plugin.CurrentActivity, Xamarin.Essentials (Launcher, SecureStorage)
// and Matcha.BackgroundService: only the calls the app makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Stubs;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear
    }

    // Only Directory matters here: the device's picture is kept as it is.
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    // The device's camera (`photo FILE`) gives a picture; it is stored under Home/Pictures/<Directory>, named as the
    // plugin does (IMG_yyyyMMdd_HHmmss, _1, _2... when taken). No file means the user cancelled: null.
    public class MediaImplementation
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = await DeviceHost.OpenCamera();
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            var directory = Path.Combine(DeviceHost.Home, "Pictures", options.Directory);
            Directory.CreateDirectory(directory);
            var extension = Path.GetExtension(source);
            var name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var path = Path.Combine(directory, name + extension);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(directory, name + "_" + i + extension);
            }
            File.Copy(source, path);
            return new MediaFile(path);
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    // Imported by the app without use.
    public enum PermissionStatus
    {
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        // The app requests nothing through the plugin, so no request waits for this answer.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    // The app only initialises it; it reads nothing back.
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        public void Init(global::Android.App.Application application)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Only reports the URI through DeviceHost.Say, unlike Xamarin.Essentials, which hands the
        /// URI to the system to open in the app that handles it.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            DeviceHost.Say("opened: " + uri);
            return Task.CompletedTask;
        }
    }

    // Values encrypted (AES) with a key the device keeps apart, as the phone's Keystore does, in secure_storage.json
    // in the device's storage.
    public static class SecureStorage
    {
        private static readonly object sync = new object();

        private static string FilePath => Path.Combine(DeviceHost.Home, "secure_storage.json");

        private static Aes Cipher()
        {
            var keyPath = Path.Combine(DeviceHost.Home, "keystore.bin");
            if (!File.Exists(keyPath))
            {
                File.WriteAllBytes(keyPath, RandomNumberGenerator.GetBytes(32));
            }
            var aes = Aes.Create();
            aes.Key = File.ReadAllBytes(keyPath);
            return aes;
        }

        private static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task SetAsync(string key, string value)
        {
            lock (sync)
            {
                using var aes = Cipher();
                var values = Load();
                values[key] = Convert.ToBase64String(aes.IV) + ":" + Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
            {
                if (!Load().TryGetValue(key, out var stored))
                {
                    return Task.FromResult<string>(null);
                }
                using var aes = Cipher();
                var parts = stored.Split(':');
                return Task.FromResult(Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(parts[1]), Convert.FromBase64String(parts[0]))));
            }
        }

        public static bool Remove(string key)
        {
            lock (sync)
            {
                var values = Load();
                bool removed = values.Remove(key);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return removed;
            }
        }
    }
}

namespace Matcha.BackgroundService.Droid
{
    // Starts Matcha's periodic tasks; the app registers none.
    public static class BackgroundAggregator
    {
        public static void Init(global::Android.Content.Context context)
        {
        }
    }
}
