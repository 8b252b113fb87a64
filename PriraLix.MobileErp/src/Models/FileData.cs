/*
 * Holds a file's raw bytes together with its name, full path and size.
 */
namespace PriraLix.MobileErp.Models
{
    public class FileData
    {
        public byte[] DataArray { get; set; }
        public string FileName { get; set; }
        public string FullPath { get; set; }
        public long FileSize { get; set; }
    }
}
