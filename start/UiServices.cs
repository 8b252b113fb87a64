using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The loading overlay: nothing is drawn; its title is printed when shown or changed.
    /// </summary>
    public class PopupMenuService : IPopupMenu
    {
        public bool Visible { get; private set; }

        public void ShowLoading(string title)
        {
            Visible = true;
            Console.WriteLine("loading: " + title);
        }

        public void HideLoading() => Visible = false;

        public void SetLoadingTitle(string title)
        {
            if (Visible)
                Console.WriteLine("loading: " + title);
        }

        public void Relayout() { }
    }

    public class ToastManager : IToastManager
    {
        public void ShowToast(string text) => Console.WriteLine("toast: " + text);
    }

    /// <summary>
    /// One navigation app, "Maps", on the stand-in phone; what it is asked to show is printed.
    /// </summary>
    public class NavigationManager : INavigationManager
    {
        public IEnumerable<ICommandMenuItem> GetNavigationCommandItems(string location) =>
            new[] { new CommandLink { MenuItemTitle = "Maps", MenuItemCommand = new Xamarin.Forms.Command(() => OpenNavigation(location)) } };

        public IEnumerable<ICommandMenuItem> GetNavigationCommandItems(Xamarin.Forms.Maps.Position pos) =>
            new[] { new CommandLink { MenuItemTitle = "Maps", MenuItemCommand = new Xamarin.Forms.Command(() => OpenNavigation(pos.Latitude, pos.Longitude)) } };

        public bool IsMapAvaliable(out string error)
        {
            error = null;
            return true;
        }

        public IEnumerable<Tuple<string, string>> GetNavaigtionAppsNames() => new[] { Tuple.Create("Maps", "maps") };

        public void OpenNavigation(string address) => Console.WriteLine("navigate: " + address);

        public void OpenNavigation(double lat, double lon) => Console.WriteLine($"navigate: {lat}, {lon}");

        public void ExportToMaps(string url) => Console.WriteLine("maps: " + url);
    }

    /// <summary>
    /// Web views draw nothing and keep no history, so there is nowhere to go back to.
    /// </summary>
    public class WebViewActions : IWebViewActions
    {
        public bool CanGoBack() => false;

        public void GoBack() { }
    }

    /// <summary>
    /// Label sizes are measured from each label's own font size on every layout, so there is
    /// nothing to reset.
    /// </summary>
    public class LabelRendererFonts : ILabelRendererFonts
    {
        public void ResetFontSizes() { }
    }

    public class DesignManager : IDesignManager
    {
        public void ChangeTheme(int thmeNum) { }
    }

    /// <summary>
    /// Cells hold no native pictures here, so there is nothing to free.
    /// </summary>
    public class ListCellResourceCleaner : IListCellResourceCleaner
    {
        public void CleanResources() { }
    }

    /// <summary>
    /// The stand-in phone has one Google account, named by GoogleAccount in the settings file;
    /// without it the user picks none.
    /// </summary>
    public class GoogleAccounts : IGoogleAccounts
    {
        public Task<string> SelectGoogleAccount()
        {
            DependencyService.Get<ISystemMethods>().EnterpriseConfiguration.TryGetValue("GoogleAccount", out var account);
            return Task.FromResult(account);
        }
    }

    /// <summary>
    /// Server pictures cached in the image cache folder, one file per url.
    /// </summary>
    public class ImageCacheService : IImageCache
    {
        static string dir => DependencyService.Get<IFileManagement>().ImageCacheDir;

        static string fileOf(string url) => Path.Combine(dir, Device.PlatformServices.GetMD5Hash(url));

        static async Task<string> load(string url)
        {
            var file = fileOf(url);
            if (!File.Exists(file) && await DependencyService.Get<IHttpClient>().DownloadFile(url, file, true) == null)
                throw new IOException("could not download " + url);
            return file;
        }

        public async Task LoadImages(IEnumerable<string> urls, Action<int> success, Action<Exception, int> error)
        {
            int i = 0;
            foreach (var url in urls.ToList())
            {
                try
                {
                    await load(url);
                    success(i);
                }
                catch (Exception e)
                {
                    error(e, i);
                }
                i++;
            }
            ResetMaxCacheSize();
        }

        public void ClearCache()
        {
            foreach (var f in Directory.GetFiles(dir))
                File.Delete(f);
        }

        /// <summary>
        /// Drops the oldest pictures until the cache fits the size the user set (MB).
        /// </summary>
        public void ResetMaxCacheSize()
        {
            long max = ImageCacheViewModel.GetMaxCacheSize() * 1024L * 1024L;
            var files = new DirectoryInfo(dir).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ToList();
            long size = files.Sum(f => f.Length);
            foreach (var f in files.TakeWhile(_ => size > max))
            {
                size -= f.Length;
                f.Delete();
            }
        }

        /// <summary>
        /// MB.
        /// </summary>
        public int GetCacheSize() => (int)(new DirectoryInfo(dir).GetFiles().Sum(f => f.Length) / (1024 * 1024));

        public int GetCacheFileCount() => Directory.GetFiles(dir).Length;

        public async Task<string> ImageBase64(string url) => Convert.ToBase64String(File.ReadAllBytes(await load(url)));
    }
}
