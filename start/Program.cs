using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The app's platform head on this machine: sets up the stand-in platform, registers the
    /// platform services, creates the App on the main loop and prints each page and popup shown.
    /// Each line of standard input is one thing the phone delivers to the app (Deliver); the
    /// program ends at the end of standard input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// PRIRALIX_DATA, else priralix in the user's local data folder.
        /// </summary>
        public static string DataFolder { get; private set; }

        public static string PicturesFolder => Directory.CreateDirectory(Path.Combine(DataFolder, "pictures")).FullName;

        public static Camera Camera { get; private set; }

        /// <summary>
        /// Values the phone keeps for the app (database keys, device id, push values).
        /// </summary>
        public static KeyStore Secrets { get; private set; }

        public static DeviceBook<string> Dialer { get; private set; }

        public static void Main()
        {
            var loop = Setup();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    Deliver(line);
                loop.Quit();
            }) { IsBackground = true }.Start();
            loop.Run();
        }

        /// <summary>
        /// Hands the app, on its main loop, what the phone delivers, as the Android head does:
        /// "link ADDRESS" (the callback of a waiting sign-in, else a link opened with the app),
        /// "push JSON" (a push's data: SNSMessage fields), "scan TEXT" (a hardware scanner, into
        /// the focused field) or "share PATH|PATH..." (files, else the line is text shared).
        /// </summary>
        public static void Deliver(string line)
        {
            var parts = line.Split(' ', 2);
            var value = parts.Length > 1 ? parts[1] : "";
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (parts[0])
                {
                    case "link":
                        var link = new ExternalCmdParams();
                        if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.GetLeftPart(UriPartial.Path) == Xamarin.Essentials.WebAuthenticator.Callback?.GetLeftPart(UriPartial.Path))
                            Xamarin.Essentials.WebAuthenticator.Complete(uri);
                        else if (link.SetParams(uri != null ? value.Substring(uri.Scheme.Length + 1).TrimStart('/') : value))
                            _ = App.ExecuteExternalCommand(link);
                        break;
                    case "push":
                        var push = JsonSerializer.Deserialize<SNSMessage>(value);
                        if (push.IsSyncNotification())
                            App.ExecuteSyncForNotification(push);
                        else if (push.IsBlockerNotification())
                            _ = wipe(push);
                        else
                            NotificationManager.Show(value);
                        break;
                    case "scan":
                        App.AddScannerInput(focusedInput(), value);
                        break;
                    case "share":
                        var files = value.Split('|');
                        if (!files.All(File.Exists))
                            App.INSTANCE.EnableFileSharing(true, copiedText: value);
                        else if (files.Length == 1)
                            App.INSTANCE.EnableFileSharing(true, value);
                        else
                            App.INSTANCE.EnableFileSharing(true, multipleUrls: files.ToList());
                        break;
                }
            });
        }

        /// <summary>
        /// A wipe push deletes the connections of the customer and user it names; when the active
        /// one was among them, the app shows what it shows with no active connection: the
        /// connection list while connections remain, else the login page.
        /// </summary>
        static async Task wipe(SNSMessage push)
        {
            if (!await ConnectionsViewModel.DeleteAllDB(push.CustomerCode, push.UserName, push.CompanyCode))
                return;
            App.INSTANCE.ResetNavigation = true;
            if (Database.Connections.Count > 0)
                await App.INSTANCE.NavigateTo<ConnectionsViewModel>();
            else
                await App.INSTANCE.NavigateTo<LoginViewModel>();
        }

        /// <summary>
        /// Everything but running the loop: the App is created by the first work on the loop,
        /// so it starts when the caller runs the loop (Run, or Start for a thread of its own).
        /// </summary>
        public static MainLoop Setup()
        {
            DataFolder = Directory.CreateDirectory(Environment.GetEnvironmentVariable("PRIRALIX_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "priralix")).FullName;
            Camera = new Camera(PicturesFolder, Path.Combine(DataFolder, "barcode.txt"));
            // The camera shoots into temp/; the file picker offers every file of pictures/.
            Xamarin.Essentials.DeviceRequests.Camera = () => Camera.TakePicture(Path.Combine(DataFolder, "temp"));
            Xamarin.Essentials.DeviceRequests.Files = () => Directory.GetFiles(PicturesFolder).OrderBy(f => f, StringComparer.Ordinal);
            // The browser a single sign-on opens: the address, for the user to open.
            Xamarin.Essentials.WebAuthenticator.Browser = uri => Console.WriteLine("browser: " + uri.AbsoluteUri);
            Secrets = new KeyStore(Path.Combine(DataFolder, "keystore.json"));
            Dialer = new DeviceBook<string>(DataFolder, "calls");
            SQLitePCL.Batteries_V2.Init();

            var loop = Forms.Init(Path.Combine(DataFolder, "store"));
            DependencyService.Register<ISystemMethods, SystemMethods>();
            DependencyService.Register<IFileManagement, FileManagement>();
            DependencyService.Register<ISQLite, Sqlite>();
            DependencyService.Register<IHttpClient, HttpClientService>();
            DependencyService.Register<IPopupMenu, PopupMenuService>();
            DependencyService.Register<INavigationManager, NavigationManager>();
            DependencyService.Register<IToastManager, ToastManager>();
            DependencyService.Register<IImageCache, ImageCacheService>();
            DependencyService.Register<IWorkingHoursFileManager, WorkingHoursFileManager>();
            DependencyService.Register<IContacts, Contacts>();
            DependencyService.Register<ICalendar, Calendars>();
            DependencyService.Register<ISoundManager, SoundManager>();
            DependencyService.Register<IPhotoPicker, PhotoPicker>();
            DependencyService.Register<IWebViewActions, WebViewActions>();
            DependencyService.Register<IUsbDeviceManager, UsbDeviceManager>();
            DependencyService.Register<INotificationManager, NotificationManager>();
            DependencyService.Register<IGoogleAccounts, GoogleAccounts>();
            DependencyService.Register<ILabelRendererFonts, LabelRendererFonts>();
            DependencyService.Register<IDesignManager, DesignManager>();
            DependencyService.Register<IListCellResourceCleaner, ListCellResourceCleaner>();

            // A crash leaves the crash file that the app offers to report at its next start.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Logger.AddErrorToLog(e.ExceptionObject as Exception, true);
            loop.Post(_ =>
            {
                var app = new App();
                foreach (var element in app.Descendants())
                    takeFocusRequests(element);
                app.DescendantAdded += (s, e) => takeFocusRequests(e.Element);
                Forms.LoadApplication(app);
            }, null);
            loop.AfterWork += printShown;
            return loop;
        }

        /// <summary>
        /// The screen's one focus, as the Android renderers keep it: a focus request, a PageEntry's
        /// through its ForceFocus, moves it to the element.
        /// </summary>
        static VisualElement focused;

        static void takeFocusRequests(Element element)
        {
            if (element is VisualElement ve)
            {
                ve.FocusChangeRequested -= focusRequested;
                ve.FocusChangeRequested += focusRequested;
            }
            if (element is PageEntry entry)
            {
                entry.PropertyChanged -= forceFocusChanged;
                entry.PropertyChanged += forceFocusChanged;
            }
        }

        static void focusRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            focus((VisualElement)sender, e.Focus);
            e.Result = true;
        }

        static void forceFocusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PageEntry.ForceFocus) || !(sender is PageEntry { ForceFocus: true } entry))
                return;
            focus(entry, true);
            entry.ForceFocus = false;
        }

        static void focus(VisualElement element, bool on)
        {
            if (on && focused != null && focused != element)
                ((IElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, on);
            focused = on ? element : focused == element ? null : focused;
        }

        /// <summary>
        /// The focused input field of the page shown (its popup included), else null.
        /// </summary>
        static InputView focusedInput()
        {
            for (Element e = focused; e != null; e = e.Parent)
                if (e == App.INSTANCE.CurrentPage)
                    return focused as InputView;
            return null;
        }

        static Xamarin.Forms.Page shownPage;
        static Xamarin.Forms.Page shownPopup;

        static string nameOf(Xamarin.Forms.Page page)
        {
            var vm = page.BindingContext as BaseViewModel;
            var title = string.IsNullOrEmpty(page.Title) ? vm?.Title : page.Title;
            var type = vm?.GetType().Name ?? page.GetType().Name;
            return string.IsNullOrEmpty(title) ? type : $"{title} ({type})";
        }

        /// <summary>
        /// After each piece of work on the loop: prints the page or popup that has come up.
        /// </summary>
        static void printShown()
        {
            var app = App.INSTANCE;
            if (app == null)
                return;
            if (app.CurrentPage != null && app.CurrentPage != shownPage)
                Console.WriteLine("page: " + nameOf(app.CurrentPage));
            shownPage = app.CurrentPage;
            if (app.popupPage != null && app.popupPage != shownPopup)
            {
                var vm = app.popupPage.BindingContext;
                Console.WriteLine("popup: " + nameOf(app.popupPage) + (vm?.GetType().GetProperty("Message")?.GetValue(vm) is string message ? ": " + message : ""));
            }
            shownPopup = app.popupPage;
        }
    }

    /// <summary>
    /// The phone's key store: named values in a JSON file of the data folder.
    /// </summary>
    public class KeyStore
    {
        readonly string file;
        readonly object sync = new object();

        public KeyStore(string file) => this.file = file;

        Dictionary<string, string> all() => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (sync)
                return all().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (sync)
            {
                var values = all();
                values[key] = value;
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
        }
    }
}
