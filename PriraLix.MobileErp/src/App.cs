/*
 * Central Xamarin.Forms application object. It picks the start page from the stored connection
 * state and owns the navigation stack, including the single overlay popup. It pairs each view
 * model with a view found by type name and routes errors so they are shown, merged into an open
 * popup, or queued while messages are disabled. It also relays sync and record-change
 * notifications to view models on the main thread, opens pages or commands requested from links
 * and notifications after choosing and connecting the right connection, and downloads, opens,
 * shares and mails files. Finally it decides which device positions to log during a work shift.
 * Most static members reach instance state through INSTANCE, so they expect Application.Current to
 * be this App.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Exception = System.Exception;
using System.Globalization;
using PriraLix.MobileErp.Models.DataModel;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// There is one instance per run, reached through INSTANCE. The constructor builds and shows
    /// the start page, and DisposeObject or CleanUp later tear the wiring down again.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Null means not yet read. ShouldLogPosition fills it through updateIsWorkingState, and it
        /// becomes true only when the stored start time is at most workShiftMaxHours (12) hours
        /// old.
        /// </summary>
        public bool? IsWorkingNow { get; set; }

        /// <summary>
        /// Forces a new layout on every page of the stack that casts to ContentPage: its size is
        /// reset, then its toolbar and the page itself are laid out. An open popup is then given a
        /// zero allocation through AllocateSize(0, 0).
        /// </summary>
        public void RelayoutPages()
        {
            // Before the constructor assigns navigation, or after DisposeObject clears it, there
            // is nothing to lay out.
            if (this.navigation == null || this.navigation.NavigationStack == null || this.navigation.NavigationStack.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < this.navigation.NavigationStack.Count; i++)
            {
                var p = this.navigation.NavigationStack.ElementAt(i) as ContentPage;
                if (p != null)
                {
                    p.ResetPageSize();
                    p.Toolbar.ForceLayout();
                    p.ForceLayout();
                }
            }

            if (this.popupPage != null)
            {
                this.popupPage.AllocateSize(0, 0);
            }
        }

        private IPhotoPicker _photoPicker;
        /// <summary>
        /// The service is resolved lazily and cached. If DependencyService returns null, the lookup
        /// is simply tried again on the next access.
        /// </summary>
        internal IPhotoPicker PhotoPicker
        {
            get
            {
                if (_photoPicker == null)
                {
                    _photoPicker = DependencyService.Get<IPhotoPicker>();
                }

                return _photoPicker;
            }
        }

        /// <summary>
        /// Static cache of the platform's enterprise settings. Null means not loaded yet;
        /// DisposeObject resets it to null so the next read loads it again.
        /// </summary>
        private static Dictionary<string, string> enterpriseConfiguration = null;

        /// <summary>
        /// The first read loads the settings and keeps an empty dictionary when the platform
        /// returns null. The platform is therefore asked only once, and the Count check never meets
        /// a null.
        /// </summary>
        public static bool HasEnterpriseConfiguration
        {
            get
            {
                if (enterpriseConfiguration == null)
                {
                    enterpriseConfiguration = new Dictionary<string, string>();
                    var conf = DependencyService.Get<ISystemMethods>().EnterpriseConfiguration;
                    if (conf != null)
                    {
                        enterpriseConfiguration = conf;
                    }
                }

                return enterpriseConfiguration.Count > 0;
            }
        }

        public const string AppLabel = "Mobile4ERP";
        public const string CompanyName = "PriraLix";
        public const string AndroidPackageName = "com.priralix.mobile4erp";
        public const string DefaultImageFolder = "drawable";
        public const int ClientSchemaVersion = 29;
        public const string MinServerVersion = "2.2.0.0";
        /// <summary>
        /// NavigateToType refuses to push another page once the stack holds this many pages, and
        /// shows the navigation_exceeded warning instead.
        /// </summary>
        private const int maxPagesNumber = 20;
        private const string DebugStateKey = "DebugState";
        internal const string ShowCommandNameStateKey = "ShowCmdState";
        public const string IsWorkingStateKey = "IsWorkingNow";
        public const string WorkingNowInConnectionStateKey = "WorkingNowInConnection";
        public const string WarningTitle = "warning_title";
        public const string DefaultErrorMessageTitle = "message_title";
        /// <summary>
        /// 1024 × 1024 bytes.
        /// </summary>
        private const int megaByte = 1048576;
        /// <summary>
        /// Cleared whenever a page is popped and in DisposeObject.
        /// </summary>
        internal Command CurrentCommand { get; set; }
        /// <summary>
        /// This view model may not be on the stack, yet onSynchronized still forwards sync events
        /// to it when it is a PageViewModel.
        /// </summary>
        internal BaseViewModel ClearOnNextPageVM { get; set; }
        /// <summary>
        /// Taken from MainPage.Navigation in the constructor and set to null by DisposeObject. Most
        /// navigation members check it for null before use.
        /// </summary>
        private INavigation navigation;
        /// <summary>
        /// CreatePageAndViewModel sets this to the new view model before the page is shown. It is
        /// set again from CurrentPage's binding context in callOnAppearing and after a popup is
        /// removed.
        /// </summary>
        public BaseViewModel CurrentViewModel;
        /// <summary>
        /// Top of the stack as last recorded by CallAppearing, or the page that NavigateBack(int)
        /// will leave on top.
        /// </summary>
        public Xamarin.Forms.Page CurrentPage { get; private set; }

        public Connection StartupConnection;

        /// <summary>
        /// Pool of pages that can be reused. CreatePageAndViewModel takes a page of the matching
        /// type from here before constructing a new one, and ClearPageFreeList disposes them all.
        /// </summary>
        private List<ContentPage> freeList;

        /// <summary>
        /// Holds a message color only while _showErrorAndWait shows its popup. NavigateToType
        /// applies it to a PopupDialogView when that popup is added, and it is reset to default
        /// afterwards.
        /// </summary>
        private Color popupColor;
        /// <summary>
        /// Main DB file path.
        /// </summary>
        public const string MAINDBFILENAME = "priralix.db3";
        /// <summary>
        /// Master DB file path.
        /// </summary>
        public const string MASTERDBFILENAME = "master.db3";

        /// <summary>
        /// readCustomPortaLUrls probes the key pairs Server1 through Server5 and stops there.
        /// </summary>
        private const int maxServers = 5;

        /// <summary>
        /// Set by EnableFileSharing. Single and multiple file sharing are reported as enabled only
        /// while fileSharingEnabledTime is at most maxShareMinutes old.
        /// </summary>
        private bool fileSharingEnabled;
        /// <summary>
        /// UTC time of the last EnableFileSharing(true). Text sharing is timed against this same
        /// value.
        /// </summary>
        private DateTime fileSharingEnabledTime;
        /// <summary>
        /// Shared content stays available for 10 minutes after the last enabling call.
        /// </summary>
        private const int maxShareMinutes = 10;

        //text
        private bool textSharingEnabled;

        public string FileSharingUrl;
        public List<string> MultipleFileSharingUrl;
        public string FileSharingText;

        #region Handle static Files URL

        /// <summary>
        /// Head of an HTML page used on iOS to show a local jpg or heic. The file URI is placed
        /// between this and imageHtmlEndCode as the img src, and the style centers the image and
        /// limits it to the viewport's width and height.
        /// </summary>
        private const string imageHtmlStartCode = "<!DOCTYPE html><html><head><meta charset = 'utf-8' name='viewport' " +
            "content='width=device-width, initial-scale=1'><style>* { margin: 0; padding: 0; }.imgbox { display: grid; " +
            "height: 100%; }.center-fit { max-width: 100%; max-height: 100vh; margin: auto; }</style>" +
            "</head><body><div class='imgbox'><img class='center-fit' src='";

        private const string imageHtmlEndCode = "'></div></body></html>";

        #endregion Handle Files URL

        public static event EventHandler<SynchronizedEventArgs> Synchronized;
        /// <summary>
        /// Raises RecordChanged for all subscribers on the main thread. From another thread the
        /// call is posted and this method returns before the handlers run, so the null-conditional
        /// inside the lambda covers handlers removed in the meantime.
        /// </summary>
        public static void OnRecordChanged(RecordChangedEventArgs e)
        {
            if (_recordChanged != null)
            {
                if (!IsMainThread)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _recordChanged?.Invoke(null, e);
                    });
                    return;
                }

                _recordChanged?.Invoke(null, e);
            }
        }
        /// <summary>
        /// Backing delegate for RecordChanged. The accessors below change it together with the
        /// delegates list.
        /// </summary>
        private static event EventHandler<RecordChangedEventArgs> _recordChanged;
        /// <summary>
        /// Custom accessors keep every subscribed handler in the delegates list as well, which lets
        /// RemoveRecordChangedEvents detach all of them without holding references to the
        /// subscribers.
        /// </summary>
        public static event EventHandler<RecordChangedEventArgs> RecordChanged
        {
            add
            {
                _recordChanged += value;
                delegates.Add(value);
            }
            remove
            {
                _recordChanged -= value;
                delegates.Remove(value);
            }
        }

        /// <summary>
        /// Static mirror of the handlers attached to _recordChanged, in subscription order, so its
        /// last entry is the most recently added handler.
        /// </summary>
        private static List<EventHandler<RecordChangedEventArgs>> delegates = new List<EventHandler<RecordChangedEventArgs>>();

        /// <summary>
        /// Detaches every record-changed handler. With ignoreLast, the most recently added handler
        /// is re-subscribed through the public accessor, so it ends up as the only subscriber and
        /// the only list entry.
        /// </summary>
        internal static void RemoveRecordChangedEvents(bool ignoreLast = false)
        {
            // The last handler has to be read before Clear empties the list.
            var last = ignoreLast ? delegates.LastOrDefault() : null;
            foreach (var d in delegates)
            {
                _recordChanged -= d;
            }
            delegates.Clear();

            if (last != null)
            {
                RecordChanged += last;
            }
        }

        private PriraLix.MobileErp.Models.Position _lastKnownPosition;
        /// <summary>
        /// True only while tryToSwitchConnection awaits conn.Connect() for an external command or
        /// notification. It is reset whether the connection succeeds or fails.
        /// </summary>
        internal static bool notificationConnect;

        /// <summary>
        /// Tells every view model on the stack that a sync happened. Nothing happens until the
        /// constructor has set navigation. Off the main thread the work is marshalled with
        /// InvokeOnMainThreadAsync and awaited, so the caller resumes only after all view models
        /// have handled the event.
        /// </summary>
        public static async Task OnSynchronized(SynchronizedEventArgs e)
        {
            if (INSTANCE?.navigation == null)
            {
                return;
            }

            if (!IsMainThread)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await onSynchronized(e);
                });
            }
            else
            {
                await onSynchronized(e);
            }
        }

        /// <summary>
        /// Runs on the main thread. It walks the stack from bottom to top calling Synchronize on
        /// each BaseViewModel, then on ClearOnNextPageVM.
        /// </summary>
        private static async Task onSynchronized(SynchronizedEventArgs e)
        {
            if (INSTANCE?.navigation == null) return;

            // The one-millisecond delay makes the rest of the method run as a continuation instead
            // of inside the caller's current step.
            await Task.Delay(1);
            if (INSTANCE != null)
            {
                // Works on a copy of the stack, so a Synchronize handler that pushes or removes
                // pages cannot change the collection being enumerated.
                List<Xamarin.Forms.Page> thePages = new List<Xamarin.Forms.Page>(INSTANCE.navigation.NavigationStack);
                foreach (var p in thePages)
                {
                    var vm = p?.BindingContext as BaseViewModel;
                    if (vm != null)
                    {
                        vm.Synchronize(null, e);
                    }
                }
            }

            if (INSTANCE != null)
            {
                var pvm = INSTANCE.ClearOnNextPageVM as PageViewModel;
                if (pvm != null)
                {
                    pvm.Synchronize(null, e);
                }
            }
        }

        /// <summary>
        /// Null when Application.Current is not an App, so static callers use null-conditional
        /// access in many places.
        /// </summary>
        public static App INSTANCE { get { return Xamarin.Forms.Application.Current as App; } }

        /// <summary>
        /// When true, the next NavigateToType first detaches record-changed handlers, then clears
        /// every page below the newly pushed page. Connect sets it so the start command's page
        /// becomes the new root.
        /// </summary>
        public bool ResetNavigation { get; set; }
        
        public bool CheckPermissionsAfterConnect { get; set; } = true;

        /// <summary>
        /// Read by ClearNavigationStack, which keeps ConnectionsView pages while it is set and
        /// resets it to false when finished.
        /// </summary>
        internal bool leaveConnectionsViewAfterReset { get; set; }

        public List<CustomPortalConnections> CustomPortalUrls = new List<CustomPortalConnections>();

        /// <summary>
        /// Maximum age in minutes of a stored position before NeedsPositionUpdate asks for a new
        /// one: 1 on iOS, 11 on Android and UWP, and 0 on other platforms, where a stored position
        /// is never fresh.
        /// </summary>
        public int PositionMaxAgeInMinutes = Device.RuntimePlatform == "iOS" ? 1 : (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "UWP") ? 11 : 0;
        /// <summary>
        /// When false, the waiting error and warning methods queue their messages in disabledErrors
        /// instead of showing them. ShowDisabledErrorsAsync replays the queue later.
        /// </summary>
        private bool showErrorMessages { get; set; } = true;
        /// <summary>
        /// MinValue means no position has been recorded yet, so NeedsPositionUpdate reports true
        /// until one is set.
        /// </summary>
        private DateTime positionTimestamp = DateTime.MinValue;
        /// <summary>
        /// initApp sets this when a sync-on-connection will follow. The constructor passes it to
        /// autoStartBackSync so the start menu reloads its charts after that sync, then clears it.
        /// </summary>
        internal static bool DisableChartsLoading { get; private set; } = false;

        public string DeviceIsoCountryCode { get; set; } = string.Empty;

        /// <summary>
        /// Order matters here. initApp opens the database and chooses the start page, and only then
        /// is the page wrapped, hooked up and set as MainPage. navigation is read from MainPage
        /// after that assignment, because CallAppearing and the later checks use it right away.
        /// </summary>
        public App()
        {
            Logger.AddMessageToLog("App constructor start");
            Xamarin.Forms.Page startPage = initApp();

            AnimationNavigationPage navPage = null;
            navPage = new AnimationNavigationPage(startPage);

            // The handlers clear NavigationInProgress after each push or pop and run the appearing
            // and disappearing logic for the new top page.
            navPage.Popped += this.navPage_Popped;
            navPage.Pushed += this.navPage_Pushed;

            Connectivity.ConnectivityChanged += connectivityChanged;

            MainPage = navPage;
            navigation = MainPage.Navigation;
            Logger.AddMessageToLog("App started");
            // Marks the start page as current. On the main thread it also sends a pending crash
            // report and resumes an autosaved catalog.
            CallAppearing(true);
            Preference.SetOldIdMethodIfEmptry(true);

            // The scanner license is only set up when the app starts past the login view.
            if (!(startPage is LoginView))
            {
                ScannerPageView.InitLicenseForIos();
            }

            runChecksAfterStart();
            // The version check waits 5 seconds on a pool thread and is not awaited, so the
            // constructor never blocks on it.
            Task.Run(async () =>
            {
                await Task.Delay(5000);
                await Settings.CheckVersionCmd(false);
            });

            UpdateVersionUpdateDate();

            DependencyService.Get<ISoundManager>();
            // autoStartBackSync must read DisableChartsLoading before it is reset on the next
            // line.
            autoStartBackSync(DisableChartsLoading);
            DisableChartsLoading = false;
            Logger.AddMessageToLog("App constructor end");
        }

        /// <summary>
        /// Starts a background sync when the valid active connection syncs on connect, or when a
        /// notification recorded this connection in the pending-sync file
        /// (notificationSync(false)). Contact syncing is resumed separately. Neither task is
        /// awaited.
        /// </summary>
        private void autoStartBackSync(bool continueChartsLoading)
        {
            Logger.AddMessageToLog("App: autoStartBackSync started");
            if ((Connection.IsActiveAndValid && SyncSettings.SyncOnConnection) || notificationSync(false))
            {
                Task.Run(async () =>
                {
                    Logger.AddMessageToLog("App: SyncOnConnection before Synchronize");
                    // The menu view model is captured before the sync starts, so charts reload on
                    // the page that was current at startup even if the user moves on.
                    TilesMenuViewModel vm = continueChartsLoading ? INSTANCE.CurrentViewModel as TilesMenuViewModel : null;
                    await Sync.Synchronize(false, true);
                    vm?.LoadCharts();
                    Logger.AddMessageToLog("App: SyncOnConnection after Synchronize");
                });
            }

            if (Connection.IsActiveAndValid && SyncSettings.SyncContactState)
            {
                Logger.AddMessageToLog("App: before ContinueSyncIfStoped");
                // Fire-and-forget. The log line after it is written when the task has been queued,
                // not when it has finished.
                Task.Run(() => { Contact.ContinueSyncIfStoped(); });
                Logger.AddMessageToLog("App: after ContinueSyncIfStoped");
            }

            Logger.AddMessageToLog("App: autoStartBackSync ended");
        }

        /// <summary>
        /// The start-up permission check gets false only when the app opened directly on a
        /// connection's page, not the login or connections view, and the active connection has no
        /// password.
        /// </summary>
        private void runChecksAfterStart()
        {
            Logger.AddMessageToLog("App: runChecksAfterStart started");
            bool connectedWithoutPassword = !(CurrentViewModel is LoginViewModel || CurrentViewModel is ConnectionsViewModel) && Connection.HasActiveConnection && !Connection.ActiveConnection.HasPassword;

            PermissionsCheck.CheckPermissionAtStart(!connectedWithoutPassword);
            Logger.AddMessageToLog("App: runChecksAfterStart end");
        }

        /// <summary>
        /// Detaches the push and pop handlers the constructor attached. Both DisposeObject and
        /// CleanUp call it.
        /// </summary>
        private void unregisterNavigation()
        {
            var v = MainPage as AnimationNavigationPage;
            if (v != null)
            {
                v.Pushed -= this.navPage_Pushed; ;
                v.Popped -= this.navPage_Popped;
            }
        }

        /// <summary>
        /// Detaches handlers, drops the references held by the app and replaces MainPage with an
        /// empty page. Afterwards navigation is null, so members that check it return early.
        /// </summary>
        public void DisposeObject()
        {
            Connectivity.ConnectivityChanged -= connectivityChanged;

            unregisterNavigation();
            CurrentPage = null;
            CurrentViewModel = null;
            CurrentCommand = null;
            navigation = null;

            var tmp = PrevViewModel;

            StartupConnection = null;
            freeList = null;

            _lastKnownPosition = null;

            CustomPortalUrls = null;

            // Resetting the static cache makes the next HasEnterpriseConfiguration read ask the
            // platform again.
            enterpriseConfiguration = null;

            MainPage = new Xamarin.Forms.Page();
        }

        /// <summary>
        /// Sends a final sync event with arguments (null, false, true) and detaches all
        /// record-changed handlers. The event is not awaited. When initApp calls this, navigation
        /// is still unset, so only the handler removal has an effect there.
        /// </summary>
        private void callOnDissapearing()
        {
            OnSynchronized(new SynchronizedEventArgs(null, false, true));
            RemoveRecordChangedEvents();
        }
        /// <summary>
        /// Chooses the first page in this order. An active connection that needs a password not yet
        /// held leads to the connections view, which then tries to connect. A valid active
        /// connection leads to the page of its start command's entity. Saved connections lead to
        /// the connections view, and with none of these the login view is used. The chosen page
        /// loses its back button.
        /// </summary>
        private Xamarin.Forms.Page initApp()
        {
            Xamarin.Forms.Page thePage = null;
            freeList = new List<ContentPage>();
            Database.OpenDatabase();
            ToolbarView.SetBarHeightSize();

            if (HasEnterpriseConfiguration)
            {
                readCustomPortaLUrls();
            }

            callOnDissapearing();
            if (Connection.ActiveConnection != null)
            {
                // The connection needs a password but none is held in memory, so the connections
                // view is shown and told to try connecting as soon as it opens.
                if (Connection.ActiveConnection.HasPassword && Connection.ActiveConnection.Password == null)
                {
                    thePage = CreatePageAndViewModel(typeof(ConnectionsViewModel));
                    (CurrentViewModel as ConnectionsViewModel).TryToConnectOnStart = true;
                }
                else if (Connection.ActiveConnection.IsValid || Connection.ActiveConnection.UpdateValidation(opened_just_now: true))
                {
                    Connection.ActiveConnection.RefreshCache();
                    // The start command is first looked up with false, then with true when that
                    // finds nothing. checkStartCmd records that the second lookup was already
                    // made, so the retry below does not repeat it.
                    var cmd = Command.GetStartCommand(false);
                    var checkStartCmd = cmd == null;
                    cmd = cmd ?? Command.GetStartCommand(true);
                    // Without any start command an error is shown and start-up continues. With no
                    // page chosen here, the connections or login view is used below.
                    if (cmd == null)
                    {
                        INSTANCE.ShowError(Translate.getTranslation("connection_db_corrupted"), true, "message_title", true);
                    }

                    if (Connection.IsActiveAndValid)
                    {
                        Connection.ActiveConnection.UpdateDesignMode();
                    }

                    var preEntity = cmd?.CreateNewEntity(null, 0);
                    var type = preEntity?.GetViewModelType();
                    // The first command's entity has no view-model type, so the other start
                    // command (lookup with true) is tried once.
                    if (type == null && !checkStartCmd)
                    {
                        cmd = Command.GetStartCommand(true);
                        preEntity = cmd?.CreateNewEntity(null, 0);
                        type = preEntity?.GetViewModelType();
                    }

                    if (Connection.IsActiveAndValid && SyncSettings.SyncOnConnection)
                    {
                        DisableChartsLoading = true;
                    }

                    // A start command with no page of its own is run 1.5 seconds later on the main
                    // thread instead. thePage stays null, so one of the fallback views below is
                    // shown meanwhile.
                    if (preEntity != null && type != null)
                    {
                        thePage = CreatePageAndViewModel(type, preEntity);
                    }
                    else if (cmd != null && cmd.CmdType == CommandType.Start)
                    {
                        // start command may have a command to execute in the background after the connection is complete
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(1500); // give GUI a chance to complete transisitons
                            await cmd.Execute(null);
                        });
                    }

                    DisplaySettings.ResetScreenState();
                    var state = DisplaySettings.DeviceScreenState;
                }
            }

            // A failure while reading saved connections is only logged, and start-up falls through
            // to the login view.
            if (thePage == null)
            {
                try
                {
                    if (Database.Connections.Count > 0)
                    {
                        thePage = CreatePageAndViewModel(typeof(ConnectionsViewModel));
                    }
                }
                catch (Exception e)
                {
                    Logger.AddErrorToLog(e);
                }
            }

            if (thePage == null)
            {
                thePage = CreatePageAndViewModel(typeof(LoginViewModel));
            }

            // The root page cannot go back, and its view model learns that it was created during
            // start-up.
            if (thePage?.BindingContext is BaseViewModel)
            {
                (thePage.BindingContext as BaseViewModel).HasBackButton = false;
                (thePage.BindingContext as BaseViewModel).FromInitApp = true;
            }

            AppSettings.Init();
            return thePage;
        }

        /// <summary>
        /// Builds up to maxServers portal entries from enterprise keys of the form
        /// "Server{i}\tServer{i}Url" and "Server{i}\tServer{i}Name". Both values must be present
        /// and non-empty, so gaps in the numbering are skipped. For i = 2 the keys are
        /// "Server2\tServer2Url" and "Server2\tServer2Name".
        /// </summary>
        private void readCustomPortaLUrls()
        {
            if (enterpriseConfiguration?.Count > 0)
            {
                // A missing UserEmail key becomes an empty string, which is shared by every entry.
                if (!enterpriseConfiguration.TryGetValue("UserEmail", out string userEmail))
                {
                    userEmail = string.Empty;
                }

                // The list is replaced, not appended to, so reading the configuration again cannot
                // duplicate entries.
                INSTANCE.CustomPortalUrls = new List<CustomPortalConnections>();
                for (int i = 1; i <= maxServers; i++)
                {
                    if (enterpriseConfiguration.TryGetValue($"Server{i}\tServer{i}Url", out string url) &&
                        enterpriseConfiguration.TryGetValue($"Server{i}\tServer{i}Name", out string name) &&
                        !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(name))
                    {
                        INSTANCE.CustomPortalUrls.Add(new CustomPortalConnections()
                        {
                            ServerURL = url,
                            ServerDisplayName = name,
                            UserEmail = userEmail
                        });
                    }
                }
            }
        }

        public static bool IsDesignApp { get { return Connection.IsActiveAndValid && Connection.ActiveConnection.IsDesignerMode; } }

        /// <summary>
        /// Downloads a file to a temporary local file and returns its path, or null. It runs on a
        /// pool thread, resolves the URI through buildServerUriAsync, and rejects a result that is
        /// not an absolute URI with an error. A loading popup is shown for the download and always
        /// hidden again.
        /// </summary>
        public async Task<string> downloadFile(string title, string uri, string attachmentName = null)
        {
            return await Task<string>.Run(async () =>
            {
                string tempFile = null;
                Exception ex = null;
                // The original URI is kept because uri is replaced by the resolved address below.
                // The temp file name and the error-check decision are both derived from the
                // original.
                string origuri = uri;
                uri = await WebServiceClient.buildServerUriAsync(uri);
                if (tempFile != null && !tempFile.Equals(uri))
                {
                    return tempFile;
                }

                if (!Uri.TryCreate(uri, UriKind.Absolute, out var dlUri))
                {
                    await ShowErrorAndWait(string.Format(Translate.getTranslation("path_error_with_name"), uri));
                    return null;
                }

                IFileManagement fileManager = DependencyService.Get<IFileManagement>();
                PopupMenu.ShowLoading(title + "...", false);
                try
                {
                    tempFile = fileManager.TempFileName(origuri, attachmentName);
                    // When shouldCheckForError is false for the original URI, the download client
                    // is asked to drop errors.
                    bool removeErrors = !WebServiceClient.shouldCheckForError(origuri);
                    string resFile =  await DependencyService.Get<IHttpClient>().DownloadFile(uri, tempFile, removeErrors);
                    // An empty result returns null without a message here. Errors for that case
                    // are left to the download client.
                    if (string.IsNullOrEmpty(resFile))
                    {
                        return null;
                    }

                    // The client may save to a different path than the one requested, and that
                    // path is returned instead.
                    if (!resFile.Equals(tempFile))
                    {
                        tempFile = resFile;
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                }
                finally
                {
                    PopupMenu.HideLoading();
                }

                // The exception is shown only after finally has hidden the loading popup, so the
                // message is not covered by it.
                if (ex != null)
                {
                    await INSTANCE.ShowExceptionAndWait(ex);
                    return null;
                }

                return tempFile;
            });
        }

        /// <summary>
        /// Accepts relative or absolute text. If no Uri can be built, the attempt is only logged.
        /// </summary>
        public static void OpenrUriInBrowser(string url)
        {
            Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri);
            if (uri != null)
            {
                OpenrUriInBrowser(uri);
            }
            else
            {
                Logger.AddMessageToLog("OpenrUriInBrowser: Couldn't create valid Uri from: " + url);
            }
        }

        /// <summary>
        /// On Android the platform service opens AbsoluteUri. Elsewhere Xamarin.Essentials'
        /// Launcher is used without awaiting it.
        /// </summary>
        public static void OpenrUriInBrowser(Uri uri)
        {
            if (uri != null)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<ISystemMethods>().OpenUri(uri.AbsoluteUri);
                }
                else
                {
                    Launcher.OpenAsync(uri);
                }
            }
            else
            {
                Logger.AddMessageToLog("OpenrUriInBrowser uri is null");
            }
        }
        /// <summary>
        /// Opens a link or attachment. uriRecieved may carry a second line with a PDF alternative.
        /// External web links can go straight to the browser, mail requests download the file and
        /// hand it to SendReport, and HTML goes to the in-app web view. Other files are downloaded
        /// and opened, on iOS in the web view when the type allows it, with the browser as fallback
        /// elsewhere. All exceptions are only logged.
        /// </summary>
        public async Task OpenUri(string uriRecieved, string title, string mail = null, string attachmentName = null, bool doNotShare = false)
        {
            try
            {
                IFileManagement filemanager = DependencyService.Get<IFileManagement>();
                // For "a.html\nb.pdf", uri becomes "a.html" and pdf becomes "b.pdf". With a single
                // line pdf stays empty.
                string[] urls = uriRecieved.Split('\n');
                var uri = urls[0];
                string pdf = string.Empty;

                if (urls.Length > 1)
                {
                    pdf = urls[1];
                }

                string recExt = WebServiceClient.getUriExtension(uri);
                // A query string after the extension still counts as HTML, so "report.html?id=3"
                // matches through ".html?" even if getUriExtension does not return ".html" for it.
                bool isHtml = recExt.Equals(".htm") || recExt.Equals(".html") || uri.ToLower().Contains(".htm?") || uri.ToLower().Contains(".html?");
                bool isMail = !string.IsNullOrEmpty(mail);
                string uristring = await WebServiceClient.buildServerUriAsync(uri);
                // buildServerUriAsync changes only addresses it maps to the server, so a changed
                // result marks a server file.
                bool serverFile = !uri.Equals(uristring);
                string tempFile = string.Empty;

                // With the browser setting on, a plain http(s) link that needs no server mapping
                // and is not being mailed is handed to the browser and nothing is downloaded.
                if (!isMail && !serverFile && AdvancedSettings.OpenAttachmentFileInBrowser && uri.StartsWith("http"))
                {
                    OpenrUriInBrowser(uri);
                    return;
                }

                // Server files are never sent to the browser. This is only logged, and handling
                // continues with the download.
                if (AdvancedSettings.OpenAttachmentFileInBrowser && serverFile && !isMail)
                {
                    Logger.AddMessageToLog("OpenUri: server file: " + uri + ", should not be opened in browser");
                }

                // The extension is taken from the whole received text and appended to the
                // attachment name if it is missing.
                addExtentionIfMissing(uriRecieved, ref attachmentName);
                if (!isHtml || isMail)
                {
                    // On iOS, a viewable attachment that is still being processed and has no local
                    // content yet gets a message and is not opened.
                    if (Device.RuntimePlatform == Device.iOS && MayShowInWebLink(uriRecieved) && Peripherals.ProcessingAttachment && filemanager.GetFileSize(uriRecieved) <= 0)
                    {
                        await INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("attachment_processing"));
                        return;
                    }

                    // On UWP, a resolved path under the parent of the app's files folder is opened
                    // directly. If that fails, the code falls through to the download.
                    if (Device.RuntimePlatform == Device.UWP && !string.IsNullOrEmpty(uristring) && uristring.StartsWith(Directory.GetParent(filemanager.FilesPath).FullName))
                    {
                        if (await filemanager.OpenFile(uri))
                        {
                            return;
                        }
                    }

                    // For mail with a PDF line, the PDF is downloaded and attached instead of the
                    // first URI.
                    tempFile = await downloadFile(title, isMail && !string.IsNullOrEmpty(pdf) ? pdf : uri, attachmentName);
                    if (tempFile == null || filemanager.GetFileSize(tempFile) <= 0)
                    {
                        Logger.AddMessageToLog("OpenUri: can't open uri: " + (tempFile == null ? "temp file is null" : $"file: {uriRecieved} size: {filemanager.GetFileSize(tempFile)}"));
                        return;
                    }

                    // From here uristring points at the local temp copy, so the views below show
                    // the downloaded file.
                    uristring = new Uri(tempFile).ToString();
                }

                if (isMail)
                {
                    await filemanager.SendReport(tempFile, mail, title, attachmentName);
                    return;
                }
                string urlShare = null;
                // HTML is shown in WebLinkViewModel. With a PDF line the downloaded PDF goes
                // along, or null when the download is empty. Otherwise, unless doNotShare, the
                // share target is a downloaded copy for server files and the address itself for
                // other links.
                if (isHtml)
                {
                    if (!string.IsNullOrEmpty(pdf))
                    {
                        tempFile = await downloadFile(title, pdf, attachmentName);
                        if (tempFile == null || filemanager.GetFileSize(tempFile) <= 0)
                        {
                            tempFile = null;
                        }
                    }
                    else if (!doNotShare)
                    {
                        urlShare = serverFile ? await downloadFile(title, uri, null) : uristring;
                    }

                    await INSTANCE.NavigateTo<WebLinkViewModel>(new WebModelArguments(uristring, title, tempFile, urlShare));
                    return;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The web view is used only for the listed viewable types. Anything else goes
                    // to the platform file opener.
                    if (MayShowInWebLink(tempFile))
                    {
                        string attachmentExtension = WebServiceClient.getUriExtension(uristring);
                        if (uristring != null && uristring.StartsWith("file:/")) // display inside web view doesn't support file from file system.
                        {
                            // Only jpg and heic get the HTML wrapper. The share target stays the
                            // image's own file URI held in tempCode, not the generated HTML page.
                            if (attachmentExtension.Equals(".jpg") || attachmentExtension.Equals(".heic"))
                            {
                                string tempCode = uristring;
                                string tempImagePath = filemanager.CreateFileWithContent(".html", imageHtmlStartCode + uristring + imageHtmlEndCode, false);
                                uristring = new Uri(tempImagePath).ToString();
                                await INSTANCE.NavigateTo<WebLinkViewModel>(new WebModelArguments(uristring, title, shareUrl: tempCode));
                                return;
                            }
                        }

                        await INSTANCE.NavigateTo<WebLinkViewModel>(new WebModelArguments(uristring, title, shareUrl: doNotShare ? null : uristring));
                    }
                    else
                    {
                        await filemanager.OpenFile(tempFile);
                    }
                }
                else if (!await filemanager.OpenFile(tempFile))
                {
                    OpenrUriInBrowser(uri);
                }
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
            }
        }

        /// <summary>
        /// True only while sharing is on, at most maxShareMinutes have passed since it was enabled,
        /// and a single URL is set. A share enabled at minute 0 still counts at minute 10 and no
        /// longer at 10.5.
        /// </summary>
        public bool FileSharingEnabled
        {
            get
            {
                if (fileSharingEnabled)
                {
                    if ((DateTime.UtcNow - fileSharingEnabledTime).TotalMinutes <= maxShareMinutes)
                    {
                        return !string.IsNullOrEmpty(FileSharingUrl);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same time window, but it checks the list set by EnableFileSharing. An empty list still
        /// counts, since only null is rejected.
        /// </summary>
        public bool MultipleFileSharingEnabled
        {
            get
            {
                if (fileSharingEnabled)
                {
                    if ((DateTime.UtcNow - fileSharingEnabledTime).TotalMinutes <= maxShareMinutes)
                    {
                        return MultipleFileSharingUrl != null;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same timestamp as file sharing, because both are enabled by one
        /// EnableFileSharing call.
        /// </summary>
        public bool TextSharingEnabled
        {
            get
            {
                if (textSharingEnabled)
                {
                    return (DateTime.UtcNow - fileSharingEnabledTime).TotalMinutes <= maxShareMinutes;
                }

                return false;
            }
        }

        public void EnableFileSharing(bool enable, string url = null, string copiedText = null, List<string> multipleUrls = null)
        {
            // Each call sets both the list and the single url, so a share replaces what was shared
            // before, and turning sharing off clears it.
            if (multipleUrls != null)
            {
                MultipleFileSharingUrl = multipleUrls;
                FileSharingUrl = null;
            }
            else
            {
                MultipleFileSharingUrl = null;
                FileSharingUrl = url;
            }
            // Enabling has an effect only when there is something to share. Turning it on with no
            // URL or list leaves file sharing off.
            fileSharingEnabled = enable && (!string.IsNullOrEmpty(FileSharingUrl) || MultipleFileSharingUrl != null);
            FileSharingText = copiedText;
            textSharingEnabled = enable && !string.IsNullOrEmpty(FileSharingText);
            // The toast and the timestamp are only set when enabling, so disabling does not
            // restart the 10-minute window.
            if (enable)
            {
                DependencyService.Get<IToastManager>().ShowToast(Translate.getTranslation("copied_successfully"));
                fileSharingEnabledTime = DateTime.UtcNow;
            }

            // The message is sent after every call, enable or disable, so listeners can refresh
            // their sharing state.
            MessagingCenter.Send<object>(string.Empty, "SendSharingEnabledMessage");
        }

        /// <summary>
        /// Closes the app when the timeout in minutes has passed since the app has been stopped.
        /// </summary>
        /// <param name="stoppedTime"></param>
        public static void CheckTimeout(DateTime? stoppedTime)
        {
            // TimeOut comes from the start command, and 0 or less turns the check off. stoppedTime
            // is compared with UtcNow, so it is taken to be UTC. With TimeOut 30 and a stop 30.5
            // minutes ago, 30.5 > 30 and the app closes.
            if (stoppedTime.HasValue && stoppedTime.HasValue && TimeOut > 0)
            {
                DateTime stopTime = stoppedTime.Value;
                double diffmins = (DateTime.UtcNow - stopTime).TotalMinutes;
                if (diffmins-- > TimeOut)
                {
                    INSTANCE.CloseApp(false);
                }
            }
        }
        /// <summary>
        /// Lower-cases the name first, so "Scan.PDF" is compared as ".pdf". Matches when
        /// getUriExtension yields one of the listed dotted extensions.
        /// </summary>
        private bool MayShowInWebLink(string file)
        {
            string[] supportedTypes = { ".htm", ".html", ".jpg", ".jpeg", ".heic", ".png", ".pdf" };
            file = file.ToLower();
            string ext = WebServiceClient.getUriExtension(file);
            for (int i = 0; i < supportedTypes.Length; i++)
            {
                if (ext.Equals(supportedTypes[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends the URL's extension to the document name when the name lacks it. With url
        /// ".../report.pdf" and docno "INV7" the result is "INV7.pdf"; "INV7.pdf" stays as it is,
        /// and an empty name or extension changes nothing.
        /// </summary>
        private void addExtentionIfMissing(string url, ref string docno)
        {
            if (string.IsNullOrEmpty(docno))
            {
                return;
            }

            string ext = WebServiceClient.getUriExtension(url);
            if (string.IsNullOrEmpty(ext) || docno.EndsWith(ext))
            {
                return;
            }

            docno += ext;
        }

        /// <summary>
        /// The LastKnownPosition setter already derives a timestamp from the position, and the
        /// explicit timestamp given here then replaces it.
        /// </summary>
        public void SetPosition(PriraLix.MobileErp.Models.Position p, DateTime timestamp)
        {
            LastKnownPosition = p;
            positionTimestamp = timestamp;
        }

        /// <summary>
        /// iOS never asks for an update here. Elsewhere an update is needed once the stored
        /// position is at least PositionMaxAgeInMinutes old: with 11 minutes, a 10-minute-old
        /// position is kept and an 11-minute-old one is refreshed.
        /// </summary>
        public bool NeedsPositionUpdate
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return false;
                }

                if ((DateTime.UtcNow - positionTimestamp).TotalMinutes < PositionMaxAgeInMinutes)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The getter hides a stale position by returning null, so callers see "no position"
        /// instead of an outdated one.
        /// </summary>
        public PriraLix.MobileErp.Models.Position LastKnownPosition
        {
            get
            {
                return NeedsPositionUpdate ? null : _lastKnownPosition;
            }
            // The position's Timestamp is parsed exactly as yyyyMMddHHmmss with the current
            // translation culture. An empty or unparsable value, and also a null position, ends
            // with the current UTC time as its age.
            set
            {
                _lastKnownPosition = value;
                try
                {
                    if (string.IsNullOrEmpty(value.Timestamp))
                    {
                        positionTimestamp = DateTime.UtcNow;
                    }
                    else
                    {
                        positionTimestamp = DateTime.ParseExact(value.Timestamp, "yyyyMMddHHmmss", Translate.CurrentCulture);
                    }
                }
                catch (Exception)
                {
                    positionTimestamp = DateTime.UtcNow;
                }
            }
        }

        public PriraLix.MobileErp.Models.Position LastSentPosition { get; set; }

        private void pagePushed(Xamarin.Forms.Page page)
        {
            CallAppearing();
        }

        /// <summary>
        /// needToSync runs before OnDisappearing because it reads the view model's state and clears
        /// its one-shot AutoSyncOnSave flag. The new top page then gets its appearing call, and the
        /// sync is started without being awaited.
        /// </summary>
        private void pagePopped(Xamarin.Forms.Page page)
        {
            BaseViewModel vm = page.BindingContext as BaseViewModel;
            logNavigationForDebug(false, page, vm);
            bool syncBack = needToSync(vm);
            vm?.OnDisappearing();
            CurrentCommand = null;
            CallAppearing();
            if (syncBack)
            {
                Sync.Synchronize().ContinueWith(t =>
                {
                });
            }

            // Clearing the binding detaches the popped ContentPage from its view model.
            if (page is ContentPage)
            {
                page.BindingContext = null;
            }
        }

        /// <summary>
        /// Decides whether popping this view model should start a sync. A pending AutoSyncOnSave
        /// always wins and is consumed. Otherwise the auto-sync preference must be on, except for
        /// card payments, and certain page and list kinds are excluded. Even then a sync starts
        /// only if pending changes are sent, ready or never tried.
        /// </summary>
        private bool needToSync(BaseViewModel vm)
        {
            if (vm != null && vm.AutoSyncOnSave)
            {
                vm.AutoSyncOnSave = false;
                return true;
            }

            if (vm == null || (!(vm is CCPaymentViewModel) && !Preference.GetState("AutoSyncStateKey", false, null)))
            {
                return false;
            }

            if (vm is PageViewModel)
            {
                Record rec = vm.ToolbarReferenceRecord;
                if (rec == null)
                {
                    return false;
                }

                // A page of a child table (one with a FatherName) syncs on its own only when the
                // view model requests AutoSync.
                if (!(vm as PageViewModel).AutoSync && !string.IsNullOrEmpty(rec.Table.FatherName))
                {
                    return false;
                }

                if ((vm as PageViewModel).myPage != null)
                {
                    // Leaving an edit page does not sync, except for signature pages.
                    if ((vm as PageViewModel).myPage.PageType == Models.PageType.Edit && !(vm is SignatureViewModel))
                    {
                        return false;
                    }
                }
            }
            else if (vm is RecordListViewModel)
            {
                RecordList rec = (vm as RecordListViewModel).RecList;
                // Lists of child records, change-detail lists and experience or extra-data lists
                // never trigger a sync on back.
                if (rec != null && rec.ParentRecord != null)
                {
                    return false;
                }

                if (rec is ChangeDetailsList)
                {
                    return false;
                }

                if (rec != null && (rec.ListType == Models.ListType.ExperienceList || rec.ListType == Models.ListType.ExtraDataList))
                {
                    return false;
                }
            }
            else if (vm is WebLinkViewModel)
            {
                return false;
            }

            if (Connection.IsActiveAndValid)
            {
                var changes = Connection.ActiveConnection.AllPendingChanges;
                if (changes?.Any(c => c.Status == Status.SentSuccessfully || c.Status == Status.NeverTryToSend || c.Status == Status.ReadyToSend) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any returned row means the page is registered for that connection name in
        /// ConnectionPages.
        /// </summary>
        private static bool connHasPage(Connection c, string page)
        {
            return Database.ExecuteQuery("select 1 from ConnectionPages where ConnectionName = ? and PageName = ?", new object[] { c.Name, page, typeof(int) }).Any();
        }

        /// <summary>
        /// Leaves edit mode, then connects only if conn is not already the valid active connection.
        /// notificationConnect is true only while connecting, and false is returned if the
        /// connection fails.
        /// </summary>
        private static async Task<bool> tryToSwitchConnection(Connection conn)
        {
            if (!Connection.IsActiveAndValid || !Connection.ActiveConnection.Name.Equals(conn.Name))
            {
                await exitEditMode();
                notificationConnect = true;
                if (!await conn.Connect())
                {
                    Logger.AddMessageToLog("open page - could not connect to " + conn.Name);
                    notificationConnect = false;
                    return false;
                }

                notificationConnect = false;
                return true;
            }
            else
            {
                await exitEditMode();
                return true;
            }
        }

        /// <summary>
        /// Builds the menu page named pageName. If the constructor throws, the connection is
        /// connected again once and construction retried. A page whose Name differs from the
        /// requested name is rejected with null.
        /// </summary>
        private static async Task<Page> createPageForExternalCommand(Connection conn, string pageName)
        {
            Page page = null;
            bool fail = false;
            try
            {
                page = new Page(pageName, CommandType.Menu, null);
            }
            catch (Exception e)
            {
                fail = true;
                Logger.AddMessageToLog("Execute External Command: Error in creating page with name: " + conn.Name + ". Will try to reconnect to this connection");
                Logger.AddErrorToLog(e);
            }

            if (fail)
            {
                if (!await conn.Connect())
                {
                    Logger.AddMessageToLog("Could not connect to " + conn.Name + " after page constructor failed");
                    notificationConnect = false;
                    return null;
                }
                else
                {
                    fail = false;
                    try
                    {
                        page = new Page(pageName, CommandType.Menu, null);
                    }
                    catch (Exception)
                    {
                        Logger.AddMessageToLog("open page - could not connect to " + conn.Name);
                        return null;
                    }
                }
            }

            if (fail || page == null || !pageName.Equals(page?.Name))
            {
                Logger.AddMessageToLog("Execute External Command: couldn't execute command ");
                return null;
            }

            return page;
        }

        /// <summary>
        /// Opens a page or runs a command requested from outside the app, for example a link or a
        /// notification. It validates the parameters, picks and switches to the matching
        /// connection, resolves the page, loads the requested record, and then presents the page or
        /// runs the named command on that record. False means nothing was opened.
        /// </summary>
        public static async Task<bool> ExecuteExternalCommand(ExternalCmdParams par)
        {
            if (par == null)
            {
                return false;
            }

            // This fixed page name only asks the platform to update the app, with no connection or
            // record involved.
            if (par.PageName?.Equals("NGV_GOOGLEPLAY") ?? false)
            {
                DependencyService.Get<ISystemMethods>().UpdateApp();
                return true;
            }

            if (!par.IsValid)
            {
                Logger.AddMessageToLog("Execute External Command: params not valid\n: ConnectionName: " + par.ConnectionName +
                    "\nPageName: " + par.PageName + "\nCommandName: " + par.CommandName + "\nKeyValue: " + par.KeyValue + "\n" +
                    $"EntityType: {par.EntityType}\nCustomerCode: {par.CustomerCode}\n" +
                    "ConnectionName: " + par.UserName + "\nPageName: " + par.CompanyCode + "\n");
                return false;
            }

            var conn = getConnectionForCommand(par);
            if (conn == null)
            {
                Logger.AddMessageToLog("Connection not found for " + par.ConnectionName);
                return false;
            }

            if (!await tryToSwitchConnection(conn))
            {
                return false;
            }

            if (par.ById)
            {
                // With ById the page name is a URL id and is translated to the real page name
                // first.
                par.PageName = BaseTable.GetPageFromUrlId(par.PageName);
                if (string.IsNullOrEmpty(par.PageName))
                {
                    Logger.AddMessageToLog("Execute External Command: by id and page name is empty");
                    return false;
                }
            }

            Page thePage = await createPageForExternalCommand(conn, par.PageName);

            if (thePage == null)
            {
                return false;
            }

            string tableName = thePage.TableName;
            PageRecord rec = thePage.Rec;
            bool success = false;
            if (par.ById)
            {
                // The key field is the one flagged IsId, or the primary key otherwise. For integer
                // keys commas are stripped, so "1,234" becomes "1234" before parsing.
                Field pk = rec?.Fields?.FirstOrDefault(f => f.IsId) ?? rec?.PK;
                if (pk?.Type == ColType.Int)
                {
                    par.KeyValue = par.KeyValue.Replace(",", string.Empty);
                }

                // A sync runs first, so a record created on the server a moment ago can be found
                // locally.
                await Sync.Synchronize();
                var idWasChanged = false;
                // When the id field is not the primary-key column, the record is looked up by id;
                // otherwise by primary key.
                if (pk != null && rec.PK?.ColumnName?.Equals(pk.ColumnName) == false)
                {
                    idWasChanged = true;
                    pk.Value = Field.ValueFromString(par.KeyValue, pk.Type);
                    success = rec.RefreshById();
                }
                else if (rec.PK != null)
                {
                    rec.PK.Value = Field.ValueFromString(par.KeyValue, rec.PK.Type);
                    success = rec.Refresh();
                }

                // A record not found locally is fetched from the server for this table and key,
                // and the same lookup is tried once more.
                if (!success && pk?.Value != null)
                {
                    await Command.activateExternalAutoFetch(tableName, pk.Value);
                    success = idWasChanged ? rec.RefreshById() : rec.Refresh();
                    if (!success)
                    {
                        Logger.AddMessageToLog($"open page - record {par.KeyValue} not found");
                    }
                }
                pk = null;
            }
            else
            {
                if (rec.PK != null)
                {
                    rec.PK.Value = Field.ValueFromString(par.KeyValue, rec.PK.Type);
                }
                // Without ById the key is written straight into the primary key and the page
                // reloads its record.
                success = thePage.RefreshRecord();
            }

            Logger.AddMessageToLog("open page - record " + par.KeyValue + (success ? " found" : " not found"));

            if (!success)
            {
                return false;
            }

            // Page presents the loaded page. Command runs a new Command with that name on the
            // record, and with an empty command name nothing runs, yet true is still returned.
            switch (par.EntityType)
            {
                case EntityType.Page:
                    await thePage.Present();
                    break;
                case EntityType.Command:
                    if (!string.IsNullOrEmpty(par.CommandName))
                    {
                        var cmd = new Command(par.CommandName);
                        await cmd.Execute(rec);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Delivers scanned text. It runs on a pool thread and trims the text except for a
        /// barcode-initialised popup editor. A view model implementing IScanHandle gets the scan;
        /// otherwise the text is appended to the element on the main thread, and with no element an
        /// error or notification is shown.
        /// </summary>
        public static void AddScannerInput(InputView element, string txt)
        {
            if (string.IsNullOrEmpty(txt))
            {
                return;
            }

            Task.Run(() =>
            {
                if (!(element is PopupSingleLineEditor && (element as PopupSingleLineEditor).IsBarcodeInit))
                {
                    txt = txt.Trim();
                }

                if (INSTANCE?.CurrentViewModel is IScanHandle vm)
                {
                    // ExecuteScan is called on the pool thread, and element may be null here when
                    // the element is not an Entry.
                    vm.ExecuteScan(element as Entry, txt);
                }
                else if (element != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        element.Text += txt;
                    });
                }
                else if (element == null)
                {
                    ShowNoInputError();
                }
            });
        }
        /// <summary>
        /// With no popup open the error is shown as a message. With a popup open only a
        /// notification is raised, so the popup is not disturbed.
        /// </summary>
        internal static void ShowNoInputError()
        {
            if (INSTANCE?.popupPage == null)
            {
                INSTANCE?.ShowError("scanner_no_input_field");
            }
            else
            {
                NotificationsViewModel.MakeNotification();
            }
        }

        /// <summary>
        /// UWP only. The title is the instance title, then " - " and the connection name when both
        /// exist, so "Branch A" and "Sales" give "Branch A - Sales".
        /// </summary>
        internal void SetApplicationWindowTitle()
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            string title = string.Empty;
            if (!string.IsNullOrEmpty(AppInstanceTitle))
            {
                title += AppInstanceTitle;
            }

            if (Connection.IsActiveAndValid)
            {
                title += (!string.IsNullOrEmpty(title) ? " - " : string.Empty) + Connection.ActiveConnection?.Name;
            }

            if (title.IsRTLString())
            {
                // U+200F, the right-to-left mark, makes a right-to-left title display in the right
                // direction.
                title = "\u200F" + title;
            }

            DependencyService.Get<ISystemMethods>().SetWindowTitle(title);
        }

        /// <summary>
        /// Sort key that puts favorite connections first, in favorite order. Every connection gets
        /// 999999 when there are no favorites, and a connection without a favorite gets 99999.
        /// </summary>
        private static int getFavoriteIndex(List<FavoriteCommand> fav, Connection c)
        {
            if (fav == null || fav.Count == 0)
            {
                return 999999;
            }
            else
            {
                FavoriteCommand foundFavorite = fav.FirstOrDefault(f => f.ConnectionName.Equals(c.Name));
                if (foundFavorite != null)
                {
                    return fav.IndexOf(foundFavorite);
                }
            }

            return 99999;
        }

        /// <summary>
        /// Finds the connection for an external request in three steps, each sorted by favorite
        /// rank, then synced before never synced, then latest sync first. The steps are: match by
        /// customer code, user and company, then by name (or by URL id when ById), then by
        /// "company:file" in the URL id. Where a page name is given, the connection must also have
        /// that page unless ignorePageName is set.
        /// </summary>
        private static Connection getConnectionForCommand(ExternalCmdParams par, bool ignorePageName = false)
        {
            if (par == null)
            {
                return null;
            }

            Connection conn = null;
            Logger.AddMessageToLog(string.Format("trying to open record {1} in page {0} of connection {2}", par.PageName ?? string.Empty, par.KeyValue ?? string.Empty, par.ConnectionName));

            var fav = Database.GetFavorites()?.ToList();
            if (!string.IsNullOrEmpty(par.CustomerCode))
            {
                // SyncTimestamp is ordered as text, so newest-first relies on its string format
                // sorting like time.
                foreach (var c in Database.GetConnectionsByCode(par.CustomerCode, par.UserName, par.CompanyCode).OrderBy(c => getFavoriteIndex(fav, c)).ThenBy(c => string.IsNullOrEmpty(c.SyncTimestamp) ? 2 : 1).ThenByDescending(c => c.SyncTimestamp))
                {
                    // Matches found by customer code are used only for ById requests with a page
                    // name. Other requests go on to the name lookup.
                    if (par.ById && !string.IsNullOrEmpty(par.PageName))
                    {
                        if (ignorePageName || connHasPage(c, par.PageName))
                        {
                            conn = c;
                            break;
                        }
                    }
                }
            }

            if (conn == null)
            {
                foreach (var c in Database.Connections?.Where(c => !par.ById ? c.Name?.Equals(par.ConnectionName) == true : c.IdToRunFromURL?.Equals(par.ConnectionName) == true)
                    .OrderBy(c => getFavoriteIndex(fav, c)).ThenBy(c => string.IsNullOrEmpty(c.SyncTimestamp) ? 2 : 1).ThenByDescending(c => c.SyncTimestamp))
                {
                    // conn is assigned on every pass, so when no page check breaks the loop, the
                    // last connection in the sort order is kept.
                    conn = c;
                    if (par.ById && !string.IsNullOrEmpty(par.PageName))
                    {
                        if (ignorePageName)
                        {
                            break;
                        }
                        else if (connHasPage(c, par.PageName))
                        {
                            break;
                        }
                    }
                }
            }

            if (conn == null && par.ById)
            {
                // The ById name is read as "company:file". For "C1:file1", connection ids
                // registered for company "C1" are tried, keeping connections whose URL id ends
                // with ":file1".
                var spl = par.ConnectionName.Split(':');
                if (spl.Length >= 2)
                {
                    var iniFile = spl[1];
                    var ids = Database.ExecuteQuery("select ConnectionId from ConnectionCompanies where Company = ?", new object[] { spl[0], typeof(string) });
                    if (ids != null && ids.Count() > 0)
                    {
                        foreach (var id in ids.Select(r => r[0] as string))
                        {
                            foreach (var c in Database.Connections?.Where(c => c.Id.Equals(id) && c.IdToRunFromURL.EndsWith(":" + iniFile)).OrderBy(c => getFavoriteIndex(fav, c)).ThenBy(c => string.IsNullOrEmpty(c.SyncTimestamp) ? 2 : 1).ThenByDescending(c => c.SyncTimestamp))
                            {
                                conn = c;
                                if (!string.IsNullOrEmpty(par.PageName))
                                {
                                    if (ignorePageName)
                                    {
                                        break;
                                    }
                                    else if (connHasPage(c, par.PageName))
                                    {
                                        break;
                                    }
                                }
                            }

                            // The outer loop stops at the first company id that gave a connection
                            // having the page. Otherwise the last candidate found stays in conn.
                            if (conn != null && !string.IsNullOrEmpty(par.PageName) && (ignorePageName || connHasPage(conn, par.PageName)))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return conn;
        }

        /// <summary>
        /// Clears Stopped and replays the navigation that NavigateToType saved while stopped. It is
        /// not awaited, and the saved target is cleared either way.
        /// </summary>
        public void NavigateToStoppedVM()
        {
            INSTANCE.Stopped = false;
            if (StoppedVMType != null && StoppedArgs != null)
            {
                NavigateToType(StoppedVMType, StoppedArgs).ContinueWith(x =>
                {
                });

            }

            StoppedVMType = null;
            StoppedArgs = null;
        }

        /// <summary>
        /// NavigateToType sets NavigationInProgress before pushing, and the push and pop events
        /// release it here.
        /// </summary>
        private void navPage_Pushed(object sender, NavigationEventArgs e)
        {
            NavigationInProgress = false;
            this.pagePushed(e.Page);
        }

        private void navPage_Popped(object sender, NavigationEventArgs e)
        {
            NavigationInProgress = false;
            this.pagePopped(e.Page);

        }

        public async Task NavigateTo<T>(object args = null) where T : BaseViewModel
        {
            await NavigateToType(typeof(T), args);
        }

        /// <summary>
        /// Keeps a second limit warning from opening while the first is still shown.
        /// </summary>
        private bool navigationLimitWarning { get; set; }

        /// <summary>
        /// Navigates to the view for vmType on a pool thread. While Stopped the target is only
        /// remembered. IgnoreNavigationOnce consumes one request and shows queued errors instead.
        /// Over the page limit a warning is shown. A request arriving while another navigation is
        /// in progress is dropped, not queued. Otherwise any popup is closed, the page is built,
        /// and it is shown as a popup (modal) or pushed.
        /// </summary>
        public async Task NavigateToType(Type vmType, object args)
        {
            await Task.Run(async () =>
            {
                try
                {
                    if (INSTANCE.Stopped)
                    {
                        StoppedVMType = vmType;
                        StoppedArgs = args;
                        return;
                    }

                    if (INSTANCE.IgnoreNavigationOnce)
                    {
                        INSTANCE.IgnoreNavigationOnce = false;
                        if (disabledErrors?.Any() == true)
                        {
                            await ShowDisabledErrorsAsync();
                        }

                        return;
                    }

                    if (this.navigation != null && this.navigation.NavigationStack != null)
                    {
                        PopupMenu.HideLoading();
                        if (!navigationLimitWarning && this.navigation.NavigationStack.Count >= maxPagesNumber)
                        {
                            if (!navigationLimitWarning)
                            {
                                navigationLimitWarning = true;
                                await ShowErrorAndWait(Translate.getTranslation("navigation_exceeded"), true);
                                navigationLimitWarning = false;
                            }

                            this.NavigationInProgress = this.ResetNavigation = false;
                        }
                        else if (!NavigationInProgress)
                        {
                            this.NavigationInProgress = true;
                            // Every new page starts with automatic input type.
                            LastInputType = InputType.Auto;
                            if (this.popupExist)
                            {
                                RemovePopup(this.popupPage);
                            }

                            // Handlers subscribed by pages that the reset will remove are detached
                            // before the new page subscribes its own.
                            if (ResetNavigation)
                            {
                                RemoveRecordChangedEvents();
                            }

                            var page = CreatePageAndViewModel(vmType, args);
                            if (Device.RuntimePlatform == Device.UWP)
                            {
                                NavigationPage.SetHasBackButton(page, false);
                            }

                            // CreatePageAndViewModel has just set CurrentViewModel to the new view
                            // model.
                            BaseViewModel theVM = CurrentViewModel;

                            if (page == null)
                            {
                                Logger.AddMessageToLog($"Navigate to {vmType}, page is null");
                                this.NavigationInProgress = this.ResetNavigation = false;
                                return;
                            }

                            this.logNavigationForDebug(true, page, theVM);
                            // Modal view models are not bound by CreatePageAndViewModel, so the
                            // popup and its content are bound here. Once the popup is shown,
                            // CurrentViewModel goes back to the underlying page's view model.
                            if (page != null && theVM != null && theVM.IsModal)
                            {
                                page.BindingContext = theVM;
                                (page as PopupView).Content.BindingContext = theVM;

                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await this.addPopup(page as PopupView);
                                });
                                if (CurrentPage != null)
                                {
                                    CurrentViewModel = CurrentPage.BindingContext as BaseViewModel;
                                }

                                if (popupColor != default(Color) && popupPage != null && popupPage is PopupDialogView)
                                {
                                    (popupPage as PopupDialogView).setMessageColor(popupColor);
                                }
                            }
                            else
                            {
                                // The flag is copied and cleared before the push, so a navigation
                                // started during the push does not repeat the reset. After the
                                // push everything below the new page is removed and the back
                                // button becomes available again.
                                bool resetNavigation = ResetNavigation;
                                ResetNavigation = false;
                                
                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await this.navigation.PushAsync(page);
                                });
                                if (resetNavigation)
                                {
                                    await Device.InvokeOnMainThreadAsync(() => ClearNavigationStack());
                                    justConnected = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On failure the in-progress flag is released, so later navigations are not
                    // dropped.
                    Logger.AddErrorToLog(exc);
                    NavigationInProgress = false;
                }
            });
        }

        /// <summary>
        /// Records the top page at once and runs its appearing logic later on the main thread. Only
        /// on the constructor's call does it also send a pending crash report and resume an
        /// autosaved catalog in the background.
        /// </summary>
        private void CallAppearing(bool fromConstructor = false)
        {
            if (this.navigation.NavigationStack.Count > 0)
            {
                this.CurrentPage = this.navigation.NavigationStack[this.navigation.NavigationStack.Count - 1];

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (fromConstructor)
                    {
                        await Logger.SendCrashReport();
                    }

                    if (fromConstructor && CatalogListViewModel.HasAutoSaveValues)
                    {
                        Task.Run(async () =>
                        {
                            await CatalogListViewModel.ContinuePreviousCatalog();
                        });
                    }

                    this.callOnAppearing();
                });
            }
        }

        /// <summary>
        /// Searches from the top of the stack down and returns the first non-empty search text of a
        /// record list. Errors on single pages are ignored, and with no match the result is empty.
        /// </summary>
        internal string getLastSearchedText()
        {
            for (int i = this.navigation.NavigationStack.Count - 1; i >= 0; i--)
            {
                try
                {
                    var rvm = this.navigation.NavigationStack.ElementAt(i)?.BindingContext as RecordListViewModel;
                    if (rvm != null && !string.IsNullOrEmpty(rvm.LastSearchText))
                    {
                        return rvm.LastSearchText;
                    }
                }
                catch (Exception)
                {
                }
            }

            return string.Empty;
        }

        private InputType? _lastInputType { get; set; }
        /// <summary>
        /// Reads as Auto until something sets it.
        /// </summary>
        public InputType LastInputType { get => (_lastInputType??InputType.Auto); set =>_lastInputType = value; }

        internal string getLastInputType()
        {
            return LastInputType.ToString();
        }

        /// <summary>
        /// Takes the view model from the current page's binding context, so CurrentViewModel
        /// follows whatever page is on top.
        /// </summary>
        private void callOnAppearing()
        {
            CurrentViewModel = CurrentPage?.BindingContext as BaseViewModel;
            if (CurrentViewModel != null)
            {
                CurrentViewModel.OnAppearing();
            }
        }

        /// <summary>
        /// iOS does not allow closing, so only a message is shown, in English when server debug
        /// mode is on. Elsewhere the user confirms first (the warning is not logged), then the exit
        /// is logged and the app closes.
        /// </summary>
        public async Task ConfirmExitAndCloseApp(bool fromCommand = false)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                await INSTANCE.ShowErrorAndWait(IsServerDebugMode ? "Please close app manually" : Translate.getTranslation("command_not_work_in_ios"), true);
                return;
            }

            if (await INSTANCE.ShowWarningAndWait(Translate.getTranslation("exit_confirm_message"), Translate.getTranslation("exit_confirm_title"), false))
            {
                Logger.AddMessageToLog("App closed " + (fromCommand ? "by Exit command" : "manually"));
                this.CloseApp();
            }
        }

        /// <summary>
        /// fromDestroy skips the platform close call, for callers where the platform is already
        /// ending the app.
        /// </summary>
        public void CloseApp(bool fromDestroy = false)
        {
            CleanUp();
            if (!fromDestroy)
            {
                DependencyService.Get<ISystemMethods>().CloseApp();
            }
        }

        /// <summary>
        /// Order: permission state is reset, the active connection and temp files are cleared, the
        /// database is closed, handlers are detached, and a final sync event is sent before record
        /// handlers are dropped.
        /// </summary>
        protected override void CleanUp()
        {
            PermissionsCheck.Reset();
            Cleanup();
            Database.Close();
            unregisterNavigation();

            Connectivity.ConnectivityChanged -= connectivityChanged;

            callOnDissapearing();
            base.CleanUp();
        }

        public static void CleanResource()
        {
            if (INSTANCE != null)
            {
                INSTANCE.CleanUp();
            }
        }

        /// <summary>
        /// Reconnects the current connection through Connect, which runs the start command again
        /// and resets navigation. Without a valid connection nothing happens.
        /// </summary>
        public static async Task Restart()
        {
            if (Connection.IsActiveAndValid)
            {
                await Connect(Connection.ActiveConnection);
            }
        }

        /// <summary>
        /// Clears per-connection caches after a connect. Only the newest record-changed handler
        /// survives, and the debug flag is read from preferences again on next use.
        /// </summary>
        internal static void ResetValues()
        {
            PageCellView.InitMaxQuantityValue();
            SignatureViewModel.ResetDbSignatureSize();
            resetTimeout();
            RecordListViewModel.ResetDefaults();
            NewRecordsList.ResetDefaults();
            InterestedInNewRecords.Reset();
            RemoveRecordChangedEvents(true);
            _isServerDebugMode = null;
        }

        private static int? timeOut { get; set; } = null;
        /// <summary>
        /// Read lazily from the start command's TimeOut column and cached until resetTimeout clears
        /// it.
        /// </summary>
        public static int TimeOut
        {
            get
            {
                if (timeOut == null)
                {
                    timeOut = getTimeOut();
                }

                return (int)timeOut;
            }
        }

        private static int getTimeOut()
        {
            return getParamFromStartCommand<int>("TimeOut");
        }

        internal static T getParamFromStartCommand<T>(string name, bool ignoreByAppSettings = false)
        {
            return BaseTable.GetParamFromStartCommand<T>(name, ignoreByAppSettings);

        }

        internal static string getStringParamFromStartCommand(string name)
        {
            return getParamFromStartCommand<string>(name);
        }

        /// <summary>
        /// The column must be known in the StartCommands table metadata before its name is put into
        /// the query. The first row's value is returned with its column type, or null when there is
        /// no valid connection, column or row.
        /// </summary>
        internal static TableField getParamFromStartCommand(string name)
        {
            Connection conn = Connection.IsActiveAndValid ? Connection.ActiveConnection : null;
            if (conn != null && name != null)
            {
                Column column = BaseTable.GetTable("StartCommands")?.Columns?.FirstOrDefault(c => name.Equals(c.Name));
                if (column == null)
                {
                    return null;
                }

                var result = conn.ExecuteQuery("select " + name + " from StartCommands", new Field[] { }, new ColType[] { column.Type });
                if (result != null && result.Count() > 0 && result.ElementAt(0) != null)
                {
                    object val = result.ElementAt(0)[0];
                    return new TableField() { ColumnName = name, Type = column.Type, FieldValue = val };
                }
            }

            return null;
        }

        private static void resetTimeout()
        {
            timeOut = null;
        }

        /// <summary>
        /// Any open edit on the current page is ended before switching connection or opening an
        /// external page.
        /// </summary>
        private static async Task exitEditMode()
        {
            if (INSTANCE.CurrentViewModel is PageViewModel pageVM && pageVM.IsEditMode)
            {
                await pageVM.ExitEditMode();
            }
        }

        /// <summary>
        /// Connects to c and runs its start command. Without a password or connection it returns
        /// false at once. ResetNavigation makes the start command's page the new root, and
        /// justConnected hides back navigation until that happens. Failure shows an error and
        /// clears the active connection; with no active connection left, the connections view is
        /// opened. ResetValues runs whenever the password step passed.
        /// </summary>
        public static async Task<bool> Connect(Connection c)
        {
            bool success = true;
            Exception ex = null;
            try
            {
                if (c == null || !(await c.GetPassword()))
                {
                    return false;
                }

                INSTANCE.ResetNavigation = true;
                if (!Connection.HasActiveConnection || !Connection.ActiveConnection.Id.Equals(c.Id))
                {
                    // Setting ActiveConnection is skipped for the same connection, and only the
                    // hamburger tint is refreshed then.
                    Connection.ActiveConnection = c;
                }
                else
                {
                    Connection.InitHamburgerTint();
                }

                Connection.ActiveConnection.RefreshCache();

                justConnected = true;
                AppSettings.UpdateSettings(c, false);
                // A failed start command undoes the connection: the error is shown, the active
                // connection is cleared, navigation is not reset and the settings are reset.
                if (!await Command.ExecuteStartCommand())
                {
                    justConnected = false;
                    success = false;
                    await INSTANCE.ShowErrorAndWait(Translate.getTranslation("connection_db_corrupted"));
                    Connection.ActiveConnection = null;
                    INSTANCE.ResetNavigation = false;
                    AppSettings.UpdateSettings(null, false);
                }
            }
            catch (Exception e)
            {
                success = false;
                justConnected = false;
                ex = e;
                Connection.ActiveConnection = null;
                INSTANCE.ResetNavigation = false;
            }
            // The exception is shown after the catch block: first the corruption message, then the
            // exception text.
            if (ex != null)
            {
                await INSTANCE.ShowErrorAndWait(Translate.getTranslation("connection_db_corrupted"));
                await INSTANCE.ShowExceptionAndWait(ex);
            }
            if (!Connection.HasActiveConnection)
            {
                await INSTANCE.NavigateTo<ConnectionsViewModel>();
            }

            ResetValues();

            return success;
        }

        private static bool justConnected { get; set; } = false;

        public static void Cleanup()
        {
            Connection.ActiveConnection = null;
            DependencyService.Get<IFileManagement>().CleanTempFiles();
        }

        /// <summary>
        /// Removes every page below the top one. ConnectionsView pages stay while
        /// leaveConnectionsViewAfterReset is set. Example with the flag set: [Connections, List,
        /// Page, New] becomes [Connections, New]; without it the result is [New]. A failed removal
        /// stops the loop.
        /// </summary>
        private void ClearNavigationStack()
        {
            Logger.AddMessageToLog("Starting to clear navigation stack");
            if (this.popupExist)
            {
                RemovePopup(this.popupPage);
            }

            if (this.navigation?.NavigationStack == null)
            {
                Logger.AddMessageToLog("NavigationStack is null");
                return;
            }

            bool removeConnectionsView = leaveConnectionsViewAfterReset && !this.navigation.NavigationStack.Any(p => p is ConnectionsView);
            int i = 0;
            // i points at the first page not yet kept. Removing the page at i moves the next page
            // into that slot, so i only advances past kept pages.
            while (this.navigation.NavigationStack.Count > 1 && i < this.navigation.NavigationStack.Count)
            {
                if (i == this.navigation.NavigationStack.Count - 1)
                {
                    break;
                }

                Xamarin.Forms.Page p = this.navigation.NavigationStack.ElementAt(i);
                if (leaveConnectionsViewAfterReset && p is ConnectionsView)
                {
                    ConnectionsViewModel cvm = (p as ContentPage).BindingContext as ConnectionsViewModel;
                    if (cvm != null)
                    {
                        // A kept connections view becomes a root-like page, with no back button
                        // and the favorites menu shown.
                        cvm.HasBackButton = false;
                        cvm.HasFavoriteMenu = true;
                    }

                    i++;
                    continue;
                }

                if (!removePage(p))
                {
                    break;
                }
            }

            leaveConnectionsViewAfterReset = false;
        }

        /// <summary>
        /// View model of the page just below the top, or null when there is no such page or it has
        /// no BaseViewModel.
        /// </summary>
        public BaseViewModel PrevViewModel
        {
            get
            {
                if (this.navigation == null || this.navigation.NavigationStack == null || this.navigation.NavigationStack.Count <= 1)
                {
                    return null;
                }

                var p = this.navigation.NavigationStack.ElementAt(this.navigation.NavigationStack.Count - 2);
                if (p != null && p.BindingContext != null && p.BindingContext is BaseViewModel)
                {
                    return p.BindingContext as BaseViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// Back handling, in order of precedence: close an open popup, cancel design mode, close
        /// list swipes, cancel multiple selection, let a web view go back in its own history, and
        /// only otherwise pop the page.
        /// </summary>
        public async Task NavigateBack()
        {
            if (this.popupExist)
            {
                RemovePopup(this.popupPage);
                return;
            }
            else
            {
                var viewmodel = this.CurrentViewModel;
                if (viewmodel != null && viewmodel.DesignModeEnabled)
                {
                    viewmodel.DesignCancelCommand.Execute(null);
                    return;
                }
                else if (CurrentPage is RecordListView && (CurrentPage as RecordListView).Swiped)
                {
                    (CurrentPage as RecordListView).RemoveSwipes();
                    return;
                }
                else if (CurrentPage is RecordListView recordListView && recordListView.CancelMultipleSelection())
                {
                    return;
                }
                else if (CurrentPage is WebLinkView wlview)
                {
                    // When the web view reports its own history, no page is popped here.
                    if (!wlview.HasInnerNavigateBack())
                    {
                        await popAsync();
                        return;
                    }
                }
                else
                {
                    await popAsync();
                    return;
                }
            }
        }

        private async Task popAsync()
        {
            if (IsMainThread)
            {
                await popAsyncInner();
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await popAsyncInner();
                });
            }
        }

        /// <summary>
        /// The root page is never popped. Such an attempt is only logged.
        /// </summary>
        private async Task popAsyncInner()
        {
            try
            {
                if (this.navigation.NavigationStack.Count <= 1)
                {
                    Logger.AddMessageToLog("Trying to navigate back with stack count: " + this.navigation.NavigationStack.Count.ToString(), true, true);
                    return;
                }

                await this.navigation.PopAsync();
            }
            catch (Exception exc)
            {
                Logger.AddErrorToLog(exc);
            }
        }

        /// <summary>
        /// Drops every page from the lowest page whose view model is marked needsToBeRemoved up to
        /// the top. If that page is the root, the connection is restarted first. With 5 pages and
        /// index 2 as the first invalid page, NavigateBack(3) removes the pages at indexes 4, 3 and
        /// 2.
        /// </summary>
        internal async Task RemoveInvalidPages()
        {
            if (this.navigation == null || this.navigation.NavigationStack == null || !(this.navigation.NavigationStack.Any(pg => (pg?.BindingContext as BaseViewModel)?.needsToBeRemoved == true)))
            {
                return;
            }

            int firstInvalid = this.navigation.NavigationStack.Where(pg => (pg?.BindingContext as BaseViewModel)?.needsToBeRemoved == true).
                Min(pg => navigationIndex(pg));
            if (firstInvalid <= 0)
            {
                await Restart();
            }

            NavigateBack(this.navigation.NavigationStack.Count - firstInvalid);
        }

        /// <summary>
        /// Index of page in the stack from the bottom, or -1 when it is missing.
        /// </summary>
        private int navigationIndex(Xamarin.Forms.Page page)
        {
            if (page == null || this.navigation?.NavigationStack == null || this.navigation.NavigationStack.Count <= 0)
            {
                return -1;
            }

            for (int i = 0; i < this.navigation.NavigationStack.Count; i++)
            {
                if (page.Equals(this.navigation.NavigationStack[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes num pages from the top. CurrentPage is set beforehand to the page that will be
        /// on top. On the main thread each pass removes the current top page.
        /// </summary>
        public void NavigateBack(int num)
        {
            if (this.popupExist)
            {
                RemovePopup(this.popupPage);
            }

            if (this.navigation?.NavigationStack == null || this.navigation?.NavigationStack?.Count <= 1)
            {
                return;
            }

            // When num is larger than the pages above the root, CurrentPage is left unchanged.
            if (this.navigation.NavigationStack.Count - 1 - num >= 0)
            {
                this.CurrentPage = this.navigation.NavigationStack?.ElementAt(this.navigation.NavigationStack.Count - 1 - num);
            }

            for (int i = 0; i < num; i++)
            {
                // Off the main thread nothing is removed yet, so the i-th page from the top is
                // taken now; a page pushed before the queued removal runs stays.
                var page = this.navigation.NavigationStack?.ElementAt(this.navigation.NavigationStack.Count - 1 - (IsMainThread ? 0 : i));
                if (page != null)
                {
                    if (IsMainThread)
                    {
                        removePage(page);
                    }
                    else
                    {
                        Device.InvokeOnMainThreadAsync(async () =>
                        {
                            return removePage(this.navigation?.NavigationStack?.LastOrDefault());
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The view model gets OnDisappearing and the binding is cleared before removal. A null
        /// page counts as done; a failed removal is logged and returns false, which
        /// ClearNavigationStack treats as a stop.
        /// </summary>
        private bool removePage(Xamarin.Forms.Page page)
        {
            if (page == null || this.navigation == null)
            {
                return true;
            }

            (page.BindingContext as BaseViewModel)?.OnDisappearing();
            page.BindingContext = null;
            try
            {
                navigation.RemovePage(page);
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates and initialises the view model, then finds its view by replacing "ViewModel"
        /// with "View" in the assembly-qualified name, so "X.LoginViewModel, Asm" gives
        /// "X.LoginView, Asm". Replace changes every occurrence in that name. A pooled page of that
        /// type is reused if available. A modal view model is not bound here; NavigateToType does
        /// that.
        /// </summary>
        private Xamarin.Forms.Page CreatePageAndViewModel(Type viewModelType, object args = null)
        {
            var viewModel = Activator.CreateInstance(viewModelType) as BaseViewModel;
            if (viewModel == null)
            {
                throw new ArgumentException(viewModelType.ToString() + " type must derive from BaseViewModel");
            }

            viewModel.Init(args);
            var pageTypeName = viewModelType.AssemblyQualifiedName.Replace("ViewModel", "View");
            Type pageType = Type.GetType(pageTypeName);
            if (pageType == null)
            {
                throw new ArgumentException(pageTypeName + " type not exist");
            }

            var page = freeList?.FirstOrDefault(p => p.GetType() == pageType);
            if (page != null)
            {
                freeList.Remove(page);
            }
            else
            {
                page = Activator.CreateInstance(pageType) as ContentPage;
            }

            // CurrentViewModel is set before the page is shown, so code run during the push
            // already sees the new view model.
            CurrentViewModel = viewModel;
            if (!viewModel.IsModal)
            {
                page.BindingContext = viewModel;
            }

            NavigationPage.SetHasNavigationBar(page, false);

            DependencyService.Get<ISystemMethods>().UseSafeArea(page);

            return page;
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Disabling clears the queue first, so only messages raised while disabled are replayed
        /// later.
        /// </summary>
        public void EnableShowMessage(bool enable)
        {
            if (!enable)
            {
                ClearErrorsList();
            }

            showErrorMessages = enable;
        }

        internal static void ClearErrorsList()
        {
            disabledErrors.Clear();
        }

        /// <summary>
        /// Re-enables messages and replays a copy of the queue in order. A cancelled warning, or an
        /// error of type Stop, ends the replay with false. The queue is cleared either way.
        /// </summary>
        public static async Task<bool> ShowDisabledErrorsAsync()
        {
            if (INSTANCE == null || disabledErrors == null)
            {
                return false;
            }

            INSTANCE.showErrorMessages = true;
            bool ans = true;
            var l = new List<ErrorInfo>(disabledErrors);
            foreach (var err in l)
            {
                if (err is null)
                {
                    continue;
                }

                if (err.type == ErrorType.Warning && INSTANCE != null)
                {
                    if (await INSTANCE.ShowWarningAndWait(err.msg, err.title, err.addToLog, OkCancelMode.None, null, err.isHtml))
                    {
                        continue;
                    }
                    ans = false;
                    break;
                }

                if (INSTANCE != null)
                {
                    await INSTANCE.ShowErrorAndWaitWithType(err.msg, err.addToLog, err.title, err.type, err.isHtml);
                    if (err.type == ErrorType.Stop)
                    {
                        ans = false;
                        break;
                    }
                }
            }

            ClearErrorsList();
            return ans;
        }

        /// <summary>
        /// Static queue shared by all callers. StopCurrentNavigation adds to it even while messages
        /// are enabled.
        /// </summary>
        private static List<ErrorInfo> disabledErrors { get; set; } = new List<ErrorInfo>();
        private class ErrorInfo
        {
            public string title;
            public string msg;
            public ErrorType type;
            public bool isHtml;
            public bool addToLog;

            public ErrorInfo()
            {
                title = msg = string.Empty;
                type = ErrorType.None;
                isHtml = addToLog = false;
            }
        }
        /// <summary>
        /// While messages are disabled the warning is queued and true is returned at once, as if
        /// accepted. Otherwise loading is hidden, a notification is raised, and a plain or HTML
        /// dialog is shown with custom buttons in CustomMode. Its result is returned.
        /// </summary>
        public async Task<bool> ShowWarningAndWait(string warning, string title = "warning_title", bool add_to_log = true, OkCancelMode buttonsMode = OkCancelMode.None, OkCancelBarCustomInfo info = null, bool isHtml = false, bool removeUrl = true, string shareText = null)
        {
            if (add_to_log)
            {
                Logger.AddMessageToLog((!showErrorMessages ? "Disabled Error: " : string.Empty) + warning, true);
            }

            if (!showErrorMessages)
            {
                disabledErrors.Add(new ErrorInfo() { msg = warning, type = ErrorType.Warning, title = title, isHtml = isHtml, addToLog = add_to_log });
                return true;
            }

            PopupMenu.HideLoading();
            NotificationsViewModel.MakeNotification();
            PopupDialogModel model = isHtml ? (PopupDialogModel)(new PopupWebviewDialogModel(warning, true, title, buttonsMode)) : new PopupDialogModel(warning, true, title, buttonsMode, removeUrl);
            if (!string.IsNullOrEmpty(shareText))
            {
                model.ShareText = shareText;
            }

            if (buttonsMode == OkCancelMode.CustomMode && info != null)
            {
                model.ButtonsInfo = info;
            }

            PopupMenu.HideLoading();
            return (bool)(await model.Present());
        }

        public async Task<bool> ShowCrashReportAndWait(string title, string message)
        {
            PopupCrashDialogModel model = new PopupCrashDialogModel(title, message);
            PopupMenu.HideLoading();
            return (bool)(await model.Present());
        }

        /// <summary>
        /// async void, so callers cannot wait for it. It does not consult showErrorMessages. The
        /// error is appended to an open popup that allows it, shown as a native alert while
        /// navigating or with no current page, and shown as a popup dialog otherwise.
        /// </summary>
        public async void ShowError(string error, bool add_to_log = true, string title = "message_title", bool removeUrl = true, bool fromException = false)
        {
            if (add_to_log)
            {
                Logger.AddMessageToLog(error, true);
            }

            PopupMenu.HideLoading();
            if (await concatErrorMessage(error))
            {
                (popupPage?.BindingContext as PopupBaseViewModel).AddTextToMessage(error);
            }
            else if ((NavigationInProgress || (INSTANCE.CurrentPage == null && Application.Current.MainPage != null)))
            {
                if (IsMainThread)
                {
                    await displayAlertMessage(error);
                }
                else
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await displayAlertMessage(error);
                    });
                }
            }
            else
            {
                await showErrorPopup(error, title, removeUrl, false, null, fromException);
            }
        }
        public async Task ShowFileTypeError(string type = null)
        {
            if (string.IsNullOrEmpty(type))
            {
                await INSTANCE.ShowErrorAndWait(Translate.getTranslation(fileErrorTranslation));
            }
            else
            {
                await INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation(fileErrorTypeTranslation), type));
            }
        }

        private const string fileErrorTranslation = "no_app_error";
        private const string fileErrorTypeTranslation = "no_app_error_with_type";

        private const string serverErrorString = "server_error";

        /// <summary>
        /// Fills the translated server error with the table name, or an empty string when none is
        /// given.
        /// </summary>
        public string GetServerErrorMessage(string tableName = null)
        {
            return string.Format(TranslateExtensions.translateDictKey(serverErrorString), (tableName ?? string.Empty)); ;
        }

        /// <summary>
        /// Messages containing "request rejected" in any letter case get a translated explanation
        /// in front, but only under the default title.
        /// </summary>
        public async Task ShowErrorAndWait(string error, bool addToLog = true, string title = "message_title", Color color = default(Color), bool isHtml = false, string shareText = null, bool fromException = false)
        {
            if ((error?.ToLower()?.Contains("request rejected") == true) && DefaultErrorMessageTitle.Equals(title))
            {
                error = Translate.getTranslation("request_rejected_error_message") + error;
            }

            await _showErrorAndWait(error, addToLog, title, color, true, isHtml, shareText, fromException);
        }

        /// <summary>
        /// Shared core of the waiting error methods. Empty messages and deeply nested calls (more
        /// than 5 while one is shown) are dropped. Two fixed server-connection messages go to the
        /// network error screen when that handling applies. Otherwise the error is merged into an
        /// open popup, shown as a native alert during navigation, or shown as its own popup.
        /// </summary>
        private async Task _showErrorAndWait(string error, bool add_to_log = true, string title = "message_title", Color color = default(Color), bool removeUrl = true, bool isHtml = false, string shareText = null, bool fromException = false)
        {
            if ((showingError && recursionCount > 5) || string.IsNullOrEmpty(error))
            {
                return;
            }

            try
            {
                showingError = true;
                recursionCount++;

                if (CheckNetworkSettings.DisplayHandleNetworkError(null))
                {
                    if (error.Contains("Can't communicate with the Mobile4ERP Application Server") || error.Contains("Can't connect to Priority - authorization failed"))
                    {
                        CheckNetworkSettings.ShowConnectionError(Connection.HasActiveConnection ? Connection.ActiveConnection.URL : null, false, error, null);
                        return;
                    }
                }

                if (add_to_log)
                {
                    Logger.AddMessageToLog(error, true);
                }

                PopupMenu.HideLoading();
                // An HTML error cannot be appended to a plain popup. Instead the old message and
                // the new one are joined and shown together as a new HTML dialog.
                if (await concatErrorMessage(error))
                {
                    var popupVc = popupPage?.BindingContext as PopupBaseViewModel;
                    if (!(popupVc is PopupWebviewDialogViewModel) && isHtml)
                    {
                        error = (popupVc as PopupDialogViewModel)?.Message + "\n" + error;
                        isHtml = true;
                    }
                    else if (popupVc != null)
                    {
                        popupVc.AddTextToMessage(error);
                        return;
                    }
                }

                if ((NavigationInProgress || (INSTANCE?.CurrentPage == null && Application.Current?.MainPage != null)))
                {
                    if (IsMainThread)
                    {
                        await displayAlertMessage(error);
                        return;
                    }
                    else
                    {
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await displayAlertMessage(error);
                        });
                        return;
                    }
                }
                else
                {
                    // Messages longer than 200 characters are shown in the HTML dialog.
                    if (!isHtml && error?.Length > 200)
                    {
                        isHtml = true;
                    }

                    popupColor = color;
                    await showErrorPopup(error, title, removeUrl, isHtml, shareText, fromException);
                    popupColor = default(Color);
                }
            }
            catch (Exception exc) //if error box cannot be opened log to file.
            {
                Logger.AddErrorToLog(exc);
            }
            finally
            {
                // The finally block also runs for the early returns above, so the nesting count
                // stays balanced.
                showingError = false;
                recursionCount--;
            }
        }

        /// <summary>
        /// When a navigation without a popup is running, it waits 150 ms (350 ms on iOS) so a popup
        /// being added can appear. It returns true when the open popup accepts extra text.
        /// </summary>
        private async Task<bool> concatErrorMessage(string error)
        {
            if (NavigationInProgress && popupPage == null)
            {
                await Task.Delay(150);
            }

            if (NavigationInProgress && popupPage == null && Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(200);
            }

            if (popupPage != null)
            {
                var popupVc = popupPage.BindingContext as PopupBaseViewModel;
                if (popupVc != null && popupVc.CanConcatMessage)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the error in a plain or HTML dialog and waits for it. Errors coming from
        /// exceptions raise no notification.
        /// </summary>
        private async Task<bool> showErrorPopup(string error, string title = "message_title", bool removeUrl = true, bool isHtml = false, string shareText = null, bool fromException = false)
        {
            PopupDialogModel model;
            PopupMenu.HideLoading();
            if (!isHtml)
            {
                model = new PopupDialogModel(error, false, title, OkCancelMode.None, removeUrl);
                model.ShareText = shareText;
            }
            else
            {
                model = new PopupWebviewDialogModel(error, false, title, OkCancelMode.None);
                model.ShareText = shareText;
            }

            PopupMenu.HideLoading();
            if (!fromException)
            {
                NotificationsViewModel.MakeNotification();
            }

            return (bool)(await model.Present());
        }

        /// <summary>
        /// While messages are disabled the error is queued with its type; otherwise it is shown as
        /// a normal error, and the type has no further effect.
        /// </summary>
        public async Task ShowErrorAndWaitWithType(string error, bool add_to_log = true, string title = "message_title", ErrorType type = ErrorType.Error, bool isHtml = false)
        {
            if (!showErrorMessages)
            {
                disabledErrors.Add(new ErrorInfo() { msg = error, title = title, type = type, isHtml = isHtml, addToLog = add_to_log });
                return;
            }

            await ShowErrorAndWait(error, add_to_log, title, default(Color), isHtml);
        }

        /// <summary>
        /// Queued entries from this overload keep the default title and addToLog false.
        /// </summary>
        public async Task ShowErrorAndWaitWithType(string error, ErrorType type = ErrorType.Error, bool isHtml = false)
        {
            if (!showErrorMessages)
            {
                disabledErrors.Add(new ErrorInfo() { msg = error, type = type, isHtml = isHtml });
                return;
            }

            await ShowErrorAndWait(error, true, DefaultErrorMessageTitle, default(Color), isHtml);
        }

        /// <summary>
        /// Same as ShowErrorAndWait but keeps URLs in the text (removeUrl false) and allows share
        /// text.
        /// </summary>
        public async Task ShowErrorWithUrlAndWait(string error, bool addToLog = true,
            string title = "message_title", Color color = default(Color), string shareText = null)
        {
            await _showErrorAndWait(error, addToLog, title, color, false, false, shareText, false);
        }

        /// <summary>
        /// On UWP no alert is shown, and failures of the alert itself are ignored.
        /// </summary>
        private async Task displayAlertMessage(string error)
        {
            try
            {
                if (Device.RuntimePlatform != Device.UWP)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", error, "OK");
                }
            }
            catch (System.Exception e)
            {
            }
        }
        /// <summary>
        /// Logs the exception, then shows its message. Exception messages never raise a
        /// notification. While messages are disabled it is queued with type None.
        /// </summary>
        public async Task ShowExceptionAndWait(Exception e, bool showInner = true)
        {
            string error = logExceptionAndGetMessage(e, showInner);
            if (!showErrorMessages)
            {
                disabledErrors.Add(new ErrorInfo() { msg = error, title = DefaultErrorMessageTitle, type = ErrorType.None, isHtml = false });
                return;
            }

            await ShowErrorAndWait(error, false, "message_title", default(Color), false, null, true);
        }

        public void ShowException(Exception e)
        {
            string error = logExceptionAndGetMessage(e);
            ShowError(error, false, DefaultErrorMessageTitle, true, true);
        }

        /// <summary>
        /// Builds the text from the inner exceptions, nearest first, then a blank line, then the
        /// outer message. Outer "A" with inner "B" and innermost "C" gives "B\nC\n\nA". The
        /// exception is logged once.
        /// </summary>
        private string logExceptionAndGetMessage(Exception e, bool showInner = true)
        {
            string error = string.Empty;
            if (e != null)
            {
                error = e.Message;
                if (showInner)
                {
                    Exception i = e.InnerException;
                    string inner = string.Empty;
                    while (i != null)
                    {
                        inner += i.Message + "\n";
                        i = i.InnerException;
                    }
                    if (!string.IsNullOrEmpty(inner))
                    {
                        error = inner + "\n" + error;
                    }
                }
                Logger.AddErrorToLog(e);
            }

            return error;
        }

        /// <summary>
        /// showingError and recursionCount together limit how deeply _showErrorAndWait can nest.
        /// </summary>
        private bool showingError { get; set; }
        private int recursionCount { get; set; }

        private static bool? _isServerDebugMode = null;
        /// <summary>
        /// Read from preferences once and cached. UpdateDebugState and ResetValues refresh the
        /// cache.
        /// </summary>
        public static bool IsServerDebugMode
        {
            get
            {
                if (!_isServerDebugMode.HasValue)
                {
                    _isServerDebugMode = Preference.GetState(DebugStateKey, false);
                }

                return _isServerDebugMode == true;
            }
        }

        private static bool? _showCommandInDebugMode = null;

        /// <summary>
        /// Needs server debug mode as well as its own preference, and is cached after the first
        /// read.
        /// </summary>
        public static bool ShowCommandInDebugMode
        {
            get
            {
                if (!_showCommandInDebugMode.HasValue)
                {
                    _showCommandInDebugMode = IsServerDebugMode && Preference.GetState(ShowCommandNameStateKey, false);
                }

                return _showCommandInDebugMode == true;
            }
        }

        /// <summary>
        /// Debug messages are logged only in server debug mode.
        /// </summary>
        public void AddDebugMessage(string s)
        {
            if (!IsServerDebugMode || string.IsNullOrEmpty(s))
            {
                return;
            }

            Logger.AddDebugToLog(s);
        }

        /// <summary>
        /// Toggles the stored preference and the cache together.
        /// </summary>
        internal static void UpdateShowCommandInDebugState()
        {
            updateShowCommandInDebugState(!ShowCommandInDebugMode);
        }

        private static void updateShowCommandInDebugState(bool state)
        {
            Preference.UpdateState(ShowCommandNameStateKey, state);
            _showCommandInDebugMode = state;
        }

        /// <summary>
        /// Turning debug mode off also turns off showing command names.
        /// </summary>
        internal static void UpdateDebugState(bool state)
        {
            Preference.UpdateState(DebugStateKey, state);
            _isServerDebugMode = state;
            if (!state)
            {
                updateShowCommandInDebugState(state);
            }
        }

        /// <summary>
        /// Back is hidden right after connecting (justConnected) and on an empty stack. The
        /// connections view also needs a second page and an active connection.
        /// </summary>
        public bool IsBackAvailable(bool isConnectionsView = false)
        {

            if (navigation == null)
            {
                return false;
            }

            if (isConnectionsView)
            {
                if (!(this.navigation.NavigationStack.Count > 1 && Connection.HasActiveConnection))
                {
                    return false;
                }
            }

            if (this.navigation.NavigationStack.Count <= 0 || justConnected)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes every pooled page and empties the pool, then asks the platform to free its
        /// resources.
        /// </summary>
        internal void ClearPageFreeList()
        {
            foreach (var p in freeList)
            {
                p.DisposeResources();
            }

            freeList.Clear();
            DependencyService.Get<ISystemMethods>().ClearResources();
        }

        private bool popupExist { get; set; }

        public PopupView popupPage { get; private set; }

        /// <summary>
        /// Overlays the popup on the current ContentPage and records it as the single open popup.
        /// NavigationInProgress is released when the page is missing or the popup was added.
        /// </summary>
        private async Task addPopup(PopupView p)
        {
            ContentPage currentPage = INSTANCE.CurrentPage as ContentPage;
            if (currentPage == null || p == null)
            {
                this.NavigationInProgress = false;
                return;
            }

            if (await p.AddPopupToView(currentPage.Content))
            {
                popupPage = p;
                this.popupExist = true;
                currentPage.PopupViewContainer = p;
                this.NavigationInProgress = false;
            }
        }

        /// <summary>
        /// Returns whether there was a popup to close.
        /// </summary>
        public bool RemovePopup()
        {
            if (popupPage != null)
            {
                RemovePopup(popupPage);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removal runs on the main thread, either at once or posted.
        /// </summary>
        public void RemovePopup(PopupView p)
        {
            if (IsMainThread)
            {
                removePopupInner(p);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    removePopupInner(p);
                });
            }
        }

        /// <summary>
        /// After the overlay is removed, the underlying page's view model becomes current again,
        /// and a record list may put focus back on its search.
        /// </summary>
        private void removePopupInner(PopupView p)
        {
            ContentPage currentPage = INSTANCE?.CurrentPage as ContentPage;
            if (currentPage == null || p == null)
            {
                INSTANCE?.ShowError("Can't display modal dialog on anything but content page");
            }

            if (!p.RemovePopupFromView(currentPage.Content))
            {
                return;
            }

            this.popupExist = false;
            currentPage.PopupViewContainer = null;
            popupPage = null;
            CurrentViewModel = CurrentPage.BindingContext as BaseViewModel;
            if (CurrentViewModel is RecordListViewModel)
            {
                (CurrentViewModel as RecordListViewModel).FocusOnSearchIfNeed();
            }
        }

        public bool NavigationInProgress { get; internal set; }

        public int OpenPagesCount { get { return this.navigation.NavigationStack.Count; } }

        /// <summary>
        /// Writes lines such as "Moving to list with title Orders" or "Back to page with title
        /// ...". Popups are skipped, and nothing is written outside debug mode.
        /// </summary>
        private void logNavigationForDebug(bool forward, Xamarin.Forms.Page page, BaseViewModel vm)
        {
            if (page is PopupView)
            {
                return;
            }

            string pagetype = vm is RecordListViewModel ? "list" : vm is MenuViewModel ? "Menu" : vm is PageViewModel ? "page" : "";
            string pagemessage = string.Format("{0} to {1} with title {2}", forward ? "Moving" : "Back", pagetype, vm != null ? vm.Title : "(null)");
            AddDebugMessage(pagemessage);
        }

        /// <summary>
        /// Clears the cache and the stored favorites, so the next Favorites read loads them from
        /// the database again.
        /// </summary>
        public static void RemoveFavorites()
        {
            _favorites = null;
            Database.RemoveFavorites();
        }

        /// <summary>
        /// Loaded on first read and cached. RemoveFavorites or the internal setter replace it.
        /// </summary>
        public static IEnumerable<FavoriteCommand> _favorites { get; set; } = null;
        public static IEnumerable<FavoriteCommand> Favorites
        {
            get
            {
                if (_favorites == null)
                {
                    _favorites = Database.GetFavorites();
                }

                return _favorites;
            }
            internal set { _favorites = value; }
        }

        /// <summary>
        /// Queues a Stop-type error and makes the next NavigateToType skip its navigation and show
        /// the queued errors. Only error, title, isHtml and addToLog are used.
        /// </summary>
        internal void StopCurrentNavigation(string error, bool addToLog = true, string title = "message_title", Color color = default(Color), bool isHtml = false, string shareText = null, bool fromException = false)
        {
            disabledErrors.Add(new ErrorInfo() { msg = error, title = title, type = ErrorType.Stop, isHtml = isHtml, addToLog = addToLog });
            IgnoreNavigationOnce = true;
        }

        public bool IgnoreNavigationOnce { get; set; }

        /// <summary>
        /// While true, NavigateToType only records its target. NavigateToStoppedVM clears the flag
        /// and performs it.
        /// </summary>
        public bool Stopped
        {
            get
            {
                return _stoppedApp;
            }
            set => _stoppedApp = value;
        }
        public Type StoppedVMType { get; private set; } = null;
        public object StoppedArgs { get; private set; } = null;

        private bool _stoppedApp = false;

        /// <summary>
        /// Relies on the UI thread having a SynchronizationContext and pool threads having none.
        /// </summary>
        public static bool IsMainThread => SynchronizationContext.Current != null;



        /// <summary>
        /// MinimalDistanceChanged multiplies CalculateGeoDistance's result by 1000 and needs it to
        /// reach this value.
        /// </summary>
        private const double minDistance = 50;

        /// <summary>
        /// Check if the position should be logged.
        /// </summary>
        public static bool ShouldLogPosition(PriraLix.MobileErp.Models.Position p)
        {
            if (p == null || string.IsNullOrEmpty(p.Timestamp))
            {
                return false;
            }

            if (INSTANCE != null)
            {
                if (INSTANCE.IsWorkingNow == null)
                {
                    // On Android the shift start is read from the working-hours file, on other
                    // platforms from preferences.
                    updateIsWorkingState(Device.RuntimePlatform == Device.Android);
                }

                if (INSTANCE.IsWorkingNow == null || INSTANCE.IsWorkingNow == false)
                {
                    return false;
                }
            }
            else
            {
                // Without an app object only the stored shift start is checked, and no time or
                // distance filtering is applied.
                string date = Preference.GetValue(IsWorkingStateKey);
                if (!string.IsNullOrEmpty(date))
                {
                    if (DateTime.TryParseExact(date, "yyyyMMddHHmmss", Translate.CurrentCulture, DateTimeStyles.None, out DateTime dt))
                    {
                        return (DateTime.Now - dt).TotalHours <= workShiftMaxHours;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            var lastPosition = Device.RuntimePlatform == Device.Android ?
                DependencyService.Get<IWorkingHoursFileManager>().GetPositions().LastOrDefault() : Database.GetLastLoggedLocation();
            // Without a previous entry the first position is always logged.
            if (lastPosition == null || string.IsNullOrEmpty(lastPosition.Timestamp))
            {
                return true;
            }

            DateTime last = DateTime.ParseExact(lastPosition.Timestamp, "yyyyMMddHHmmss", Translate.CurrentCulture);
            DateTime current = DateTime.ParseExact(p.Timestamp, "yyyyMMddHHmmss", Translate.CurrentCulture);
            // Fixes less than minTimeDiff seconds apart count as the same point. Last 12:00:00 and
            // current 12:00:05 are 5 s apart, so the older row is deleted from the database and
            // the newer one logged.
            if (Math.Abs((last - current).TotalSeconds) < minTimeDiff)
            {
                if (last < current)
                {
                    Database.DeleteLocationLogByTimestamp(lastPosition.Timestamp);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return MinimalDistanceChanged(p, lastPosition);
        }

        private const int minTimeDiff = 10;
        private const int workShiftMaxHours = 12;
        /// <summary>
        /// A start time that parses and is at most 12 hours old sets working to true. One 13 hours
        /// old, unparsable or missing sets it to false.
        /// </summary>
        private static void updateIsWorkingState(bool fromFile = false)
        {
            var date = fromFile ? DependencyService.Get<IWorkingHoursFileManager>().GetIsWorkingDateValue() : Preference.GetValue(IsWorkingStateKey);

            if (!string.IsNullOrEmpty(date))
            {
                bool val = DateTime.TryParseExact(date, "yyyyMMddHHmmss", Translate.CurrentCulture, DateTimeStyles.None, out DateTime dt) &&
                    (DateTime.Now - dt).TotalHours <= workShiftMaxHours;
                INSTANCE.IsWorkingNow = val;
            }
            else
            {
                INSTANCE.IsWorkingNow = false;
            }
        }

        /// <summary>
        /// On iOS the current position is logged straight to the database if ShouldLogPosition
        /// allows it. On other platforms the shift time is written to the working-hours file and
        /// the position is added to that file.
        /// </summary>
        internal static void UpdateIsWorkingFile(string time)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (ShouldLogPosition(INSTANCE?.LastKnownPosition))
                {
                    Database.LogLocation(INSTANCE.LastKnownPosition);
                }

                return;
            }

            var fileManager = DependencyService.Get<IWorkingHoursFileManager>();
            fileManager.UpdateIsWorkingFile(time);
            if (ShouldLogPosition(INSTANCE?.LastKnownPosition))
            {
                fileManager.AddWorkingPosition(INSTANCE.LastKnownPosition);
            }
        }

        /// <summary>
        /// Copies positions collected in the working-hours file into LocationLog. "insert or
        /// replace" overwrites a row only where the insert would break a unique key.
        /// </summary>
        internal void AddWorkPositionsFromFileToDB()
        {
            var list = DependencyService.Get<IWorkingHoursFileManager>().GetPositions();
            if (list == null)
            {
                return;
            }

            foreach (var v in list)
            {
                if (v == null)
                {
                    continue;
                }

                Database.ExecuteNonQuery("insert or replace into LocationLog(Latitude,Longitude,Timestamp) values(?,?,?)", new object[] { v.Latitude.ToString(), v.Longitude.ToString(), v.Timestamp });
            }
        }
        internal static void RemovePositionsFromFile()
        {
            DependencyService.Get<IWorkingHoursFileManager>().ResetPositions();
        }

        /// <summary>
        /// With no explicit reference the last known position is used, and with none at all any
        /// position counts as moved.
        /// </summary>
        public static bool MinimalDistanceChanged(PriraLix.MobileErp.Models.Position p, PriraLix.MobileErp.Models.Position last = null)
        {
            if (last == null)
            {
                last = INSTANCE?.LastKnownPosition;
            }

            if (last == null)
            {
                return true;
            }

            return (ShowMapViewModel.CalculateGeoDistance(p.Latitude, p.Longitude, last.Latitude, last.Longitude, false) * 1000) >= minDistance;
        }

        private const string lastUpdateDateState = "lastUpdateDateState";
        private const string lastVersionState = "lastVersionState";

        public static string LastVersionUpdateDate()
        {
            return Preference.GetValue(lastUpdateDateState);
        }

        /// <summary>
        /// Stores the current version and a formatted local time whenever the version string sorts
        /// after the saved one ordinally. On first run nothing is saved, and any version sorts
        /// after null.
        /// </summary>
        public static void UpdateVersionUpdateDate()
        {
            var lastSavedVersion = Preference.GetValue(lastVersionState);
            var currVersion = DependencyService.Get<ISystemMethods>().Version;
            if (string.CompareOrdinal(currVersion, lastSavedVersion) > 0)
            {
                Preference.UpdateValue(lastVersionState, currVersion);
                var time = DependencyService.Get<IFileManagement>().DeviceCurrentTime;
                string date = time.ToString(Translate.CurrentCulture.DateTimeFormat.ShortDatePattern)
                    + " " + time.ToString(Translate.CurrentCulture.DateTimeFormat.ShortTimePattern);

                Preference.UpdateValue(lastUpdateDateState, date);
            }
        }

        public static string AppInstanceId { get; set; } = string.Empty;
        public static string AppInstanceTitle { get; set; } = string.Empty;
        private bool? hasInternet;
        /// <summary>
        /// Read from Connectivity once, then kept current by connectivityChanged.
        /// </summary>
        public bool HasInternet
        {
            get
            {
                if (!hasInternet.HasValue)
                {
                    hasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
                }

                return hasInternet.Value;
            }
        }

        private void connectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            this.hasInternet = e.NetworkAccess == NetworkAccess.Internet;
            if (!this.hasInternet.Value)
            {
                Logger.AddMessageToLog($"Lost internet connection {e.NetworkAccess}");
            }
        }

        /// <summary>
        /// For a new instance every saved connection gets a new id. An open connections view is
        /// then initialised again as a root page.
        /// </summary>
        public void SetupNewInstance(bool isNew)
        {
            if (isNew)
            {
                foreach (var c in Database.Connections)
                {
                    c.ReassignId();
                }
            }

            ConnectionsViewModel cvm = INSTANCE?.CurrentViewModel as ConnectionsViewModel;
            if (cvm != null)
            {
                cvm.Init(null);
                cvm.HasBackButton = false;
                cvm.HasFavoriteMenu = true;
                (INSTANCE.CurrentPage as ConnectionsView).ResetViews();
            }
        }

        /// <summary>
        /// Reports a failed download. A text or HTML body is shown, as HTML for text/html. A 404 in
        /// the response text gives a warning with back and open-in-browser buttons. 401 or 500 give
        /// a general network error with the URL, and a clock error ends silently after its own
        /// message. Anything else goes to the connection error screen.
        /// </summary>
        public static async Task ShowDownloadFileError(HttpResponseMessage ans, string uriString, bool ignoreAllErrorsMessage, bool ignoreConnectionErrorsMessage, bool isVpn, bool retry, string tempFile = null)
        {
            if (ignoreAllErrorsMessage || ans == null)
            {
                return;
            }

            // HttpResponseMessage.ToString includes the status code, which the checks below search
            // for.
            string msg = ans.ToString();
            Logger.AddMessageToLog("File download failed: " + uriString + (string.IsNullOrEmpty(ans.ReasonPhrase) ? string.Empty : ("\nReason: " + ans.ReasonPhrase)) + "\n");
            if ("text/plain".Equals(ans.Content?.Headers?.ContentType?.MediaType) || "text/html".Equals(ans.Content?.Headers?.ContentType?.MediaType))
            {
                string txt = string.Empty;
                try
                {
                    string s = await ans.Content.ReadAsStringAsync();
                    txt = s;
                }
                catch (Exception e)
                {
                    // If reading the body as a string fails, it is decoded from raw bytes as
                    // UTF-8. If that also fails, "Download failed" is shown instead.
                    try
                    {
                        var arr = (await ans.Content.ReadAsByteArrayAsync()).ToArray();
                        txt = Encoding.UTF8.GetString(arr, 0, arr.Length);
                    }
                    catch (Exception be)
                    {
                        Logger.AddErrorToLog(be);
                        Logger.AddMessageToLog("ShowDownloadFileError: didn't succeed to read file download error message\n" + msg + "\n");
                        txt = "Download failed";
                    }
                }

                await INSTANCE.ShowErrorAndWait(txt, true, DefaultErrorMessageTitle, default(Color), "text/html".Equals(ans.Content.Headers.ContentType.MediaType));
            }
            else if (msg.Contains("404"))
            {
                if (!ignoreConnectionErrorsMessage)
                {
                    OkCancelBarCustomInfo info = CheckNetworkSettings.StandartNetworkErrorButtons();
                    ICommand openInBrowser = new Xamarin.Forms.Command(() =>
                    {
                        DependencyService.Get<ISystemMethods>().OpenUri(uriString);
                    });
                    info.SetButtonsCommands(new Xamarin.Forms.Command(async () =>
                    {
                        await INSTANCE.NavigateBack();
                    }), null, null, null, openInBrowser);
                    string errorMsg = Translate.getTranslation("non_existing_file") + "\n" + uriString;
                    await INSTANCE.ShowWarningAndWait(errorMsg, WarningTitle, true, OkCancelMode.CustomMode, info, false, false, msg);
                }
            }
            else if (msg.Contains("401") || msg.Contains("500"))
            {

                Logger.AddMessageToLog("Server returned an error: " + (msg.Contains("401") ? "401" : "500"));
                await INSTANCE.ShowErrorWithUrlAndWait(CheckNetworkSettings.GeneralNetworkErrorMessage + uriString, true, DefaultErrorMessageTitle, default(Color), ans.ReasonPhrase);
            }
            else if (CheckNetworkSettings.CheckIsTimeError(uriString, msg) && await CheckNetworkSettings.ShowTimeErrorMessage())
            {
                //after this error the download operation has to stop
                return;
            }
            else
            {
                
                CheckNetworkSettings.ShowConnectionError(uriString, false, null, ans.ReasonPhrase);
            }
        }

        /// <summary>
        /// Handles a sync notification on a pool thread. When its connection is the active one and
        /// notificationSync(true) allows it, a sync starts without being awaited. With no valid
        /// active connection the name is written to the pending-sync file, which the next startup's
        /// autoStartBackSync reads.
        /// </summary>
        public static void ExecuteSyncForNotification(SNSMessage msg)
        {
            if (msg == null || INSTANCE == null)
            {
                return;
            }

            Task.Run(() =>
            {
                if (Connection.IsActiveAndValid)
                {
                    Connection c = getConnectionForCommand(getExternalParams(msg), ignorePageName: true);
                    if (c != null && Connection.ActiveConnection.Id.Equals(c.Id) && notificationSync(true))
                    {
                        Sync.Synchronize(false, true);
                    }
                }
                else
                {
                    writeToSynFile(msg.ConnectionName);
                }
            });
        }

        /// <summary>
        /// ById is set when the message carries a client id. A command name makes the request a
        /// command instead of a page.
        /// </summary>
        internal static ExternalCmdParams getExternalParams(SNSMessage msg)
        {
            return new ExternalCmdParams()
            {
                KeyValue = msg.Key,
                ConnectionName = msg.ConnectionName,
                PageName = msg.PageName,
                CommandName = msg.CommandName,
                CustomerCode = msg.CustomerCode,
                UserName = msg.UserName,
                CompanyCode = msg.CompanyCode,
                ById = !string.IsNullOrEmpty(msg.ClientID),
                EntityType = !string.IsNullOrEmpty(msg.CommandName) ? EntityType.Command : EntityType.Page
            };
        }

        private string synFileName
        {
            get
            {
                return Path.Combine(DependencyService.Get<IFileManagement>().FilesPath, "syncListFile.txt");
            }
        }

        /// <summary>
        /// Appends one connection name per line. Duplicate names are allowed, and notificationSync
        /// removes them all at once.
        /// </summary>
        private static void writeToSynFile(string name)
        {
            var filename = INSTANCE?.synFileName;
            if (!string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(name))
            {
                File.AppendAllText(filename, name + Environment.NewLine);
            }
        }

        /// <summary>
        /// No sync while editing, in a catalog list, or with pending or failed changes. With
        /// ignoreFileCheck the answer is then true. Otherwise it is true only if the pending-sync
        /// file lists the active connection; all its lines are removed and the others kept, so
        /// ["A","B","A"] with active "A" leaves ["B"].
        /// </summary>
        private static bool notificationSync(bool ignoreFileCheck)
        {
            if (Connection.IsActiveAndValid)
            {
                if ((INSTANCE.CurrentViewModel is PageViewModel pageVM && pageVM.IsEditMode) || INSTANCE.CurrentViewModel is CatalogListViewModel)
                {
                    return false;
                }

                var filename = INSTANCE?.synFileName;
                bool sync = false;
                List<Change> errorC = Connection.ActiveConnection.AllErrors;
                List<Change> pendingC = Connection.ActiveConnection.AllPendingChanges;
                if (pendingC?.Count > 0 || errorC?.Count > 0)
                {
                    return false;
                }

                sync = ignoreFileCheck;
                if (!ignoreFileCheck && File.Exists(filename))
                {
                    var names = File.ReadAllLines(filename)?.ToList();
                    var connectionName = Connection.ActiveConnection.Name;
                    if (names.Any(name => name.Equals(connectionName)))
                    {
                        names.RemoveAll(n => n.Equals(connectionName));
                        File.WriteAllLines(filename, names);
                        sync = true;
                    }
                }

                return sync;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// System icons come from the connections view's set, other icons from the active
        /// connection, and without a valid connection the result is null.
        /// </summary>
        public static string GetIconText(string iconName)
        {
            if (SystemIcons.IsSystemIcon(iconName))
            {
                return ConnectionsViewModel.GetIconText(iconName);
            }
            else if (Connection.IsActiveAndValid)
            {
                return Connection.ActiveConnection.GetIconText(iconName);
            }

            return null;
        }
    }
}
