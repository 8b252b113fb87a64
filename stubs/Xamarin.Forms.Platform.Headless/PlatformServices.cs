// Stands in for the Xamarin.Forms Android platform (Forms.Init, its IPlatformServices, DeviceInfo,
// system resources and ticker): work for the UI thread goes to the MainLoop, native sizes come
// from the fixed-width text rule, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    public static class Forms
    {
        /// <summary>
        /// Sets up the platform on a new main loop, which the caller then runs; storeDir keeps
        /// the application's store (image cache).
        /// </summary>
        public static MainLoop Init(string storeDir)
        {
            var loop = new MainLoop();
            Device.PlatformServices = new HeadlessPlatformServices(loop, storeDir);
            Device.Info = new HeadlessDeviceInfo();
            // Always Phone. On Android the idiom is Tablet when the smallest screen width is 600
            // dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            return loop;
        }

        /// <summary>
        /// Shows the application as the platform's activity does: every element of its tree gets
        /// a (drawn-nothing) native side, the main page fills the screen and appears.
        /// </summary>
        public static void LoadApplication(Application app)
        {
            app.DescendantAdded += (s, e) => enable(e.Element);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    show(app.MainPage);
            };
            show(app.MainPage);
        }

        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        static void enable(Element element)
        {
            foreach (var ve in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                if (ve is NavigationPage nav && !(bool)isPlatformEnabled.GetValue(nav))
                {
                    // The navigation renderer's part: the page that leaves disappears, the new
                    // one appears.
                    nav.PropertyChanging += (s, e) =>
                    {
                        if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                            nav.CurrentPage?.SendDisappearing();
                    };
                    nav.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(NavigationPage.CurrentPage) && nav.Parent != null)
                            nav.CurrentPage?.SendAppearing();
                    };
                }
                isPlatformEnabled.SetValue(ve, true);
            }
        }

        static void show(Page page)
        {
            if (page == null)
                return;
            enable(page);
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            page.SendAppearing();
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly string storeDir;

        public HeadlessPlatformServices(MainLoop loop, string storeDir)
        {
            this.loop = loop;
            this.storeDir = storeDir;
        }

        public bool IsInvokeRequired => !loop.IsLoopThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, while the Android platform reports the theme that the device's UI mode is
        /// set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is not passed on, so cancelling doesn't stop the download, unlike
        /// the Android platform, which hands it to HttpClient.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(storeDir);

        /// <summary>
        /// Only writes the address to the console, where the Android platform starts an activity to
        /// view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(_ => loop.Post(__ =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, null));

        public void QuitApplication() => loop.Quit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize;
            switch (view)
            {
                case Label l:
                    text = l.FormattedText?.ToString() ?? l.Text;
                    fontSize = l.FontSize;
                    break;
                case Button b: text = b.Text; fontSize = b.FontSize; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; fontSize = e.FontSize; break;
                case Editor e: text = e.Text; fontSize = e.FontSize; break;
                case SearchBar s: text = s.Text ?? s.Placeholder; fontSize = s.FontSize; break;
                case Picker p: text = p.SelectedItem?.ToString() ?? p.Title; fontSize = p.FontSize; break;
                case DatePicker d: text = d.Date.ToString(d.Format); fontSize = d.FontSize; break;
                case TimePicker t: text = DateTime.Today.Add(t.Time).ToString(t.Format); fontSize = t.FontSize; break;
                // Views other than these text controls all ask for 40 by 40 whatever their
                // content, while on Android the native view measures itself.
                default: return new SizeRequest(new Size(40, 40));
            }
            var size = TextMeasure.Measure(text ?? "", fontSize, widthConstraint);
            return new SizeRequest(size, new Size(Math.Min(size.Width, TextMeasure.CharWidth(fontSize)), size.Height));
        }
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);

        /// <summary>
        /// A fixed 400 by 700 screen at scale 2 (800 by 1400 pixels), where Android reads the
        /// device's display metrics.
        /// </summary>
        public override Size ScaledScreenSize => new Size(400, 700);

        public override double ScalingFactor => 2;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, so the Device.Styles keys such as BodyStyle find nothing, while the Android
        /// provider fills them with styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Signals the animations about sixty times a second, on the loop.
    /// </summary>
    class HeadlessTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HeadlessTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// The application's store is a folder.
    /// </summary>
    class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root) => this.root = root;

        string full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(full(path), mode, access, share));
    }
}
