/*
 * Image cache contract: load many URLs with success and error callbacks, clear the cache or reset
 * its maximum size, read its size and file count, and get an image as Base64.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    public interface IImageCache
    {
        /// <summary>
        /// Both callbacks receive an int, and the error callback also receives the Exception.
        /// </summary>
        Task LoadImages(IEnumerable<string> urls, Action<int> success, Action<Exception, int> error);

        void ClearCache();

        void ResetMaxCacheSize();
        int GetCacheSize();
        int GetCacheFileCount();
        Task<string> ImageBase64(string url);
    }
}
