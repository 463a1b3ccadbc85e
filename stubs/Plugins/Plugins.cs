// Stands in for Plugin.Media, Plugin.Permissions, Plugin.CurrentActivity, Xamarin.Essentials (Launcher) and
// Matcha.BackgroundService: only the calls the app makes.
using System;
using System.IO;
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
        public static Task OpenAsync(Uri uri)
        {
            DeviceHost.Say("opened: " + uri);
            return Task.CompletedTask;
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
