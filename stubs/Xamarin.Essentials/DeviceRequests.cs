// Stands in for the device parts of Xamarin.Essentials that the app calls (Launcher, MediaPicker,
// FilePicker): no device is here, so each call is written to DeviceRequests.Log. Nothing is opened;
// the camera and the file picker answer with what the platform head hands them (DeviceRequests.Camera
// and DeviceRequests.Files), else as a device on which the user took no photo and picked no file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceRequests
    {
        /// <summary>
        /// Every device request in order, e.g. "Launcher.OpenAsync https://host/page".
        /// </summary>
        public static readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

        /// <summary>
        /// Takes a photo: the path of the shot, or null.
        /// </summary>
        public static Func<string> Camera { get; set; }

        /// <summary>
        /// The files the user picks.
        /// </summary>
        public static Func<IEnumerable<string>> Files { get; set; }

        static FileResult result(string path) => path == null ? null : new FileResult(path);

        internal static FileResult Shot() => result(Camera?.Invoke());

        internal static IEnumerable<FileResult> Picked() => Files?.Invoke()?.Select(result).ToList();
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
            return Task.FromResult(DeviceRequests.Shot());
        }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            DeviceRequests.Log.Enqueue("FilePicker.PickAsync");
            return Task.FromResult(DeviceRequests.Picked()?.FirstOrDefault());
        }

        public static Task<IEnumerable<FileResult>> PickMultipleAsync()
        {
            DeviceRequests.Log.Enqueue("FilePicker.PickMultipleAsync");
            return Task.FromResult(DeviceRequests.Picked());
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
