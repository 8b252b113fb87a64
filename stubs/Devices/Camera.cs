// Stands in for the phone's camera, gallery and barcode reader: the pictures folder is the
// gallery and what the camera sees, and the barcode file holds the code in front of the camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Devices
{
    public class Camera
    {
        static readonly string[] pictureKinds = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        static readonly string[] videoKinds = { ".mp4", ".3gp", ".mov", ".webm" };
        readonly string picturesFolder;
        readonly string barcodeFile;

        public Camera(string picturesFolder, string barcodeFile)
        {
            this.picturesFolder = picturesFolder;
            this.barcodeFile = barcodeFile;
        }

        IEnumerable<string> files(string[] kinds) => Directory.Exists(picturesFolder)
            ? Directory.GetFiles(picturesFolder).Where(f => kinds.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal)
            : Enumerable.Empty<string>();

        public IList<string> Pictures => files(pictureKinds).ToList();

        public IList<string> Videos => files(videoKinds).ToList();

        public bool Available => Pictures.Count > 0;

        /// <summary>
        /// The camera sees the first picture of the folder; the shot is a copy of it in toFolder.
        /// Null when the folder holds no picture.
        /// </summary>
        public string TakePicture(string toFolder) => Pictures.Select(p => CopyTo(p, toFolder)).FirstOrDefault();

        public static string CopyTo(string file, string toFolder)
        {
            Directory.CreateDirectory(toFolder);
            var copy = Path.Combine(toFolder, Guid.NewGuid().ToString("N") + Path.GetExtension(file));
            File.Copy(file, copy);
            return copy;
        }

        /// <summary>
        /// The code in front of the camera, or null when the barcode file is missing or empty.
        /// </summary>
        public string ReadBarcode()
        {
            var code = File.Exists(barcodeFile) ? File.ReadAllText(barcodeFile).Trim() : null;
            return string.IsNullOrEmpty(code) ? null : code;
        }
    }
}
