// Stands in for Xam.Plugin.Media's MediaFile: a picked or taken media file, its path and the
// getter that opens its bytes.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        /// <summary>
        /// Null when the file was made without a getter or has been disposed.
        /// </summary>
        public Stream GetStream() => streamGetter?.Invoke();

        public void Dispose() => streamGetter = null;
    }
}
