/*
 * Static facade over the platform IImageCache service. Each call to clear the cache, read its size
 * or file count, load images or reset the maximum size resolves the service from DependencyService
 * and forwards to it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace PriraLix.MobileErp {
    public class ImageCache {
        private static string _cacheDir;
        /// <summary>
        /// Resolved from the file management service on first read and kept for the rest of the
        /// process.
        /// </summary>
        private static string cacheDir {
            get {
                if (_cacheDir == null) {
                    _cacheDir = DependencyService.Get<IFileManagement>().ImageCacheDir;
                }
                return _cacheDir;
            }
        }

        public static void ClearCache() {
            DependencyService.Get<IImageCache>().ClearCache();
        }

        public static int GetCacheSize() {
            return DependencyService.Get<IImageCache>().GetCacheSize();
        }

        public static int GetCacheFileCount() {
            return DependencyService.Get<IImageCache>().GetCacheFileCount();
        }

        /// <summary>
        /// The task completes when the platform loader finishes. Per-image outcomes are reported
        /// only through the two callbacks, each of which receives an int from the loader.
        /// </summary>
        public static async Task LoadImages(IEnumerable<string> urls, Action<int> onSuccess, Action<Exception, int> onError) {
            await DependencyService.Get<IImageCache>().LoadImages(urls, onSuccess, onError);
        }
        public static void ResetMaxCacheSize() {
            DependencyService.Get<IImageCache>().ResetMaxCacheSize();
        }
    }
}
