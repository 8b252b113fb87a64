/*
 * Pairs a file name with a stream of its content; the constructor stores both as given.
 */
using System.IO;

namespace PriraLix.MobileErp
{
    public class MediaFileInfo
    {
        public string Name { get; set; }

        public Stream FileStream { get; set; }

        public MediaFileInfo(string name, Stream strm)
        {
            this.Name = name;
            this.FileStream = strm;
        }
    }
}
