// Stands in for the device parts of Xamarin.Essentials that the app calls (Launcher, MediaPicker,
// FilePicker): no device is here, so nothing is opened; the camera and the file picker answer with what the platform head hands them (DeviceRequests.Camera
// and DeviceRequests.Files), else as a device on which the user took no photo and picked no file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceRequests
    {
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
        public static Task OpenAsync(Uri uri) => Task.CompletedTask;
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => Task.FromResult(DeviceRequests.Shot());
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync() => Task.FromResult(DeviceRequests.Picked()?.FirstOrDefault());

        public static Task<IEnumerable<FileResult>> PickMultipleAsync() => Task.FromResult(DeviceRequests.Picked());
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
