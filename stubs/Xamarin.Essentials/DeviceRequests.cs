// Stands in for the device parts of Xamarin.Essentials that the app calls (Launcher, MediaPicker,
// FilePicker): no device is here, so each call is written to DeviceRequests.Log and answered as a
// device on which the user did nothing (nothing opened, no photo taken, no file picked).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceRequests
    {
        /// <summary>
        /// Every device request in order, e.g. "Launcher.OpenAsync https://host/page".
        /// </summary>
        public static readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            DeviceRequests.Log.Enqueue("Launcher.OpenAsync " + uri);
            return Task.CompletedTask;
        }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync()
        {
            DeviceRequests.Log.Enqueue("MediaPicker.CapturePhotoAsync");
            return Task.FromResult<FileResult>(null);
        }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            DeviceRequests.Log.Enqueue("FilePicker.PickAsync");
            return Task.FromResult<FileResult>(null);
        }

        public static Task<IEnumerable<FileResult>> PickMultipleAsync()
        {
            DeviceRequests.Log.Enqueue("FilePicker.PickMultipleAsync");
            return Task.FromResult<IEnumerable<FileResult>>(null);
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
